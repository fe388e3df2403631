/*
 * A tile for one device that shows its name, a connection light, and calibration and diagnosis
 * buttons. The buttons do no work themselves: each forwards to a host-assigned delegate and passes
 * this control, so the host can read members such as systemDevicePath. IsConnected drives the
 * light and whether calibration is offered.
 */
using com.dormetro.IS02;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace com.dormetro.IS02
{
    /// <summary>
    /// UC_iw_device.xaml 的互動邏輯
    /// </summary>
    public partial class UC_iw_device : UserControl
    {
        /// <summary>
        /// Both callbacks are optional. A click with no delegate assigned does nothing.
        /// </summary>
        public delegate void dele_calibration(Object refObj);
        public dele_calibration calibration;

        public delegate void dele_diagnosis(Object refObj);
        public dele_diagnosis diagnosis;

        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register("DeviceName", typeof(String), typeof(UC_iw_device),
            new UIPropertyMetadata("DEVICE NAME"));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(UC_iw_device), new UIPropertyMetadata(new CornerRadius()));

        private BitmapSource green_light_icon = new BitmapImage(new Uri("pack://application:,,,/com.dormetro.IS02;component/images/icon/v3/green_light.png", UriKind.RelativeOrAbsolute));
        private BitmapSource red_light_icon = new BitmapImage(new Uri("pack://application:,,,/com.dormetro.IS02;component/images/icon/v3/red_light.png", UriKind.RelativeOrAbsolute));
        public UC_iw_device()
        {
            InitializeComponent();
        }
        public String systemDevicePath
        {
            get;
            set;
        }
        public String DeviceName
        {
            get { return (String)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }
        /// <summary>
        /// Only assignments made through this CLR property reach totalUC. Values set by XAML or
        /// bindings write the dependency property directly and skip this setter.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set
            {
                totalUC.CornerRadius = value;
                SetValue(CornerRadiusProperty, value);
            }
        }

        private void iw_device_calibration_btn_Click(object sender, RoutedEventArgs e)
        {
            if (calibration != null)
            {
                calibration.Invoke(this);
            }
        }

        private void iw_device_diagnosis_btn_Click(object sender, RoutedEventArgs e)
        {
            if (diagnosis != null)
            {
                diagnosis.Invoke(this);
            }
        }

        private bool _IsConnected;
        public bool IsConnected
        {
            get { return _IsConnected; }
            set
            {
                // The field is the only state. The setter re-applies the icon and button
                // visibility on every assignment, even when the value is unchanged.
                _IsConnected = value;
                if (_IsConnected)
                {
                    connect_mark.Source = green_light_icon;
                    iw_device_calibration_btn.Visibility = Visibility.Visible;
                }
                else
                {
                    connect_mark.Source = red_light_icon;
                    // Hidden, unlike Collapsed, keeps the button's space, so the layout does not
                    // shift when the connection drops.
                    iw_device_calibration_btn.Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
