/*
 * A tool-style popup menu that turns item clicks into string commands for a host-supplied delegate
 * and hides itself after a spell without activity. One DispatcherTimer holds the countdown:
 * becoming visible, moving the mouse or calling restart_autohide restarts it, a tick hides the
 * window, and closing stops it. Two items show a check or blank icon for their on/off state, and
 * the width follows the widest item.
 */
using com.dormetro.wpf_lib;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace com.dormetro.IS02
{
    /// <summary>
    /// NewIWDriverMenu.xaml 的互動邏輯
    /// </summary>
    public partial class NewIWDriverMenu : CustomWindow
    {
        public delegate void dele_action(String menuAction);

        /// <summary>
        /// Receives commands such as "quit" or "setting". While it is null, clicks are ignored.
        /// </summary>
        public dele_action action;

        private DispatcherTimer timer;

        private int _autoHideDelay;
        public int AutoHideDelay
        {
            get { return _autoHideDelay; }
            set
            {
                _autoHideDelay = value;
                // The timer interval follows this value in seconds. The constructor only copies
                // the field's starting value of 0.
                timer.Interval = TimeSpan.FromSeconds(AutoHideDelay);
            }
        }
        private BitmapSource enable_icon = new BitmapImage(new Uri("pack://application:,,,/com.dormetro.IS02;component/images/icon/v3/check.png", UriKind.RelativeOrAbsolute));
        private BitmapSource disable_icon = new BitmapImage(new Uri("pack://application:,,,/com.dormetro.IS02;component/images/icon/v3/20x20_empty.png", UriKind.RelativeOrAbsolute));

        private bool _runOnStart;

        public NewIWDriverMenu()
        {
            this.Loaded += NewIWDriverMenu_Loaded;
            // Loaded is hooked before InitializeComponent. runOnStart_Enabled is set after it
            // because its setter needs the named menu item to exist.
            InitializeComponent();
            this.MouseMove += AutoHide_MouseMove;
            this.IsVisibleChanged += NewIWDriverMenu_IsVisibleChanged;
            this.Closed += AutoHide_Closed;
            // Tying the timer to this window's Dispatcher makes Tick run on the UI thread, where
            // Visibility may be changed.
            timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
            timer.Interval = TimeSpan.FromSeconds(AutoHideDelay);
            timer.Stop();
            timer.Tick += timer_Tick;
            runOnStart_Enabled = false;
        }

        /// <summary>
        /// Keeps the menu off the taskbar, then applies the base window's extended-style setup.
        /// </summary>
        private void NewIWDriverMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // Hide customed window from taskbar
            ShowInTaskbar = false;

            // Setting window and window extended attributes
            CustomWindow_Loaded(sender, e);
        }

        private void NewIWDriverMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Checks Visibility rather than the new IsVisible value. Stop then Start restarts the
            // countdown from the full interval.
            if (this.Visibility == Visibility.Visible)
            {
                timer.Stop();
                timer.Start();
            }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            base.ArrangeOverride(arrangeBounds);

            // Width is at least 262 and grows to the widest child. For example, children 240 and
            // 300 wide give 300. Height passes through unchanged.
            double maxWidth = 262;
            foreach (FrameworkElement UCElement in menuPanel.Children)
            {
                if (UCElement.ActualWidth > maxWidth)
                {
                    maxWidth = UCElement.ActualWidth;
                }
            }

            return new Size(maxWidth, arrangeBounds.Height);
        }

        #region autohide menu
        private void timer_Tick(object sender, EventArgs e)
        {
            // After hiding, the timer stays stopped until something restarts it.
            if (this.Visibility == Visibility.Visible)
            {
                this.Visibility = Visibility.Hidden;
                timer.Stop();
            }
        }
        private void AutoHide_MouseMove(object sender, MouseEventArgs e)
        {
            timer.Stop();
            timer.Start();
        }

        private void AutoHide_Closed(object sender, EventArgs e)
        {
            timer.Stop();
        }

        public void restart_autohide()
        {
            timer.Stop();
            timer.Start();
        }
        #endregion autohide menu

        public bool runOnStart_Enabled
        {
            get { return _runOnStart; }
            set
            {
                _runOnStart = value;
                if (value)
                {
                    menu_runIWOnStart.Image = enable_icon;
                }
                else
                {
                    menu_runIWOnStart.Image = disable_icon;
                }
            }
        }

        private void menu_Click(object sender, RoutedEventArgs e)
        {
            if (action != null)
            {
                // Expects each menu item to be a SubMenuButton and dispatches on its XAML name. A
                // name that matches no branch sends nothing.
                String btnName = (sender as SubMenuButton).Name;

                if (btnName == "menu_quit")
                    action.Invoke("quit");
                else if (btnName == "menu_openAnnotator")
                    action.Invoke("openAnnotator");
                else if (btnName == "menu_showMenuOnStart")
                    action.Invoke("click_showMenuOnStart");
                else if (btnName == "menu_runIWOnStart")
                {
                    // The check state flips before the host is told, so the host can read the new
                    // value from runOnStart_Enabled.
                    runOnStart_Enabled = !runOnStart_Enabled;
                    action.Invoke("click_runIWOnStart");
                }
                else if (btnName == "menu_setting")
                    action.Invoke("setting");
            }
        }
        /// <summary>
        /// Set-only and not stored: it only picks the icon, so the host keeps the real setting.
        /// </summary>
        public bool menu_showMenuOnStart_Enabled
        {
            set
            {
                if (value)
                {
                    menu_showMenuOnStart.Image = enable_icon;
                }
                else
                {
                    menu_showMenuOnStart.Image = disable_icon;
                }
            }
        }
    }
}
