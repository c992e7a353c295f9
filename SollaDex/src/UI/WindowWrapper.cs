/*
 * Wraps a raw window handle as a WinForms IWin32Window and returns it unchanged from Handle.
 */
using System;
using System.Windows.Forms;

namespace SollaDex.UI
{
    public class WindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;
        public WindowWrapper(IntPtr handle)
        {
            this._hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
