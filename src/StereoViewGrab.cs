/*
 * Wraps two Win32 window calls: one reads a window's screen rectangle as a position plus a size,
 * and the other moves or resizes a window.
 */
using System;
using System.Runtime.InteropServices;

namespace stereoToolset
{
    public class StereoViewGrab
    {
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, int hWndArg, int Left, int Top, int Width, int Height, int hWndFlags);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        /// <summary>
        /// Turns the RECT edges into [left, top, width, height]. For example, edges 100, 50, 900,
        /// 650 give [100, 50, 800, 600]. Returns null when GetWindowRect fails.
        /// </summary>
        public int[] getWindowRect(IntPtr hWnd)
        {
            RECT r;
            if (GetWindowRect(hWnd, out r))
                return new int[] { r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top };
            else
                return null;
        }
    }
}
