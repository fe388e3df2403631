/*
 * Code-behind for a calibration-complete window: the constructor loads its XAML layout, and the
 * finish button's click handler closes the window.
 */
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using com.dormetro.IS02;

namespace com.dormetro.IS02
{
    public partial class CalibrationComplete_poor
    {
        public CalibrationComplete_poor()
        {
      
            // Creates the controls named in the XAML markup, so it must run before any code uses
            // them.
            this.InitializeComponent();
        
        }

        private void finish_calibration_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

        }

        private void more_tips_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
