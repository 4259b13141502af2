/*
 * Implements the CefSharp display callbacks by passing only title and favicon changes on to the
 * two public delegates. Every other callback does nothing or returns false, so CEF keeps its
 * default handling.
 */
using CefSharp;
using CefSharp.Structs;
using System;
using System.Collections.Generic;

namespace com.sap.nw.nwbc.browser.chromium.Handler
{
    public class DisplayHandler : IDisplayHandler
    {
        /// <summary>
        /// Both delegates are optional: they are called with null-conditional invokes, so if one is
        /// not assigned its notification is dropped.
        /// </summary>
        public Action<IWebBrowser, IList<string>> FaviconUrlChange;
        public Action<IWebBrowser, TitleChangedEventArgs> TitleChanged;

        public void OnAddressChanged(IWebBrowser browserControl, AddressChangedEventArgs addressChangedArgs)
        {
        }

        public bool OnAutoResize(IWebBrowser chromiumWebBrowser, IBrowser browser, Size newSize)
        {
            return false;
        }

        public void OnTitleChanged(IWebBrowser browserControl, TitleChangedEventArgs titleChangedArgs)
        {
            TitleChanged?.Invoke(browserControl, titleChangedArgs);
        }

        public void OnFaviconUrlChange(IWebBrowser browserControl, IBrowser browser, IList<string> urls)
        {
            // Only the control and the URL list are passed on; the IBrowser argument is not handed
            // to subscribers.
            FaviconUrlChange?.Invoke(browserControl, urls);
        }

        public void OnFullscreenModeChange(IWebBrowser browserControl, IBrowser browser, bool fullscreen)
        {
        }

        public bool OnTooltipChanged(IWebBrowser chromiumWebBrowser, ref string text)
        {
            return false;
        }

        public void OnStatusMessage(IWebBrowser browserControl, StatusMessageEventArgs statusMessageArgs)
        {
        }

        public bool OnConsoleMessage(IWebBrowser browserControl, ConsoleMessageEventArgs consoleMessageArgs)
        {
            return false;
        }
    }
}
