/*
 * Decides how popups and closes are handled. Mailto links go to the system, and other popups go
 * through the BeforePopup delegate, which may supply a control that hosts the new browser as a
 * child window. BeforePopupResult carries that decision back. Closing is decided by CanClose and
 * announced through BeforeClose.
 */
using CefSharp;
using CefSharp.WinForms;
using com.sap.nw.nwbc.browser.chromium.util;
using com.sap.nw.nwbc.util;
using System;

namespace com.sap.nw.nwbc.browser.chromium.Handler
{
    public class LifeSpanHandler : CefSharp.ILifeSpanHandler
    {
        public Func<string, string, IWindowInfo, bool, BeforePopupResult> BeforePopup;

        /// <summary>
        /// called if the browser is closed
        /// </summary>
        public Action<IBrowser> BeforeClose;
        public Func<IBrowser, bool> CanClose;

        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // The user-gesture flag is derived from the disposition alone: a new popup or new
            // window gives true, and any other disposition, such as a new tab, gives false.
            bool hasUserGesture = targetDisposition == WindowOpenDisposition.NewPopup || targetDisposition == WindowOpenDisposition.NewWindow;

            newBrowser = null;
            // A mailto link is started through the system, and returning true cancels the popup,
            // so no browser window is created for it.
            if (targetUrl != null && targetUrl.StartsWith(Uri.UriSchemeMailto + ":", StringComparison.OrdinalIgnoreCase))
            {
                SystemUtil.StartProcessWithoutExceptions(targetUrl);
                return true;
            }

            // If the popup's browser settings fail the security check for this URL, they are
            // adjusted before the popup is created.
            if ( !SecuritySettings.Instance.CheckCurrentBrowserSettingsIfOk(browserSettings, targetUrl) )
            {
                SecuritySettings.Instance.ChangeBrowserSettings(browserSettings, targetUrl);
            }

            if ( BeforePopup != null)
            {
                BeforePopupResult result = BeforePopup( targetUrl, targetFrameName, windowInfo, hasUserGesture);

                // The supplied control is used only when the result is not cancelled and is a
                // ChromiumBrowserCtrl wrapping a ChromiumWebBrowser. Otherwise newBrowser stays
                // null and CEF creates its own window.
                if (result.NewBrowser != null && result.Cancel == false)
                {
                    ChromiumWebBrowser parentBrowserCtrl = (ChromiumWebBrowser)browserControl;

                    ChromiumBrowserCtrl childBrowser = result.NewBrowser as ChromiumBrowserCtrl;
                    ChromiumWebBrowser newBrowserCtrl = childBrowser?.Control as ChromiumWebBrowser;

                    if (newBrowserCtrl != null)
                    {
                        // The handle and client rectangle of the WinForms control are read on the
                        // parent control's UI thread. Invoke is synchronous, so windowInfo is set
                        // before this method returns.
                        parentBrowserCtrl.Invoke(new Action(() =>
                        {
                            var rect = newBrowserCtrl.ClientRectangle;
                            windowInfo.SetAsChild(newBrowserCtrl.Handle, rect.Left, rect.Top, rect.Right, rect.Bottom); 
                        }));
                        
                        newBrowser = newBrowserCtrl;
                    }
                }

                // The delegate's Cancel flag is returned even when no hosting control could be
                // attached.
                return result.Cancel;
            }

            // If no BeforePopup delegate is assigned, the popup proceeds with CEF's default
            // handling.
            return false;
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
            
        }

        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            // A missing or disposed browser returns false without consulting CanClose.
            if (browser == null || browser.IsDisposed)
            {
                return false;
            }
            // CanClose is invoked without a null check, so it has to be assigned before any close
            // reaches this handler.
            return CanClose.Invoke(browser);
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {            
            // BeforeClose is likewise invoked without a null check.
            BeforeClose.Invoke(browser);
        }
    }

    /// <summary>
    /// Result of the BeforePopup delegate: NewBrowser is the object meant to host the popup, or
    /// null, and Cancel set to true suppresses the popup.
    /// </summary>
    public class BeforePopupResult
    {
        public object NewBrowser;
        public bool Cancel;

        public BeforePopupResult( object newBrowser, bool cancel)
        {
            NewBrowser = newBrowser;
            Cancel = cancel;
        }
    }
}
