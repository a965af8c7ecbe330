using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;


namespace Privivia.ObdeRex.Controls
{
    
    public static class WindowHelper
    {
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_DLGMODALFRAME = 0x0001;
        private const int WS_SYSMENU = 0x80000;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;// The frame changed: send WM_NCCALCSIZE

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter,
                 int x, int y, int width, int height, uint flags);


        /// <summary>
        /// The handle is zero until the window's source exists, so call this from
        /// OnSourceInitialized or later.
        /// </summary>
        public static void RemoveIcon(Window window)
        {
            // Get this window's handle
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // Change the extended window style to not show a window icon
            int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);

            // A dialog modal frame draws the window without a title bar icon.
            SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_DLGMODALFRAME);
            // Update the window's non-client area to reflect the changes
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOZORDER | SWP_NOSIZE | SWP_FRAMECHANGED);

        }

        public static void RemoveCloseButton(Window window)
        {
            // Get this window's handle
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // Change the window style to not show the close button
            int extendedStyle = GetWindowLong(hwnd, GWL_STYLE);
            // Clearing WS_SYSMENU removes the system menu and, with it, the caption close button.
            SetWindowLong(hwnd, GWL_STYLE, extendedStyle & (~WS_SYSMENU));
        }
    }
}
