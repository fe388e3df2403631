using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace com.dormetro.wpf_lib
{
    // Inherit from System.Windows.Windows for custom window
    public class CustomWindow : Window
    {
        #region "WINDOW CONSTANTS"

        // Define the window style to WS_EX_TOOLWINDOW
        [Flags]
        public enum ExtendedWindowStyles
        {
            WS_EX_TOOLWINDOW = 0x00000080, 
        }

        #endregion "WINDOW CONSTANTS"

        #region "WINDOW APIs"

        // Gets window attributes
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        // Sets window attributes
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        // Sets window attributes
        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern Int32 IntSetWindowLong(IntPtr hWnd, int nIndex, Int32 dwNewLong);

        // Helpe setting window attributes
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            // Reset so a leftover error code from an earlier call is not read after a success.
            int error = 0;
            IntPtr result = IntPtr.Zero;
            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            // A 4-byte pointer means a 32-bit process, where only the SetWindowLong export takes a
            // 32-bit value.
            if (IntPtr.Size == 4)
            {
                // use SetWindowLong
                Int32 tempResult = IntSetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                // use SetWindowLongPtr
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            // A zero result is only a failure when an error code was also set, since zero can be a
            // legitimate previous value.
            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }

            return result;
        }

        // Sets system error code
        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);

        #endregion "WINDOW APIs"

        #region "WINDOW CONSTANT ENUMS"

        // window long constants
        public enum GetWindowLongFields
        {
            GWL_EXSTYLE = -20,
        }

        #endregion "WINDOW CONSTANT ENUMS"

        #region "WINDOW API COMPATIBILITY"

        private static Int32 IntPtrToInt32(IntPtr intPtr)
        {
            // Truncates through Int64 without an overflow check, so the high 32 bits are dropped
            // instead of throwing.
            return unchecked((Int32)intPtr.ToInt64());
        }

        #endregion "WINDOW API COMPATIBILITY"

        public CustomWindow()
        {
            Loaded += CustomWindow_Loaded;
        }

        /// <summary>
        /// Needs a real window handle, which exists only after the window is loaded;
        /// WS_EX_TOOLWINDOW keeps the window out of the taskbar and Alt+Tab.
        /// </summary>
        public void CustomWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Hide customed window from taskbar
            ShowInTaskbar = false;

            // Gets customed window handle for setting extended attributes
            WindowInteropHelper myInteropHelper = new WindowInteropHelper(this);

            // Gets the window's current extended window styles
            var extendedStyleWindow = (int)GetWindowLong(myInteropHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);

            // Or the extended window's style with the the window style to WS_EX_TOOLWINDOW
            extendedStyleWindow |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW;

            // Sets the extended window style to window style to WS_EX_TOOLWINDOW
            SetWindowLong(myInteropHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)extendedStyleWindow);
        }
    }
}
