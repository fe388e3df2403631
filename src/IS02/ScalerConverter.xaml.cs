/*
 * A one-way binding converter that scales a numeric value by the numeric ConverterParameter. For
 * example, width 200 with parameter 0.5 gives 100.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace com.dormetro.IS02
{
    public class ScalerConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both inputs go through System.Convert, so a string parameter is parsed with the
            // current culture.
            double width = System.Convert.ToDouble(value);
            double widthPara = System.Convert.ToDouble(parameter);
            return width * widthPara;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }

        #endregion
    }
}
