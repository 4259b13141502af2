using System;
using System.Windows.Forms;

namespace com.sap.nw.nwbc.util
{
    public static class ControlExtensions
    {
        private static readonly TimeSpan _timeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Runs the action on the control's thread and waits at most 5 seconds. False when the
        /// control is gone or the action did not finish in time.
        /// </summary>
        public static bool InvokeSafety(this Control control, Action action)
        {
            if (control == null || control.IsDisposed || !control.IsHandleCreated)
            {
                return false;
            }
            IAsyncResult result;
            try
            {
                result = control.BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // handle destroyed or control disposed in the meantime
                return false;
            }
            if (!result.AsyncWaitHandle.WaitOne(_timeout))
            {
                return false;
            }
            control.EndInvoke(result);
            return true;
        }
    }
}
