using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Bootstrapper
{
    /// <summary>
    /// Desktop Window Manager calls (dwmapi.dll) for the borderless info window.
    /// </summary>
    internal static class DwmApi
    {
        /// <summary>
        /// MARGINS: the widths of the frame extended into the client area.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Margins
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }

        private const int DWMWA_NCRENDERING_POLICY = 2;
        private const int DWMNCRP_ENABLED = 2;

        [DllImport("dwmapi.dll")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref Margins pMarInset);

        [DllImport("dwmapi.dll")]
        public static extern int DwmIsCompositionEnabled([MarshalAs(UnmanagedType.Bool)] out bool enabled);

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hWnd, int attribute, ref int value, int size);

        public static bool DwmIsCompositionEnabled()
        {
            bool enabled;
            DwmIsCompositionEnabled(out enabled);
            return enabled;
        }

        /// <summary>
        /// Lets the window manager draw a shadow around a borderless form; only with composition.
        /// The caller extends the frame into the client area with its own margins.
        /// </summary>
        public static void DropShadow(Form form)
        {
            if (DwmIsCompositionEnabled())
            {
                int policy = DWMNCRP_ENABLED;
                DwmSetWindowAttribute(form.Handle, DWMWA_NCRENDERING_POLICY, ref policy, sizeof(int));
            }
        }
    }
}
