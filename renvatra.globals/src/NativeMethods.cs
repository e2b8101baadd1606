using System;
using System.Runtime.InteropServices;

namespace RENVATRA
{
    /// <summary>
    /// The Win32 calls and message numbers the library and the program make directly: the
    /// internet connection state and modem dialling (wininet), and the window calls a hooked
    /// common file dialog uses to add a control of its own. Window handles of controls the
    /// callers create are kept as int, as the callers hold them.
    /// </summary>
    public static class NativeMethods
    {
        public const int WM_DESTROY = 0x0002;
        public const int WM_SETFONT = 0x0030;
        public const int WM_GETFONT = 0x0031;
        public const int WM_NOTIFY = 0x004E;
        public const int WM_INITDIALOG = 0x0110;
        public const int BM_GETCHECK = 0x00F0;
        public const int BM_SETCHECK = 0x00F1;
        /// <summary>
        /// The id of the file-type combo box in the common file dialog.
        /// </summary>
        public const int cmb1 = 0x0470;

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetGetConnectedState(out InternetConnectionState flags, int reserved);

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetAutodial(int flags, IntPtr hwndParent);

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetAutodialHangup(int reserved);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);

        [DllImport("user32.dll")]
        public static extern int GetDlgItem(IntPtr hDlg, int id);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int CreateWindowEx(int exStyle, string className, string windowName, uint style,
            int x, int y, int width, int height, IntPtr hWndParent, int hMenu, int hInstance, int param);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool SetWindowText(int hWnd, string text);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(int hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool DestroyWindow(int hWnd);

        [DllImport("comdlg32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool GetOpenFileName([In, Out] ref RENVATRA.Dialogs.OPENFILENAME ofn);

        [DllImport("comdlg32.dll")]
        public static extern int CommDlgExtendedError();

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);
    }

    /// <summary>
    /// The window styles a created child control takes.
    /// </summary>
    public struct WindowStyles
    {
        public const uint WS_CHILD = 0x40000000;
        public const uint WS_VISIBLE = 0x10000000;
        public const uint WS_TABSTOP = 0x00010000;
    }
}
