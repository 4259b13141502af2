/*
 * Adds a frame id and a navigation id, both fixed at construction, to the URL and main-frame flag
 * of WebResourceEventArgs, as the data for IDomContentLoadedEventArgs.
 */
using com.sap.nw.nwbc.model.api.runtime;

namespace com.sap.nw.nwbc.model.api.configuration.events
{
    public class DomContentLoadedEventArgs : WebResourceEventArgs, IDomContentLoadedEventArgs
    {
        public DomContentLoadedEventArgs(string url, bool isMainFrame, int frameId, int navigationId)
            : base(url, isMainFrame)
        {
            FrameId = frameId;
            NavigationId = navigationId;
        }

        public int FrameId { get; }
        public int NavigationId { get; }
    }
}
