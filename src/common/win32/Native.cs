using System;
using System.Runtime.InteropServices;

namespace com.sap.nw.nwbc.util.win32
{
    public static class Native
    {
        public static class WM
        {
            public const uint NCLBUTTONDOWN = 0x00A1;
        }

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Signed low word, so a negative value stays negative.
        /// </summary>
        public static int Loword(int value) => (short)(value & 0xFFFF);

        /// <summary>
        /// Signed high word, so a negative wheel delta stays negative.
        /// </summary>
        public static int Hiword(int value) => (short)((value >> 16) & 0xFFFF);
    }
}
