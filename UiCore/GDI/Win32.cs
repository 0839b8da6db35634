using System;
using System.Runtime.InteropServices;

namespace symenia.Mobile.EvviDor.UiCore.GDI
{
    /// <summary>
    /// Declarations of the native window functions the app calls (the cut/copy/paste support of
    /// its forms). On the device they live in the system libraries; elsewhere coredll.dll is a
    /// stand-in library beside the program.
    /// </summary>
    public static class Win32
    {
        #region Constants

        /// <summary>
        /// Window class whose child window makes the input panel follow the focused edit control
        /// and gives its edit controls the cut/copy/paste context menu.
        /// </summary>
        public const string WC_SIPPREF = "SIPPREF";

        /// <summary>
        /// Window styles.
        /// </summary>
        [Flags]
        public enum WS : uint
        {
            WS_CHILD = 0x40000000
        }

        #endregion

        #region Native functions

        /// <summary>
        /// Registers the shell's extra window classes (WC_SIPPREF among them).
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool SHInitExtraControls();

        [DllImport("coredll.dll", EntryPoint = "CreateWindowExW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, WS dwStyle,
            int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        #endregion
    }
}
