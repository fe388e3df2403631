/*
 * Runs the hidden, tray-resident host window of the device driver program. On start it sets up
 * file logging and registers a private window message. It then sweeps stale tray icons, creates
 * the hidden helper windows and a notification-area icon, loads a language dictionary, and fills
 * the pop-up device menu from the shared device manager. Device attach, detach, connect and
 * disconnect notifications update the menu entries and show or hide a lost-device alert, passing
 * window work onto the UI thread. The chosen language and two startup options are stored in the
 * registry, and menu actions arrive as strings through one dispatcher method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using com.dormetro.iw_driver;
using Microsoft.Win32;
using System.Runtime.Versioning;
using System.Reflection;
using NLog;
using NLog.Targets;

using com.dormetro.general_lib;

//for multi language support
using System.Globalization;
using System.Resources;
using com.dormetro.wpf_lib;

using System.Linq;

namespace com.dormetro.IS02
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// SetupAPI flag: treat the class GUID passed to SetupDiGetClassDevs as a device interface
        /// class.
        /// </summary>
        protected const int DIGCF_DEVICEINTERFACE = 0x00000010;
        /// <summary>
        /// SetupAPI flag: return only devices that are currently present in the system.
        /// </summary>
        protected const int DIGCF_PRESENT = 2;
        /// <summary>
        /// Message number assigned at run time by RegisterWindowMessage in the constructor; WndProc
        /// compares incoming messages against it.
        /// </summary>
        private int WM_IS02_SHOW_CONTROL_PANEL;

        /// <summary>
        /// Every process that registers the same string gets the same message number, so a message
        /// with this number can reach WndProc from outside this process.
        /// </summary>
        [DllImport("user32", EntryPoint = "RegisterWindowMessage", SetLastError = true,
                CharSet = CharSet.Auto)]
        private static extern int RegisterWindowMessage(string lpString);

        [DllImport("setupapi.dll", SetLastError = true)]
        protected static extern IntPtr SetupDiGetClassDevs(ref Guid gClass, [MarshalAs(UnmanagedType.LPStr)] string strEnumerator, IntPtr hParent, uint nFlags);

        /// <summary>
        /// Per-user registry key holding the "language" and "OpenControlCenterOnStartUp" values
        /// read at startup and written when they change.
        /// </summary>
        private string keyName = @"HKEY_CURRENT_USER\Software\DORMETRO\IW Driver";

        /// <summary>
        /// Tray icon; a mouse press on it re-shows the device menu, and quitting hides it before
        /// the process exits.
        /// </summary>
        System.Windows.Forms.NotifyIcon m_notifyIcon;
        /// <summary>
        /// Divisor that turns device-pixel screen coordinates into WPF units; copied from the
        /// device manager in the constructor.
        /// </summary>
        public static double scaleFactor = 1;
        /// <summary>
        /// Per-user autostart key; the presence of an "IW Driver" value there decides the initial
        /// state of the run-on-start menu option.
        /// </summary>
        private string RunOnStartupKeyName = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Static so that static helpers such as show_pre_calibrationWindow can reach it; it must
        /// be constructed before those helpers run.
        /// </summary>
        public static CalibrationWindow cali_window;
        public static Pre_CalibrationWindow pre_calibrationWindow = new Pre_CalibrationWindow();
        public static SelectScreenWindow selectScreen_window;
        public static ScreenIdentifyWindow screenIdentify_window;
        private NewIWDriverMenu newContextMenu = new NewIWDriverMenu();
        private com.dormetro.iw_driver.Window_Settings settingUI = new com.dormetro.iw_driver.Window_Settings();
        /// <summary>
        /// Last recorded connection status; it only changes for Connected or Disconnected, never
        /// for Offline.
        /// </summary>
        private static IW2_Status.connection_status m_iw2_status = IW2_Status.connection_status.Disconnected;

        public static NLog.Logger myNLog;

        private com.dormetro.Annotator.MainWindow annoApp;

        #region "variable"
        /// <summary>
        /// Shared device manager whose iw_device_list feeds the menu entries.
        /// </summary>
        private IW_DEVICE_MANAGER iw_device_mgr;
        /// <summary>
        /// Holds either the registry string read at startup or an int after the user toggles it;
        /// Convert.ToString turns both into "1" or "0" for comparison.
        /// </summary>
        private Object openControlCenter;
        /// <summary>
        /// Suppresses the lost-device alert while true; Usb_Device_Alive resets it to false on the
        /// alive path.
        /// </summary>
        private bool no_more_alert;
        /// <summary>
        /// At most one alert window is referenced here; a new alert closes a visible earlier one
        /// first.
        /// </summary>
        private LostDeviceWindow lostDeviceWindow;
        #endregion

        #region "RC"
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        /// <summary>
        /// Field order matches the Win32 RECT layout, which GetClientRect fills through the out
        /// parameter.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        #endregion

        public MainWindow()
        {
            // Logging is configured first so every later constructor step can write to the log;
            // the file is recreated on each start, flushed on each write, and kept closed between
            // writes.
            FileTarget oLogfile = new FileTarget();
            oLogfile.Layout = "${longdate} ${logger} ${message}";
            oLogfile.FileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\DORMETRO\IW2\logs\iw2.log";
            oLogfile.KeepFileOpen = false;
            oLogfile.Encoding = System.Text.Encoding.UTF8;
            oLogfile.AutoFlush = true;
            oLogfile.DeleteOldFileOnStartup = true;
            NLog.Config.SimpleConfigurator.ConfigureForTargetLogging(oLogfile, NLog.LogLevel.Debug);
            myNLog = NLog.LogManager.GetLogger("-MainWindow-");
            myNLog.Debug("log start");

            // Registered before the window handle exists, so the number is known when the WndProc
            // hook starts receiving messages.
            WM_IS02_SHOW_CONTROL_PANEL = RegisterWindowMessage("WM_IS02_SHOW_CONTROL_PANEL");

            // Clean up notification icons
            RefreshTrayArea();

            // Sweeps the tray before our own icon is added below, which drops icons left behind by
            // earlier processes that ended without removing them.
            InitializeComponent();
            // A tool window with no taskbar button keeps this host window out of the taskbar and
            // Alt+Tab list.
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            SourceInitialized += MainWindow_SourceInitialized;
            // The first Show creates the window handle and raises SourceInitialized, which
            // installs the WndProc hook; Hide afterwards keeps the window invisible while the hook
            // stays attached.
            Show();

            m_notifyIcon = new System.Windows.Forms.NotifyIcon();
            m_notifyIcon.Icon = IS02.Properties.Resources.IS_02;
            m_notifyIcon.Visible = true;
            m_notifyIcon.MouseDown += m_notifyIcon_MouseDown;

            Hide();

            // The calibration window must exist before set_lang_ui, because the language switch
            // fills its texts only when cali_window is not null.
            cali_window = new CalibrationWindow();
            cali_window.Hide();
            cali_window.Visibility = Visibility.Hidden;
            cali_window.IsVisibleChanged += new DependencyPropertyChangedEventHandler(cali_window_IsVisibleChanged);

            selectScreen_window = new SelectScreenWindow();
            selectScreen_window.Hide();

            screenIdentify_window = new ScreenIdentifyWindow();
            screenIdentify_window.Hide();

            // Also raises the menu when it is already visible, via SetLanguageDictionary.
            set_lang_ui();

            iw_device_mgr = IW_DEVICE_MANAGER.sharedManager;
            scaleFactor = IW_DEVICE_MANAGER.scaleFactor;
            

            // The menu list is only built when the manager reports a successful initialisation;
            // otherwise it stays empty until a DeviceAttached notification rebuilds it.
            if (iw_device_mgr.initialIW_DEVICE())
            {
                UI_initial_device_list();
            }

            // Every string action from the menu goes through menuAction.
            newContextMenu.action = menuAction;

            //register event and receive its message
            NotificationCenter.defaultCenter.addNotificationObserver(NOTIFY_TYPE.DeviceAttached, AttachDevice);
            NotificationCenter.defaultCenter.addNotificationObserver(NOTIFY_TYPE.DeviceDetached, DetachDevice);
            NotificationCenter.defaultCenter.addNotificationObserver(NOTIFY_TYPE.DeviceConnect, ConnectDevice);
            NotificationCenter.defaultCenter.addNotificationObserver(NOTIFY_TYPE.DeviceDisconnect, DisconnectDevice);

            // Registry.GetValue returns the "1" default only when the key exists but the value
            // does not; if the whole key is missing it returns null, Convert.ToString gives an
            // empty string, and the menu is not opened on start.
            openControlCenter = Registry.GetValue(keyName, "OpenControlCenterOnStartUp", "1");
            if (Convert.ToString(openControlCenter) == "1")
            {
                open_control_panel();
                newContextMenu.menu_showMenuOnStart_Enabled = true;
            }
            else
            {
                newContextMenu.menu_showMenuOnStart_Enabled = false;
            }

            // Only existence matters here, not the stored path.
            Object RunOnStartup = Registry.GetValue(RunOnStartupKeyName, "IW Driver", null);
            if (RunOnStartup == null)
            {
                newContextMenu.runOnStart_Enabled = false;
            }
            else
            {
                newContextMenu.runOnStart_Enabled = true;
            }

            Closed += MainWindow_Closed;
        }

        /// <summary>
        /// Closing the window ends the whole process through the quit action.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            menuAction("quit");
        }

        private delegate void dele_AttachDevice(string msg, object sender, object obj);
        private delegate void dele_DetachDevice(string msg, object sender, object obj);
        private delegate void dele_Usb_Device_Alive(Boolean isAlive, AlertClass alertText, Object iw_device = null);
        private delegate void dele_change_iw_device_status(IW_DEVICE specified_iw_device, Boolean isConnected);

        /// <summary>
        /// Notifications may be raised on another thread; Dispatcher.Invoke re-enters this method
        /// synchronously on the UI thread, and the early return stops the off-thread call from
        /// touching the UI.
        /// </summary>
        private void AttachDevice(string msg, object sender, object obj)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new dele_AttachDevice(AttachDevice), new object[] { msg, sender, obj });
                return;
            }
            
            Console.WriteLine("Device Attach");

            // Rebuilds the whole list rather than adding one entry, so the "(n)" numbering of
            // duplicate names is recomputed.
            UI_initial_device_list();

            restart_show_menu();

            AlertClass alertText = new AlertClass(Application.Current.Resources["lang_error_msg_title_plz_connect_receiver"].ToString(), "");
            // The alive path hides any lost-device alert and restarts a visible calibration from
            // step 1.
            this.Usb_Device_Alive(true, alertText);
        }

        /// <summary>
        /// Removes the menu entry whose Tag is the same object reference as sender, after raising
        /// the lost-device alert and hiding the calibration window.
        /// </summary>
        private void DetachDevice(string msg, object sender, object obj)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new dele_DetachDevice(DetachDevice), new object[] { msg, sender, obj });
                return;
            }

            AlertClass alertText = new AlertClass(Application.Current.Resources["lang_error_msg_title_plz_connect_receiver"].ToString(), "");
            this.Usb_Device_Alive(false, alertText);

            cali_window.Visibility = Visibility.Hidden;

            // The loop breaks right after Remove, since changing Children while the foreach is
            // enumerating it would make the next step throw.
            foreach (UC_iw_device uc_iw_device in newContextMenu.devicePanel.Children)
            {
                if (uc_iw_device.Tag == sender)
                {
                    (uc_iw_device.Tag as IW_DEVICE).Dispose();
                    newContextMenu.devicePanel.Children.Remove(uc_iw_device);

                    Adjust_UC_iw_device_corner();

                    restart_show_menu();
                    break;
                }
            }
        }

        /// <summary>
        /// obj carries a boxed int state: 0 clears the alert and marks the entry connected, 1 is
        /// ignored, 2 shows the camera-disconnected alert, and any other value does nothing.
        /// </summary>
        private void ConnectDevice(string msg, object sender, object obj)
        {
            // Unboxing throws if obj is not a boxed int.
            int state = (int)obj;
            Boolean isAlive = true;

            if (state == 0)
            {
                isAlive = false;
                AlertClass alertText = new AlertClass("", "");
                // isAlive was just set to false, so true is passed and the alive path runs.
                this.Usb_Device_Alive(!isAlive, alertText);
                change_iw_device_status(sender as IW_DEVICE, true);
            } else if (state == 1) {
                //ignore it
                return;
            } else if (state == 2) {
                AlertClass alertText = new AlertClass(Application.Current.Resources["lang_error_msg_title_plz_cam_disconnected"].ToString(), Application.Current.Resources["lang_error_msg_content_plz_cam_disconnected"].ToString());
                this.Usb_Device_Alive(!isAlive, alertText);
            }
        }

        /// <summary>
        /// Only state 2 acts: it raises an alert centred on the sender's screen and marks the
        /// matching entry disconnected; states 0 and 1 return with no visible effect.
        /// </summary>
        private void DisconnectDevice(string msg, object sender, object obj)
        {
            int state = (int)obj;
            Boolean isAlive = true;

            if (state == 0)
            {
                isAlive = false;
            } 
            if (state == 1)
            {
                //ignore it
                return;
            } 
            if (state == 2) {
                String msgMore = Application.Current.Resources["lang_error_msg_title_plz_cam_disconnected"].ToString();
                // Swaps the fixed "IW2" text in the title for the sender's own short name, so the
                // alert names the actual device type.
                if (sender is IW_DEVICE_with_HIDReport) {
                    msgMore = msgMore.Replace("IW2", (sender as IW_DEVICE_with_HIDReport).device_short_name());
                }

                AlertClass alertText = new AlertClass(msgMore, Application.Current.Resources["lang_error_msg_content_plz_cam_disconnected"].ToString());
                this.Usb_Device_Alive(!isAlive, alertText, sender);
                // In the state-2 branch isAlive is still true, so this always runs there.
                if (isAlive) {
                    change_iw_device_status(sender as IW_DEVICE, false);
                }
            }
        }

        /// <summary>
        /// Marshals onto the UI thread like AttachDevice, then flags the first entry whose Tag is
        /// this device reference.
        /// </summary>
        private void change_iw_device_status(IW_DEVICE specified_iw_device, Boolean isConnected)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new dele_change_iw_device_status(change_iw_device_status), new object[] { specified_iw_device, isConnected });
                return;
            }
            foreach (UC_iw_device uc_iw_device in newContextMenu.devicePanel.Children)
            {
                if (uc_iw_device.Tag == specified_iw_device)
                {
                    uc_iw_device.IsConnected = isConnected;
                    break;
                }
            }
        }

        /// <summary>
        /// Two passes: the first counts each short name and the second numbers names that occur
        /// more than once. For example, a list of IW2, IW2S, IW2 gives "IW2 (1)", "IW2S", "IW2
        /// (2)".
        /// </summary>
        private void UI_initial_device_list()
        {
            //calculate iw2 and iw2S amount
            Int32 total_iw2 = 0;
            Int32 total_iw2S = 0;
            for (int i = 0; i < iw_device_mgr.iw_device_list.Count; i++) {
                if (iw_device_mgr.iw_device_list[i].device_short_name() == "IW2")
                {
                    total_iw2++;
                }
                else if (iw_device_mgr.iw_device_list[i].device_short_name() == "IW2S")
                {
                    total_iw2S++;
                }                
            }

            Int32 now_iw2 = 0;
            Int32 now_iw2S = 0;

            // The panel is emptied first, so earlier entries and their Tags are dropped before the
            // rebuild.
            newContextMenu.devicePanel.Children.Clear();

            for (int i = 0; i < iw_device_mgr.iw_device_list.Count; i++)
            {
                UC_iw_device uc_iw_device = new UC_iw_device();
                uc_iw_device.DeviceName = iw_device_mgr.iw_device_list[i].device_short_name();
                if (iw_device_mgr.iw_device_list[i].device_short_name() == "IW2" && total_iw2 > 1)
                {
                    now_iw2++;
                    uc_iw_device.DeviceName += " (" + now_iw2 + ")";

                } else if (iw_device_mgr.iw_device_list[i].device_short_name() == "IW2S" && total_iw2S > 1)
                {
                    now_iw2S++;
                    uc_iw_device.DeviceName += " (" + now_iw2S + ")";

                }
                // DetachDevice and change_iw_device_status find entries by this reference, so it
                // must be the same object the manager later sends as the notification sender.
                uc_iw_device.Tag = iw_device_mgr.iw_device_list[i];
                uc_iw_device.calibration = device_call_calibration;

                newContextMenu.devicePanel.Children.Add(uc_iw_device);
            }

            Adjust_UC_iw_device_corner();
        }

        /// <summary>
        /// Rounds only the top corners of the first entry by 5 and squares all the others, so the
        /// stacked entries look like one card; it runs again after each removal because a new entry
        /// may become first.
        /// </summary>
        private void Adjust_UC_iw_device_corner() {
            //adjust corner of UC_iw_device
            for (int i = 0; i < newContextMenu.devicePanel.Children.Count; i++)
            {
                if (i == 0 && newContextMenu.devicePanel.Children[i] as UC_iw_device != null)
                {                    
                    (newContextMenu.devicePanel.Children[i] as UC_iw_device).CornerRadius = new CornerRadius(5, 5, 0, 0);
                }
                else
                {
                    (newContextMenu.devicePanel.Children[i] as UC_iw_device).CornerRadius = new CornerRadius(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// obj is the menu entry that raised the request; its Tag device becomes the calibration
        /// window's active device before the pre-calibration window is shown.
        /// </summary>
        private void device_call_calibration(Object obj)
        {
            IW_DEVICE_with_HIDReport device = (obj as UC_iw_device).Tag as IW_DEVICE_with_HIDReport;
            cali_window.SetIW_Device_activity(ref device);

            this.contextmenu_calibrate_Click(null, null);
        }

        private int get_item_named_index(string itemName)
        {
            return -1;
        }

        /// <summary>
        /// Registry language wins; otherwise the first two letters of the UI culture are used, e.g.
        /// "fr-CA" becomes "fr". Anything other than de, fr, es or it becomes "en".
        /// </summary>
        private void set_lang_ui()
        {
            //first, get language from registry, then from system
            Object lang = Registry.GetValue(keyName, "language", null);
            if (lang == null)
            {
                lang = CultureInfo.CurrentUICulture.Name.Substring(0, 2);
            }

            get_item_named_index("contextmenu_language");

            if (!((lang as String) == "de" || (lang as String) == "fr" || (lang as String) == "es" || (lang as String) == "it"))
            {
                lang = "en";
            }

            // SetLanguageDictionary writes the normalised code back to the registry, so the next
            // start reads it from there.
            SetLanguageDictionary(lang as String);

            settingUI.setPresetLang(lang as String);
        }

        /// <summary>
        /// Runs on both show and hide but only acts when the window becomes visible, placing it at
        /// the top-left of the calibration screen.
        /// </summary>
        private void cali_window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as Window).Visibility == Visibility.Visible)
            {
                if (System.Windows.Forms.Screen.AllScreens.Length == 1)
                {
                    (sender as Window).Left = 0;
                    (sender as Window).Top = 0;
                }
                else
                {
                    // The primary screen starts at (0,0) in both coordinate systems, so no scaling
                    // is needed there.
                    if (System.Windows.Forms.Screen.AllScreens[IW_DEVICE_MANAGER.calibrationAtScreenIndex].Primary)
                    {
                        (sender as Window).Left = 0;
                        (sender as Window).Top = 0;
                    }
                    else
                    {
                        System.Windows.Forms.Screen tmpScreen = System.Windows.Forms.Screen.AllScreens[IW_DEVICE_MANAGER.calibrationAtScreenIndex];

                        // WorkingArea is in device pixels. With Left 1920 and scaleFactor 1.5 the
                        // window Left becomes 1280 WPF units.
                        System.Drawing.Rectangle rec = tmpScreen.WorkingArea;

                        (sender as Window).Left = rec.Left / MainWindow.scaleFactor;
                        (sender as Window).Top = rec.Top / MainWindow.scaleFactor;

                    }
                }
                (sender as CalibrationWindow).set_mouseEventOffset((int)(sender as Window).Left, (int)(sender as Window).Top);
            }
        }

        private void openControlCenterOnStartUp_check_change(object sender, RoutedEventArgs e)
        {
            get_item_named_index("contextmenu_check_ShowControlCenterOnProgramStartup");
        }

        /// <summary>
        /// Nothing happens unless the machine-wide install location value exists.
        /// </summary>
        private void runOnStartUp_check_change(object sender, RoutedEventArgs e)
        {
            String keyLocation = @"HKEY_LOCAL_MACHINE\SOFTWARE\DORMETRO\IW Driver";
            Object objInstallLocation = Registry.GetValue(keyLocation, "InstallLocation", null);

            if (objInstallLocation != null)
            {
                RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                rk.Close();

                get_item_named_index("contextmenu_check_RunDriverOnStartup");
            }
        }

        /// <summary>
        /// Needs the window handle, which only exists once SourceInitialized fires.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// Leaves handled unset and returns zero, so the registered message and all others continue
        /// through normal processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
                ref Boolean handled)
        {
            if (msg == WM_IS02_SHOW_CONTROL_PANEL)
            {
                open_control_panel();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Any mouse button opens the menu; setting Owner to this window keeps the menu tied to it.
        /// </summary>
        void m_notifyIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Show();
            newContextMenu.InvalidateVisual();

            newContextMenu.Owner = this;

            restart_show_menu();

            this.Focus();
            Topmost = true;
        }

        /// <summary>
        /// Shows the menu and puts it in the bottom-right corner of the primary work area, 5 units
        /// from the right edge. For example, with a work area right of 1920, bottom of 1040 and a
        /// 300×400 menu: Left 1615, Top 640.
        /// </summary>
        private void restart_show_menu()
        {
            newContextMenu.AutoHideDelay = 3;
            newContextMenu.UpdateLayout();
            newContextMenu.Show();

            // obtain the workspace of the monitor
            Rect rect = SystemParameters.WorkArea;

            // after the menu is visible, the RenderSize of the menu is determined
            newContextMenu.restart_autohide();
            // ActualWidth and ActualHeight are only valid after Show, which is why positioning
            // comes last.
            newContextMenu.Left = rect.Right - newContextMenu.ActualWidth - 5;
            newContextMenu.Top = rect.Bottom - newContextMenu.ActualHeight;
        }

        private void contextmenu_calibrate_Click(object sender, RoutedEventArgs e)
        {
            show_pre_calibrationWindow();
        }

        /// <summary>
        /// The machine-wide install location is preferred over the per-user one; the executable
        /// name is appended to whichever is found. If neither exists or the file is missing, a
        /// yes/no prompt can open a help page in the browser.
        /// </summary>
        private void contextmenu_openAnnotator_Click(object sender, RoutedEventArgs e)
        {
            String keyLocation = @"HKEY_LOCAL_MACHINE\SOFTWARE\DORMETRO\Annotator";
            Object objInstallLocation = Registry.GetValue(keyLocation, "InstallLocation", null);

            String keyLocation2 = @"HKEY_CURRENT_USER\SOFTWARE\DORMETRO\Annotator";
            Object objInstallLocation2 = Registry.GetValue(keyLocation2, "InstallLocation", null);

            String executableFilePath = null;

            if (objInstallLocation != null)
            {
                executableFilePath = objInstallLocation.ToString() + @"\Annotator.exe";
            }
            else if (objInstallLocation2 != null)
            {
                executableFilePath = objInstallLocation2.ToString() + @"\Annotator.exe";
            }

            if (executableFilePath != null && File.Exists(executableFilePath))
            {
                //description: create and start Process
                Process.Start(executableFilePath);
            }
            else
            {
                String msg = Application.Current.Resources["lang_Cannot_Open_Annotator"].ToString() + "\r\n" + Application.Current.Resources["lang_Download_Annotator"].ToString();

                MessageBoxResult result = System.Windows.MessageBox.Show(msg, "", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    //description: create and start Process
                    Process.Start("http://support.example/support/qa/Annotator");
                }
            }

        }

        /// <summary>
        /// Resets the calibration window's alert flag before showing the pre-calibration window
        /// centred and topmost; cali_window must already be constructed.
        /// </summary>
        public static void show_pre_calibrationWindow()
        {
            cali_window.set_no_more_alert(false);
            pre_calibrationWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            pre_calibrationWindow.Topmost = true;
            pre_calibrationWindow.Show();
        }

        /// <summary>
        /// Offline is only considered when the last recorded status is Connected, and it leaves
        /// m_iw2_status unchanged, so a later language refresh uses the last Connected or
        /// Disconnected value.
        /// </summary>
        public static void change_iw2_status_msg(IW2_Status.connection_status iw2_status)
        {
            // Built from the file version of the running assembly plus a localised "version"
            // label.
            String versionNumberImage = " (" + Application.Current.Resources["lang_Menu_Version"].ToString() + " " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString() + ")";

            if (iw2_status == IW2_Status.connection_status.Connected)
            {
                m_iw2_status = iw2_status;

                String statusText = Application.Current.Resources["lang_Menu_Status_connected"].ToString() + versionNumberImage;

            } else if (iw2_status == IW2_Status.connection_status.Disconnected)
            {
                m_iw2_status = iw2_status;

                String statusText = Application.Current.Resources["lang_Menu_Status_disconnected"].ToString() + versionNumberImage;

            } else if (iw2_status == IW2_Status.connection_status.Offline && m_iw2_status == IW2_Status.connection_status.Connected)
            {
                String statusText = Application.Current.Resources["lang_Menu_Status_offline"].ToString() + versionNumberImage;
            }

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
            new ThreadStart(delegate()
            {
            }));
        }

        /// <summary>
        /// Finds the tray toolbar by window class and caption. When the main area is not found by
        /// its first caption it tries the alternate caption and also sweeps the overflow area. Each
        /// toolbar then gets a grid of mouse-move messages.
        /// </summary>
        public void RefreshTrayArea()
        {
            IntPtr systemTrayContainerHandle = FindWindow("Shell_TrayWnd", null);
            IntPtr systemTrayHandle = FindWindowEx(systemTrayContainerHandle, IntPtr.Zero, "TrayNotifyWnd", null);
            IntPtr sysPagerHandle = FindWindowEx(systemTrayHandle, IntPtr.Zero, "SysPager", null);
            IntPtr notificationAreaHandle = FindWindowEx(sysPagerHandle, IntPtr.Zero, "ToolbarWindow32", "Notification Area");
            if (notificationAreaHandle == IntPtr.Zero)
            {
                notificationAreaHandle = FindWindowEx(sysPagerHandle, IntPtr.Zero, "ToolbarWindow32", "User Promoted Notification Area");
                var notifyIconOverflowWindow = FindWindow("NotifyIconOverflowWindow", null);
                var overflowNotificationAreaHandle = FindWindowEx(notifyIconOverflowWindow, IntPtr.Zero, "ToolbarWindow32", "Overflow Notification Area");
                RefreshTrayArea(overflowNotificationAreaHandle);
            }
            RefreshTrayArea(notificationAreaHandle);
        }

        /// <summary>
        /// Moving the pointer over a tray icon whose owner process has ended makes the shell remove
        /// it. lParam packs y in the high word and x in the low word, e.g. x=10, y=20 gives
        /// (20&lt;&lt;16)+10 = 1310730; the 5-pixel step covers the client rect in a grid.
        /// </summary>
        private static void RefreshTrayArea(IntPtr windowHandle)
        {
            const uint wmMousemove = 0x0200;
            RECT rect;
            GetClientRect(windowHandle, out rect);
            for (var x = 0; x < rect.right; x += 5)
                for (var y = 0; y < rect.bottom; y += 5)
                    SendMessage(windowHandle, wmMousemove, 0, (y << 16) + x);
        }

        #region "multiple language"
        /// <summary>
        /// Returns a relative folder with a trailing slash. Because SetLanguageDictionary may store
        /// "en" rather than "en-US", English reaches the default branch, which gives the same
        /// folder.
        /// </summary>
        public static string getTipsImagePath() {
            string imgPath = "";
            switch (appLang)
            {
                case "en-US":
                    imgPath = "images/Calibration/01 English/";
                    break;
                case "de":
                    imgPath = "images/Calibration/02 German/";
                    break;
                case "fr":
                    imgPath = "images/Calibration/03 France/";
                    break;
                case "es":
                    imgPath = "images/Calibration/04 Spanish/";
                    break;
                case "it":
                    imgPath = "images/Calibration/05 Italian/";
                    break;
                default:
                    imgPath = "images/Calibration/01 English/";
                    break;
            }
            return imgPath;

        }

        /// <summary>
        /// Same language-to-folder mapping as getTipsImagePath, under the diagnosis image tree.
        /// </summary>
        public static string getDiagnosisResultImagePath()
        {
            string imgPath = "";
            switch (appLang)
            {
                case "en-US":
                    imgPath = "images/Diagnosis/01 English/";
                    break;
                case "de":
                    imgPath = "images/Diagnosis/02 German/";
                    break;
                case "fr":
                    imgPath = "images/Diagnosis/03 France/";
                    break;
                case "es":
                    imgPath = "images/Diagnosis/04 Spanish/";
                    break;
                case "it":
                    imgPath = "images/Diagnosis/05 Italian/";
                    break;
                default:
                    imgPath = "images/Diagnosis/01 English/";
                    break;
            }
            return imgPath;

        }

        /// <summary>
        /// Set only by SetLanguageDictionary, to the code it was passed, before normalisation.
        /// </summary>
        public static string appLang { get; set; }

        /// <summary>
        /// Bare folder name for the current language, without path prefix or trailing slash;
        /// unknown codes fall back to English.
        /// </summary>
        public string appLang_folder_format
        {
            get {
                switch (appLang)
                {
                    case "en-US":
                        return "01 English";
                    case "de":
                        return "02 German";
                    case "fr":
                        return "03 France";
                    case "es":
                        return "04 Spanish";
                    case "it":
                        return "05 Italian";
                    default:
                        return "01 English";
                }
            }
        }

        /// <summary>
        /// Unknown codes load the English dictionary and store "en". The old language dictionary is
        /// removed before the new one is merged, so resource lookups resolve to the new language.
        /// Texts are then refreshed and a visible menu is re-placed, since its size may change.
        /// </summary>
        private void SetLanguageDictionary(string lang)
        {
            MainWindow.appLang = lang;

            //from http://www.codeproject.com/Articles/19713/Easy-Localization-of-WPF-Applications
            ResourceDictionary dict = new ResourceDictionary();
            switch (lang)
            {
                case "en-US":
                case "en":
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.IS02;component/lang/lang_en.xaml");
                    Registry.SetValue(keyName, "language", "en");
                    break;
                case "fr":
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.IS02;component/lang/lang_fr.xaml");
                    Registry.SetValue(keyName, "language", "fr");
                    break;
                case "de":
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.IS02;component/lang/lang_de.xaml");
                    Registry.SetValue(keyName, "language", "de");
                    break;
                case "es":
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.IS02;component/lang/lang_es.xaml");
                    Registry.SetValue(keyName, "language", "es");
                    break;
                case "it":
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.IS02;component/lang/lang_it.xaml");
                    Registry.SetValue(keyName, "language", "it");
                    break;
                default:
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.IS02;component/lang/lang_en.xaml");
                    Registry.SetValue(keyName, "language", "en");
                    break;
            }

            remove_lang_dict();

            Application.Current.Resources.MergedDictionaries.Add(dict);

            change_menu_multi_language();
            if (newContextMenu.Visibility == System.Windows.Visibility.Visible)
            {
                this.restart_show_menu();
            }
        }

        /// <summary>
        /// Rebuilds the box as one centred paragraph and colours only the first occurrence of
        /// searchText; empty text or empty search leaves everything uncoloured.
        /// </summary>
        private void colorPartInRTB(RichTextBox richTextBox1, string srcText, string searchText, SolidColorBrush myColor)
        {   
            FlowDocument myFlowDoc = new FlowDocument();
            Paragraph myPara = new Paragraph();
            myPara.Inlines.Add(new Run(srcText));
            myFlowDoc.Blocks.Add(myPara);
            myFlowDoc.TextAlignment = System.Windows.TextAlignment.Center;
            richTextBox1.Document = myFlowDoc;

            if (srcText.Length > 0 && searchText.Length > 0)
                {
                    int startPos = srcText.IndexOf(searchText);

                    if (startPos >= 0)
                    {
                        int endPos = startPos + searchText.Length - 1;

                        // Offsets count characters inside the single Run. For "Press ESC to exit"
                        // and "ESC": startPos 6, endPos 8, pointers at offsets 6 and 9, so exactly
                        // three characters are coloured.
                        TextPointer startPointer = richTextBox1.Document.ContentStart.GetNextInsertionPosition(LogicalDirection.Forward).GetPositionAtOffset(startPos, LogicalDirection.Forward);
                        TextPointer endPointer = richTextBox1.Document.ContentStart.GetNextInsertionPosition(LogicalDirection.Forward).GetPositionAtOffset(endPos + 1, LogicalDirection.Forward);
                        TextRange range = new TextRange(startPointer, endPointer);
                        range.ApplyPropertyValue(TextElement.ForegroundProperty, myColor);
                    }
                }
        }

        /// <summary>
        /// Reapplies language-dependent text that is set in code rather than bound to resources:
        /// the status line and the calibration window texts.
        /// </summary>
        private void change_menu_multi_language()
        {
            change_iw2_status_msg(m_iw2_status);

            if (cali_window != null)
            {
                this.colorPartInRTB(cali_window.rtb_7, Application.Current.Resources["lang_CalibrationWindowDescription_7"].ToString(), Application.Current.Resources["lang_CalibrationWindowDescription_7_colorPart"].ToString(), new SolidColorBrush(Colors.Red));
                cali_window.CalibrationWindowDescription_8.Text = Application.Current.Resources["lang_CalibrationWindowDescription_8"].ToString();

                // Any Purpose other than calibration or diagnosis leaves the abort texts as they
                // are.
                if (cali_window.Purpose == "calibration")
                {
                    cali_window.abortTitle.Text = Application.Current.Resources["lang_Abort_Calibration"].ToString();
                    cali_window.abortContent.Text = Application.Current.Resources["lang_Abort_Calibration_msg"].ToString();
                }
                else if (cali_window.Purpose == "diagnosis")
                {
                    cali_window.abortTitle.Text = Application.Current.Resources["lang_Abort_Diagnosis"].ToString();
                    cali_window.abortContent.Text = Application.Current.Resources["lang_Abort_Diagnosis_msg"].ToString();
                }
            }
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift an unvisited dictionary into the index
        /// just checked; every dictionary whose source contains "lang/lang_" is removed.
        /// </summary>
        private void remove_lang_dict() {
            for (int i = Application.Current.Resources.MergedDictionaries.Count - 1; i >= 0; i--)
            {
                if (Application.Current.Resources.MergedDictionaries[i].Source.OriginalString.Contains("lang/lang_"))
                {
                    Application.Current.Resources.MergedDictionaries.RemoveAt(i);
                }
            }
        }

        private void clear_all_lang_check()
        {
            get_item_named_index("contextmenu_language");
        }
        #endregion

        /// <summary>
        /// Maps the clicked item's Name to a language code; other names only get the check mark.
        /// </summary>
        private void menu_lang_Click(object sender, RoutedEventArgs e)
        {

            clear_all_lang_check();

            MenuItem menuItem = sender as MenuItem;
            menuItem.IsChecked = true;


            if (menuItem.Name == "menu_lang_en")
            {
                Registry.SetValue(keyName, "language", "en");
                this.SetLanguageDictionary("en");
            }
            else if (menuItem.Name == "menu_lang_de")
            {
                Registry.SetValue(keyName, "language", "de");
                this.SetLanguageDictionary("de");
            }
            else if (menuItem.Name == "menu_lang_fr")
            {
                Registry.SetValue(keyName, "language", "fr");
                this.SetLanguageDictionary("fr");
            }
            else if (menuItem.Name == "menu_lang_es")
            {
                Registry.SetValue(keyName, "language", "es");
                this.SetLanguageDictionary("es");
            }
            else if (menuItem.Name == "menu_lang_it")
            {
                Registry.SetValue(keyName, "language", "it");
                this.SetLanguageDictionary("it");
            }
        }

        #region "Load Menu"
        /// <summary>
        /// Dispatches the string actions sent by the menu; unknown strings do nothing.
        /// </summary>
        private void menuAction(string act_str)
        {
            if (act_str == "quit")
            {
                // Hiding the icon before the process exits keeps it from lingering in the tray;
                // the process exits with code 110.
                m_notifyIcon.Visible = false;
                Environment.Exit(110);
            }
            else if (act_str == "setting")
            {
                // settingUI is wired with this window and the language and update callbacks before
                // it is shown.
                if (!mainCanvas.Children.Contains(settingUI))
                {
                    settingUI.controlOwner = this;
                    settingUI.setLanguage = SetLanguageDictionary;
                    settingUI.updateItem_isSelect = UpdateItem_isSelect;
                    settingUI.Show();
                }
            }
            else if (act_str == "openAnnotator")
            {
                this.contextmenu_openAnnotator_Click(null, null);
            }
            else if (act_str == "click_showMenuOnStart")
            {
                // Toggles between 1 and 0 and saves the new value as a string, matching what the
                // constructor reads.
                if (Convert.ToString(openControlCenter) == "1")
                {
                    openControlCenter = 0;
                    newContextMenu.menu_showMenuOnStart_Enabled = false;
                }
                else
                {
                    openControlCenter = 1;
                    newContextMenu.menu_showMenuOnStart_Enabled = true;
                }

                Registry.SetValue(keyName, "OpenControlCenterOnStartUp", Convert.ToString(openControlCenter));
            }
            else if (act_str == "click_runIWOnStart")
            {
                String keyLocation = @"HKEY_LOCAL_MACHINE\SOFTWARE\DORMETRO\IW Driver";
                Object objInstallLocation = Registry.GetValue(keyLocation, "InstallLocation", null);

                if (objInstallLocation != null)
                {
                    RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

                    // Writes the install path plus the executable name when the option is on, and
                    // deletes the value when it is off.
                    if (newContextMenu.runOnStart_Enabled)
                    {
                        rk.SetValue("IW Driver", objInstallLocation.ToString() + @"\IW Driver.exe");
                    }
                    else
                    {
                        rk.DeleteValue("IW Driver");
                    }
                    rk.Close();
                }
            }
        }
        #endregion
        private void contextmenu_open_control_panel_Click(object sender, RoutedEventArgs e)
        {
            open_control_panel();
        }

        /// <summary>
        /// Opening the control panel means showing the device menu.
        /// </summary>
        private void open_control_panel()
        {
            restart_show_menu();
        }

        /// <summary>
        /// The false path shows a new lost-device window unless no_more_alert is set. An earlier
        /// window that is still on screen is closed first.
        /// </summary>
        public void Usb_Device_Alive(Boolean isAlive, AlertClass alertText, Object iw_device = null)
        {
            // Marshals onto the UI thread first, since it creates and moves windows.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new dele_Usb_Device_Alive(Usb_Device_Alive), new object[] { isAlive, alertText, iw_device });
                return;
            }
            if (!isAlive)
            {
                if (!no_more_alert)
                {
                    if (lostDeviceWindow != null && lostDeviceWindow.IsVisible)
                    {
                        lostDeviceWindow.Close();
                    }
                    lostDeviceWindow = new LostDeviceWindow();
                    lostDeviceWindow.setTitle(alertText.alertTitle);
                    lostDeviceWindow.setText(alertText.alertTextMore);

                    lostDeviceWindow.Show();
                    lostDeviceWindow.Topmost = true;
                }

                // get current calibration activity screen index
                int current_calibration_at_screen_index = 0;
                // Uses screen 0 unless a device was passed and there is more than one screen; the
                // device then supplies its screen index.
                if (iw_device != null && System.Windows.Forms.Screen.AllScreens.Length > 1)
                {
                    current_calibration_at_screen_index = (iw_device as IW_DEVICE_with_HIDReport).use_iw_driver_in_screen;
                }

                System.Windows.Forms.Screen current_screen = System.Windows.Forms.Screen.AllScreens[current_calibration_at_screen_index];

                // Centres the alert on that screen in WPF units. For example, bounds Left 1920,
                // Width 1920, window Width 400 and scaleFactor 1.25 give (1920 + (1920 - 500) / 2)
                // / 1.25 = 2104.
                lostDeviceWindow.Left = (current_screen.Bounds.Left + ((current_screen.Bounds.Width - lostDeviceWindow.Width * scaleFactor) / 2)) / scaleFactor;
                lostDeviceWindow.Top = (current_screen.Bounds.Top + ((current_screen.Bounds.Height - lostDeviceWindow.Height * scaleFactor) / 2)) / scaleFactor;
            }
            else
            {  
                // The alive path clears the suppress flag and drops the alert reference, so the
                // next loss shows a fresh window.
                no_more_alert = false;

                if (lostDeviceWindow != null)
                {
                    lostDeviceWindow.Hide();
                    lostDeviceWindow = null;
                }

                if (cali_window != null)
                {
                    if (cali_window.Visibility != Visibility.Visible)
                        return;

                    // A visible step 1 or step 2 restarts calibration from step 1; an abort screen
                    // is left as it is.
                    if (cali_window.calibrationStep1_grid.Visibility == Visibility.Visible)
                    {
                        cali_window.start_to_calibrate_step1();
                    }
                    else if (cali_window.calibrationStep2_grid.Visibility == Visibility.Visible)
                    {
                        cali_window.start_to_calibrate_step1();
                    }
                    else if (cali_window.calibrationAbort_grid.Visibility == Visibility.Visible)
                    {
                        //do nothing
                    }
                }
            }
        }

        private void contextmenu_drawing_mode_Click(object sender, RoutedEventArgs e)
        {
            // One annotation window instance is created on first use and reused by both modes.
            if (annoApp == null) annoApp = new com.dormetro.Annotator.MainWindow();
            annoApp.Show();
            annoApp.mainMenu.mode = com.dormetro.Annotator.AnnotatorMode.Drawing;
        }

        private void contextmenu_whiteboard_mode_Click(object sender, RoutedEventArgs e)
        {
            if (annoApp == null) annoApp = new com.dormetro.Annotator.MainWindow();
            annoApp.Show();
            annoApp.mainMenu.mode = com.dormetro.Annotator.AnnotatorMode.Whiteboard;
        }

        /// <summary>
        /// Recording and keyboard actions only act once a mode handler has created annoApp.
        /// </summary>
        private void contextmenu_recording_Click(object sender, RoutedEventArgs e)
        {
            if (annoApp != null) annoApp.toolClick(com.dormetro.Annotator.MenuTool.ScreenRecord);
        }

        private void contextmenu_open_keyboard_Click(object sender, RoutedEventArgs e)
        {
            if (annoApp != null) annoApp.toolClick(com.dormetro.Annotator.MenuTool.VirtualKeyboard);
        }

        private void SetDownloadComplete(Object downloadInfo) {
            settingUI.setDownloadComplete(downloadInfo);
        }

        private void SetDownloadProgress(Object downloadInfo)
        {
            settingUI.setDownloadProgress(downloadInfo);
        }

        /// <summary>
        /// Callbacks are assigned before the thread starts, so they are set when the worker begins;
        /// the thread receives the "Annotator" argument.
        /// </summary>
        private void UpdateItem_isSelect()
        {
            Thread tmpThread = new Thread(DORMETRO_MISC.appHaveNewerVersion_2);
            DORMETRO_MISC.downloadComplete = SetDownloadComplete;
            DORMETRO_MISC.downloadProgress = SetDownloadProgress;
            tmpThread.Start("Annotator");
        }

    }
}
