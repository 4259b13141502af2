/*
 * Event data for a resource download: the URL and MIME type are fixed at construction, and
 * handlers may set Cancel, which starts false.
 */
using System;
using com.sap.nw.nwbc.model.api.runtime;

namespace com.sap.nw.nwbc.model.api.configuration.events
{
    public class ResourceDownloadEventArgs : EventArgs, IResourceDownloadEventArgs
    {
        public ResourceDownloadEventArgs(string url, string mimeType)
        {
            Url = url;
            MimeType = mimeType;
        }

        public string Url { get; }
        public string MimeType { get; }
        public bool Cancel { get; set; }
    }
}
