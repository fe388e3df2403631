using System.Windows;
using com.dormetro.iw_driver;
using com.dormetro.wpf_lib;

namespace com.dormetro.IS02
{
    /// <summary>
    /// Asks the user to start the calibration of the receiver set on MainWindow.cali_window.
    /// </summary>
    public partial class Pre_CalibrationWindow : CustomWindow
    {
        public Pre_CalibrationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With more than one screen the user picks the screen first.
        /// </summary>
        private void start_calibration_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            if (System.Windows.Forms.Screen.AllScreens.Length > 1)
            {
                MainWindow.selectScreen_window.Show();
            }
            else
            {
                IW_DEVICE_MANAGER.calibrationAtScreenIndex = 0;
                calibrate_chosen_screen();
            }
        }

        private void cancel_calibration_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Shows the calibration window first, so that MainWindow places it on the chosen screen.
        /// </summary>
        public static void calibrate_chosen_screen()
        {
            MainWindow.cali_window.Show();
            MainWindow.cali_window.start_to_calibrate_step1();
        }
    }
}
