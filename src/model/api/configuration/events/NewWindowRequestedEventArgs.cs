/*
 * Event data for a new-window request: the URL, referrer, user-initiated and dialog flags and the
 * size are fixed at construction. Handlers may set Cancel, which starts false, and hand back a
 * control in NewWebBrowserCtrl.
 */
using System;
using com.sap.nw.nwbc.model.api.runtime;

namespace com.sap.nw.nwbc.model.api.configuration.events
{
    public class NewWindowRequestedEventArgs : EventArgs, INewWindowRequestedEventArgs
    {
        public NewWindowRequestedEventArgs(string url, bool userInitiated, string referrer, bool isDialog, int height, int width)
        {
            Url = url;
            UserInitiated = userInitiated;
            Referrer = referrer;
            IsDialog = isDialog;
            Height = height;
            Width = width;
        }

        public string Url { get; }
        public bool UserInitiated { get; }
        public string Referrer { get; }
        public bool IsDialog { get; }
        /// <summary>
        /// Height and Width are stored as given; nothing here checks them for zero or negative
        /// values.
        /// </summary>
        public int Height { get; }
        public int Width { get; }
        public bool Cancel { get; set; }
        /// <summary>
        /// The control the host supplies for the new window; null if none.
        /// </summary>
        public object NewWebBrowserCtrl { get; set; }
    }
}
