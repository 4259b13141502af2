/*
 * Passes find-in-page results to FindResultFinished only for the final update of a search, giving
 * the match count, the active match ordinal and the selection rectangle, in that order.
 */
using CefSharp;
using CefSharp.Structs;
using System;

namespace com.sap.nw.nwbc.browser.chromium.Handler
{
    public class FindHandler : IFindHandler
    {
        public Action<IWebBrowser, int, int, Rect> FindResultFinished;

        public void OnFindResult(IWebBrowser chromiumWebBrowser, IBrowser browser, int identifier, int count, Rect selectionRect, int activeMatchOrdinal, bool finalUpdate)
        {
            // Intermediate updates are ignored, so subscribers get one call per completed search.
            if (finalUpdate)
            {
                FindResultFinished?.Invoke(chromiumWebBrowser, count, activeMatchOrdinal, selectionRect);
            }
        }
    }
}
