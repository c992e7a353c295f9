/*
 * Lets the current thread's dispatcher work through its queued items by running a nested message
 * loop until that loop exits again.
 */
using System;
using System.Windows.Threading;
using System.Security.Permissions;

namespace SollaDex.UI.LeftFrame.DataManagement.Process
{
    public class DispatcherHelper
    {
        /// <summary>
        /// 让UI线程处理完UI消息
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            // The exit callback is queued at Background priority, so PushFrame keeps processing
            // higher-priority queued items until ExitFrames clears Continue; an
            // InvalidOperationException from PushFrame is swallowed and DoEvents just returns.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
            try { Dispatcher.PushFrame(frame); }
            catch (InvalidOperationException) { }
        }

        private static object ExitFrames(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;

            return null;
        }
    }
}
