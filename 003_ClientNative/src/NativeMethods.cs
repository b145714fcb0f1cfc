using System;
using System.Runtime.InteropServices;

namespace Caltavio.VidSeg.Client
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Posting to HWND_BROADCAST reaches every top-level window; only a window that handles
        /// WM_SHOWME reacts.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;

        /// <summary>
        /// Asks the running instance to show itself (WM_APP + 1): a constant, so reading it calls nothing in user32.
        /// </summary>
        public const int WM_SHOWME = 0x8000 + 1;

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
    }
}
