/*
 * Colors a WPF window's title bar through the Desktop Window Manager by taking the window's native
 * handle, setting the caption color to the given value, then setting caption text to white.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace CybeDor
{
    public class WindowsHelper
    {
        private const int DWMWA_CAPTION_COLOR = 35;
        private const int DWMWA_TEXT_COLOR = 36;

        [DllImport("dwmapi.dll")]
        public static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        public void SetWinHeaderColor(Window window, int color)
        {
            IntPtr hWnd = new WindowInteropHelper(window).Handle;
            // The handle stays zero until the native window exists, so an earlier call changes
            // nothing; both returned status codes are ignored.
            if (hWnd != IntPtr.Zero)
            {
                int attrValue = color;
                DwmSetWindowAttribute(hWnd, DWMWA_CAPTION_COLOR, ref attrValue, Marshal.SizeOf(typeof(int)));

                // Text color reset to white
                int attrTextValue = 0xFFFFFF; // White
                DwmSetWindowAttribute(hWnd, DWMWA_TEXT_COLOR, ref attrTextValue, Marshal.SizeOf(typeof(int)));
            }
        }
    }
}
