/*
 * Base event data: a URL and whether it belongs to the main frame, both read-only;
 * DomContentLoaded and NavigationFailed args extend it.
 */
using System;
using com.sap.nw.nwbc.model.api.runtime;

namespace com.sap.nw.nwbc.model.api.configuration.events
{
    public class WebResourceEventArgs : EventArgs, IWebResourceEventArgs
    {
        public WebResourceEventArgs(string url, bool isMainFrame)
        {
            Url = url;
            IsMainFrame = isMainFrame;
        }

        public string Url { get; }
        public bool IsMainFrame { get; }
    }
}
