/*
 * Keeps one running copy of the application per machine for a given name. Make tries to open a
 * named event. The first copy creates it and waits on it from the thread pool, and each signal
 * brings its main window to the front. A later copy instead broadcasts a registered window
 * message, signals the event and exits.
 */
using System;
using System.Linq;
using System.Windows;

namespace com.dormetro.IS02 {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application {

		protected override void OnStartup (StartupEventArgs e) {
			// Runs before base.OnStartup so a repeated launch exits before the base startup work
			// runs.
			WpfSingleInstance.Make("DORMETRO IW2", this);
			base.OnStartup(e);
		}
	}

	class WpfSingleInstance {
		private const int HWND_BROADCAST = 0xFFFF;

		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		private static extern int RegisterWindowMessage(string lpString);

		[System.Runtime.InteropServices.DllImport("user32", EntryPoint = "SendMessageA")]
		private static extern int SendMessage(IntPtr Hwnd, int wMsg, int wParam, int lParam);

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		private static extern IntPtr FindWindow([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
										   string lpClassName,
										   [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
										   string lpWindowName);

		internal static void Make(string name, Application app) {
			// The event name is scoped by machine name, e.g. "PC1-DORMETRO IW2".
			System.Threading.EventWaitHandle eventWaitHandle = null; var eventWaitHandleName = Environment.MachineName + "-" + name;

			bool createNew = false;
			// OpenExisting throws when no event of that name exists, and any exception here is
			// taken to mean this is the first copy.
			try { eventWaitHandle = System.Threading.EventWaitHandle.OpenExisting(eventWaitHandleName); }
			catch { createNew = true; }
			if (createNew) {
				eventWaitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset, eventWaitHandleName);

				// With a timeout of -1 and executeOnlyOnce false, the wait never times out and
				// re-arms after each signal. The AutoReset event releases it once per later
				// launch.
				System.Threading.ThreadPool.RegisterWaitForSingleObject(eventWaitHandle, waitOrTimerCallback, app, -1, false);
				eventWaitHandle.Close();
			} else {
				int WM_IS02_SHOW_CONTROL_PANEL = RegisterWindowMessage("WM_IS02_SHOW_CONTROL_PANEL");
				SendMessage((IntPtr)HWND_BROADCAST, WM_IS02_SHOW_CONTROL_PANEL, 0, 0);//該為執行中的實體廣播訊息，進而顯示控制面板
				eventWaitHandle.Set();
				//重複執行只需要顯示控制面板，並不需要其他的操作因此直接結束
				Environment.Exit(0);
			}
		}

		/// <summary>
		/// Matches on a substring of the process name and returns the handle of the first match, or
		/// IntPtr.Zero if there is none.
		/// </summary>
		public static IntPtr GetProcessHandle(string name) {
			System.Diagnostics.Process[] AllProcess = System.Diagnostics.Process.GetProcesses();
			foreach (System.Diagnostics.Process p in AllProcess) {
				if (p.ProcessName.Contains(name))
					return p.Handle;
			}
			return IntPtr.Zero;
		}

		private delegate void activate();

		/// <summary>
		/// Runs on a thread-pool thread, so the window is activated through the application's
		/// Dispatcher on the UI thread.
		/// </summary>
		private static void waitOrTimerCallback(object state, bool timedOut) {
			Application application = (Application)state;
			application.Dispatcher.BeginInvoke(new activate(() => {
				Application.Current.MainWindow.Activate();
			}));
		}
	}
}
