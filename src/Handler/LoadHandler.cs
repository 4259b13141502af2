/*
 * Each of the four ILoadHandler callbacks forwards its arguments unchanged to the matching public
 * delegate field, passing CEF's IWebBrowser as the sender. A field left null simply drops that
 * notification, so a subscriber must be assigned before loading starts for it to see the first
 * events.
 */
using CefSharp;
using System;

namespace com.sap.nw.nwbc.browser.chromium.Handler
{
    /// <summary>
    /// Re-raises CEF's loading state, frame load start, end and error, with the browser control as
    /// the sender.
    /// </summary>
    public class LoadHandler : ILoadHandler
    {
        /// <summary>
        /// These are plain delegate fields, not events: assigning with = replaces any earlier
        /// handler, so subscribers should combine with += to keep each other.
        /// </summary>
        public EventHandler<LoadingStateChangedEventArgs> OnFrameLoadingStateChangedCefSharp;
        public EventHandler<FrameLoadStartEventArgs> OnFrameLoadStartCefSharp;
        public EventHandler<FrameLoadEndEventArgs> OnFrameLoadEndCefSharp;
        public EventHandler<LoadErrorEventArgs> OnFrameLoadErrorCefSharp;

        public void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs)
        {
            OnFrameLoadingStateChangedCefSharp?.Invoke(chromiumWebBrowser, loadingStateChangedArgs);
        }

        public void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs)
        {
            OnFrameLoadStartCefSharp?.Invoke(chromiumWebBrowser, frameLoadStartArgs);
        }

        public void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs)
        {
            OnFrameLoadEndCefSharp?.Invoke(chromiumWebBrowser, frameLoadEndArgs);
        }

        public void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs)
        {
            OnFrameLoadErrorCefSharp?.Invoke(chromiumWebBrowser, loadErrorArgs);
        }
    }
}
