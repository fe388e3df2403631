/*
 * Runs a receiver's two-step calibration on one chosen screen and shows its progress.
 * SetIW_Device_activity must come first: it keeps the device and hands it this window's callbacks,
 * and the device calls them from its own threads. start_to_calibrate_step1 sizes the window to the
 * screen and starts step 1. The device then drives each step through changeCrossHairPoint,
 * draw_should_seen_pt and calibration_result. Escape pauses the device until the user continues or
 * aborts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using com.dormetro.iw_driver;
using com.dormetro.wpf_lib;

namespace com.dormetro.IS02
{
    /// <summary>
    /// Covers the chosen screen and shows the crosses of a receiver's calibration. The receiver
    /// calls back on its own threads, so each callback is passed to the Dispatcher.
    /// </summary>
    public partial class CalibrationWindow : CustomWindow
    {
        /// <summary>
        /// Set only by SetIW_Device_activity; every other method dereferences it, so they all need
        /// that call first.
        /// </summary>
        private IW_DEVICE_with_HIDReport iw_device;
        private bool no_more_alert;

        /// <summary>
        /// MainWindow picks the abort texts by it.
        /// </summary>
        public string Purpose { get; set; }

        public CalibrationWindow()
        {
            InitializeComponent();
            Purpose = "calibration";
        }

        public void SetIW_Device_activity(ref IW_DEVICE_with_HIDReport device)
        {
            iw_device = device;
            // The device calls these delegates, so the window updates only while the device still
            // holds them.
            device.changeCrossHairPoint = changeCrossHairPoint;
            device.draw_should_seen_pt = draw_should_seen_pt;
            device.calibration_result = calibration_result;
            device.setPercent = loading_progress.setPercent;
        }

        public void set_mouseEventOffset(int left_offset, int top_offset)
        {
            iw_device.setMouseEventOffset(left_offset, top_offset);
        }

        public void set_no_more_alert(bool no_more_alert)
        {
            this.no_more_alert = no_more_alert;
        }

        public void start_to_calibrate_step1()
        {
            int screen_index = IW_DEVICE_MANAGER.calibrationAtScreenIndex;
            System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.AllScreens[screen_index].Bounds;
            // Screen bounds are pixels, so dividing by the scale factor gives WPF units: a
            // 2880-pixel-wide screen at 1.5 gives a Width of 1920.
            this.Width = bounds.Width / MainWindow.scaleFactor;
            this.Height = bounds.Height / MainWindow.scaleFactor;
            // Keeps the canvas's first child and clears the dots left by an earlier step 2.
            seen_canvas.Children.RemoveRange(1, seen_canvas.Children.Count - 1);
            show_grid(calibrationStep1_grid);

            iw_device.use_iw_driver_in_screen = screen_index;
            // Must come before reset_device, which sizes its touch array from the crosses this
            // creates.
            iw_device.setCalibrationResolution(bounds.Size);
            // Resets the device to step 1, which calls changeCrossHairPoint(0) to place the first
            // cross.
            iw_device.reset_device(1);
        }

        private void show_grid(Grid grid)
        {
            foreach (Grid x in new Grid[] { calibrationStep1_grid, calibrationStep2_grid, calibrationAbort_grid })
            {
                // Exactly one of the three grids is visible at a time.
                x.Visibility = x == grid ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private Grid step_grid()
        {
            // Any state other than step 1 shows the step 2 grid.
            return iw_device.data_state == IW_DEVICE_with_HIDReport.IS02_data_state.calibration_step1 ? calibrationStep1_grid : calibrationStep2_grid;
        }

        /// <summary>
        /// The cross points are in pixels; the window is laid out in WPF units.
        /// </summary>
        private void changeCrossHairPoint(int calibration_point_count)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // Invoke waits, so the device's thread is held until the cross has moved.
                this.Dispatcher.Invoke(new IW_DEVICE_with_HIDReport.delegateChangeCrossHairPoint(changeCrossHairPoint), calibration_point_count);
                return;
            }
            Grid grid = step_grid();
            show_grid(grid);
            Path cross = grid == calibrationStep1_grid ? cross_1 : cross_2;
            CalibrationPoint point = (iw_device as IS02_USB_DEVICE).calibration_points[calibration_point_count];
            // Centres the cross on the point: x 288 at scale 1.5 with a 40-wide cross gives a left
            // of 192 - 20 = 172.
            Canvas.SetLeft(cross, point.x / MainWindow.scaleFactor - cross.Width / 2);
            Canvas.SetTop(cross, point.y / MainWindow.scaleFactor - cross.Height / 2);
        }

        private void draw_should_seen_pt(double should_seen_x, double should_seen_y, int pen_number, bool draw_or_clean)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new IW_DEVICE_with_HIDReport.delegateDrawShouldSeenPt(draw_should_seen_pt), should_seen_x, should_seen_y, pen_number, draw_or_clean);
                return;
            }
            // The dots stay until the next start_to_calibrate_step1 clears the canvas.
            Ellipse dot = new Ellipse { Width = 8, Height = 8, Fill = Brushes.Blue };
            Canvas.SetLeft(dot, should_seen_x / MainWindow.scaleFactor - dot.Width / 2);
            Canvas.SetTop(dot, should_seen_y / MainWindow.scaleFactor - dot.Height / 2);
            seen_canvas.Children.Add(dot);
        }

        private void calibration_result(object result)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new IW_DEVICE_with_HIDReport.delegateCalibrationResult(calibration_result), result);
                return;
            }
            // Hides the window before opening the good or poor result window.
            this.Hide();
            if ((result as CalibrationResult).resultQuality == "good")
                new CalibrationComplete().Show();
            else
                new CalibrationComplete_poor().Show();
        }

        private void CalibrationWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                show_grid(calibrationAbort_grid);
                // A paused device drops incoming reports, so no touch counts while the abort grid
                // is shown.
                iw_device.pause();
            }
        }

        /// <summary>
        /// The receiver goes back to its saved calibration.
        /// </summary>
        private void abort_calibration_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            // Restores the saved table, or leaves the device not ready when none is saved, before
            // reports are taken again.
            iw_device.rewrite_cali_data();
            iw_device.resume();
        }

        private void continue_calibration_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the grid of the step the device is still in.
            show_grid(step_grid());
            iw_device.resume();
        }
    }
}
