/*
 * Event data holding only a Cancel flag that handlers may set; it starts false.
 */
using System;
using com.sap.nw.nwbc.model.api.runtime;

namespace com.sap.nw.nwbc.model.api.configuration.events
{
    public class CancellableEventArgs : EventArgs, ICancellableEventArgs
    {
        public bool Cancel { get; set; }
    }
}
