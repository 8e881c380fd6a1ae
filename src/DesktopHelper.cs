/*
 * Wraps two user32 calls that put a window at the bottom of the Z-order without activating it, so
 * the widget stays beneath ordinary windows. MainForm calls AttachWindowToDesktop once when it is
 * shown. It calls SendToDesktopBottom after each move, resize, reload, link click or dialog that
 * might have raised the window.
 */
using System.Runtime.InteropServices;

namespace SpotlightDesktopWidget
{
    internal static class DesktopHelper
    {
        private static readonly IntPtr HWND_BOTTOM = new(1);

        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_SHOWWINDOW = 0x0040;

        private const int SW_SHOWNOACTIVATE = 4;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(
            IntPtr hWnd,
            IntPtr hWndInsertAfter,
            int X,
            int Y,
            int cx,
            int cy,
            uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Shows the window without activating it, then pushes it below all other windows. The zero
        /// position and size arguments are ignored because SWP_NOMOVE and SWP_NOSIZE are set. Only
        /// SetWindowPos's result is returned; ShowWindow's result is discarded.
        /// </summary>
        public static bool AttachWindowToDesktop(IntPtr hWnd)
        {
            ShowWindow(hWnd, SW_SHOWNOACTIVATE);
            return SetWindowPos(
                hWnd,
                HWND_BOTTOM,
                0,
                0,
                0,
                0,
                SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE | SWP_SHOWWINDOW);
        }

        /// <summary>
        /// Makes the same Z-order call as AttachWindowToDesktop, without ShowWindow. The result is
        /// discarded, so a failure is silent.
        /// </summary>
        public static void SendToDesktopBottom(IntPtr hWnd)
        {
            SetWindowPos(
                hWnd,
                HWND_BOTTOM,
                0,
                0,
                0,
                0,
                SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE | SWP_SHOWWINDOW);
        }
    }
}
