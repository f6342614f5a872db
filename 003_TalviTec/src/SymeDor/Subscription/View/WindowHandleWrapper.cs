/*
 * Wraps a raw window handle as IWin32Window, so a host window known only by its IntPtr can own
 * Windows Forms dialogs.
 */
using System;
using System.Windows.Forms;

namespace TalviTec.SymeDor.Subscription.View
{
    /// <summary>
    /// ホストのウィンドウハンドルを IWin32Window として渡す
    /// </summary>
    internal class WindowHandleWrapper : IWin32Window
    {
        public WindowHandleWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
