/*
 * Declares the user32.dll calls and message numbers used to find a top-level window, walk its
 * child windows through a callback, test each one by class, existence and visibility, and read or
 * write a control's text or send it keys with SendMessage.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PaddyDotNet.WindowManagement
{
    /// <summary>
    /// The user32.dll functions and messages that WindowManager uses to read and write Lightroom's
    /// windows.
    /// </summary>
    static class Win32Api
    {
        public const int WM_SETTEXT = 0x000C;
        public const int WM_GETTEXT = 0x000D;
        public const int WM_GETTEXTLENGTH = 0x000E;
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;

        /// <summary>
        /// Called once per child window by EnumChildWindows with the lParam given to that call.
        /// Returning false stops the walk early.
        /// </summary>
        public delegate bool EnumWindowsProcPtr(IntPtr hWnd, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProcPtr lpEnumFunc, int lParam);

        /// <summary>
        /// Fills lpClassName with at most nMaxCount characters, terminator included, and answers
        /// the length copied, or 0 on failure; nMaxCount must not exceed the builder's capacity.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// One overload per lParam shape: an int for WM_GETTEXTLENGTH and the key messages, a
        /// string for WM_SETTEXT, and a StringBuilder buffer for WM_GETTEXT, where wParam caps the
        /// characters copied, terminator included.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, string lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, StringBuilder lParam);
    }
}
