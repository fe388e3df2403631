using com.dormetro.wpf_lib;

namespace com.dormetro.IS02
{
    /// <summary>
    /// Shows a screen's number, large, near the top-left corner of that screen.
    /// </summary>
    public partial class ScreenIdentifyWindow : CustomWindow
    {
        public ScreenIdentifyWindow()
        {
            InitializeComponent();
        }

        public void show_number(int number, System.Windows.Forms.Screen screen)
        {
            screen_number.Text = number.ToString();
            // Screen bounds are in pixels; the window is placed in WPF units.
            this.Left = screen.Bounds.Left / MainWindow.scaleFactor + 40;
            this.Top = screen.Bounds.Top / MainWindow.scaleFactor + 40;
            this.Show();
        }
    }
}
