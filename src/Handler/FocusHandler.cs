/*
 * Reports through TabOut when the browser gives focus away, with the direction flag CEF supplies;
 * OnSetFocus returns false so focus requests are not blocked.
 */
using CefSharp;
using System;

namespace com.sap.nw.nwbc.browser.chromium.Handler
{
    public class FocusHandler : IFocusHandler
    {
        public Action<bool> TabOut;

        public void OnGotFocus(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }

        public bool OnSetFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, CefFocusSource source)
        {
            return false;
        }

        public void OnTakeFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, bool next)
        {
            TabOut?.Invoke(next);
        }
    }
}
