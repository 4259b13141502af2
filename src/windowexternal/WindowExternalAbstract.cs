using com.sap.nw.nwbc.model.api.runtime;
using System;

namespace com.sap.nw.nwbc.httpruntime.windowexternal.chrome
{
    /// <summary>
    /// Base of the host's window.external object, handed in through SetExternal: pages call its
    /// public methods by name.
    /// </summary>
    public abstract class WindowExternalAbstract
    {
        /// <summary>
        /// Raised when a page has set up window.external for this object.
        /// </summary>
        public event EventHandler<IWebResourceEventArgs> ScriptObjectAvailable;

        protected internal virtual void OnScriptObjectAvailable(IWebResourceEventArgs args)
        {
            ScriptObjectAvailable?.Invoke(this, args);
        }
    }
}
