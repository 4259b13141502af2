/*
 * Event data holding one read-only flag, Forward, set by the constructor.
 */
using System;
using com.sap.nw.nwbc.model.api.runtime;

namespace com.sap.nw.nwbc.model.api.configuration.events
{
    public class TabOutEventArgs : EventArgs, ITabOutEventArgs
    {
        public TabOutEventArgs(bool forward)
        {
            Forward = forward;
        }

        public bool Forward { get; }
    }
}
