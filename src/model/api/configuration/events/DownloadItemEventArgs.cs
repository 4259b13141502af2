/*
 * Wraps one BrowserDownloadItem, set once by the constructor, as the read-only data of
 * IDownloadItemEventArgs.
 */
using System;
using com.sap.nw.nwbc.browser;
using com.sap.nw.nwbc.model.api.runtime;

namespace com.sap.nw.nwbc.model.api.configuration.events
{
    public class DownloadItemEventArgs : EventArgs, IDownloadItemEventArgs
    {
        public DownloadItemEventArgs(BrowserDownloadItem item)
        {
            Item = item;
        }

        public BrowserDownloadItem Item { get; }
    }
}
