using System;
using com.sap.nw.nwbc.model.api.runtime;

// An enclosing namespace of the control, so the name wins over System.ComponentModel's
// RefreshEventArgs, which the control also imports.
namespace com.sap.nw.nwbc.browser
{
    public class RefreshEventArgs : EventArgs, IRefreshEventArgs
    {
    }
}
