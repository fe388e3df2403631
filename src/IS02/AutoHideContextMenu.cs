/*
 * Closes the context menu by itself once the mouse has not moved over it for AutoHideDelay
 * seconds. Opening the menu starts a DispatcherTimer on the menu's dispatcher, each mouse move
 * restarts it, and closing stops it; a tick sets IsOpen to false if the menu is still open.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;

 namespace com.dormetro.IS02 
 {
    public class AutoHideContextMenu : ContextMenu
    {
        private DispatcherTimer timer;

        /// <summary>
        /// Delay in whole seconds; setting it also updates the timer interval.
        /// </summary>
        private int _autoHideDelay;
        public int AutoHideDelay
        {
            get { return _autoHideDelay; }
            set 
            {
                _autoHideDelay = value;
                timer.Interval = TimeSpan.FromSeconds(AutoHideDelay);
            }
        }

        public AutoHideContextMenu()
        {
            this.MouseMove += new System.Windows.Input.MouseEventHandler(AutoHideContextMenu_MouseMove);
            this.Opened += new System.Windows.RoutedEventHandler(AutoHideContextMenu_Opened);
            this.Closed += new System.Windows.RoutedEventHandler(AutoHideContextMenu_Closed);
            timer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
            // AutoHideDelay is still 0 here, so the interval stays zero until the property is
            // assigned.
            timer.Interval = TimeSpan.FromSeconds(AutoHideDelay);
            timer.Stop();
            timer.Tick += new EventHandler(timer_Tick);
         }

        void timer_Tick(object sender, EventArgs e)
        {
            if (this.IsOpen)
            {
                this.IsOpen = false;
            }
        }

        void AutoHideContextMenu_MouseMove(object sender, MouseEventArgs e)
        {
            // Stopping before starting resets the countdown, so the delay counts from the last
            // mouse move.
            timer.Stop();
            timer.Start();
        }

        void AutoHideContextMenu_Opened(object sender, System.Windows.RoutedEventArgs e)
        {
            timer.Start();
        }

        void AutoHideContextMenu_Closed(object sender, System.Windows.RoutedEventArgs e)
        {
            timer.Stop();
        }
    }
 }
