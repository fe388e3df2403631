/*
 * Lets the user pick the screen to calibrate. Each time the window is shown, it lists one choice
 * per screen and checks the first one. Every checked choice shows that screen's number on it. OK
 * stores the index for the calibration and starts it.
 */
using System.Windows;
using System.Windows.Controls;
using com.dormetro.iw_driver;
using com.dormetro.wpf_lib;

namespace com.dormetro.IS02
{
    /// <summary>
    /// One choice per screen; the chosen screen shows its number.
    /// </summary>
    public partial class SelectScreenWindow : CustomWindow
    {
        /// <summary>
        /// Zero-based index into Screen.AllScreens.
        /// </summary>
        private int selected_screen_index;

        public SelectScreenWindow()
        {
            InitializeComponent();
            // The event fires on both show and hide, so the handler checks which one happened.
            IsVisibleChanged += SelectScreenWindow_IsVisibleChanged;
        }

        /// <summary>
        /// The choices are made again each time, as screens may have been added or removed.
        /// </summary>
        private void SelectScreenWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding also raises the event, and the list is not rebuilt then.
            if (!IsVisible)
                return;

            screen_panel.Children.Clear();
            for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
            {
                // Tag keeps the zero-based index, while the label counts from 1.
                RadioButton screen_choice = new RadioButton { Content = "Screen " + (i + 1), Tag = i, Margin = new Thickness(0, 0, 0, 6) };
                screen_choice.Checked += screen_choice_Checked;
                screen_panel.Children.Add(screen_choice);
            }
            (screen_panel.Children[0] as RadioButton).IsChecked = true;
        }

        private void screen_choice_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the first choice when the window is shown runs this too, so the index and
            // the number on screen are set on every showing.
            selected_screen_index = (int)(sender as RadioButton).Tag;
            MainWindow.screenIdentify_window.show_number(selected_screen_index + 1, System.Windows.Forms.Screen.AllScreens[selected_screen_index]);
        }

        private void ok_select_screen_Click(object sender, RoutedEventArgs e)
        {
            // Set before calibration starts, because start_to_calibrate_step1 reads this index to
            // size the window and choose the screen.
            IW_DEVICE_MANAGER.calibrationAtScreenIndex = selected_screen_index;
            this.Hide();
            MainWindow.screenIdentify_window.Hide();
            Pre_CalibrationWindow.calibrate_chosen_screen();
        }

        private void cancel_select_screen_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            MainWindow.screenIdentify_window.Hide();
        }
    }
}
