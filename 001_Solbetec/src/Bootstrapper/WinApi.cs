using System;
using System.Runtime.InteropServices;

namespace Bootstrapper
{
    /// <summary>
    /// user32.dll calls that let a borderless form be dragged.
    /// </summary>
    internal static class WinApi
    {
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HTCAPTION = 0x2;

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
    }
}
