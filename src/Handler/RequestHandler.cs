using CefSharp;
using com.sap.nw.nwbc.browser.chromium.Filters;
using com.sap.nw.nwbc.browser.chromium.util;
using com.sap.nw.nwbc.config;
using com.sap.nw.nwbc.httpruntime.windowexternal.chrome;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util.trace.ambit;
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace com.sap.nw.nwbc.browser.chromium.Handler
{
    public class RequestHandler : IRequestHandler
    {
        /// <summary>
        /// Query parameter of the GET that precedes a control's first POST navigation.
        /// </summary>
        public const string InterceptionPostParamKey = "cefInterceptedPost";

        /// <summary>
        /// The window.external script, served by SchemeHandlerFactory from the embedded resources.
        /// </summary>
        public const string WindowExternalScriptUrl = "res://chrome/WindowExternal.js";

        public Func<IWebBrowser, IBrowser, IFrame, IRequest, bool, BeforeBrowseResult> BeforeBrowse;
        public Action<IFrame, bool, string, int, string, string, IAuthCallback> AuthCredentialNeeded;
        public Func<WindowExternalAbstract> BeforeInjectExternal;
        /// <summary>
        /// Returns true to cancel the resource load.
        /// </summary>
        public Func<string, bool> BeforeResourceLoaded;

        public bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            var result = BeforeBrowse?.Invoke(chromiumWebBrowser, browser, frame, request, isRedirect);
            if (result == null)
            {
                return false;
            }
            // A cancel with a message shows the message in the frame instead of the page.
            if (result.Cancel && result.AbortMessage.IsSet())
            {
                frame.LoadStringForUrl("<html><body>" + WebUtility.HtmlEncode(result.AbortMessage) + "</body></html>", request.Url);
            }
            return result.Cancel;
        }

        public bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            // Without a subscriber the request is not handled, so CEF cancels it.
            if (AuthCredentialNeeded == null)
            {
                return false;
            }
            AuthCredentialNeeded(frame, isProxy, host, port, realm, scheme, callback);
            return true;
        }

        public CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            return BeforeResourceLoaded?.Invoke(request.Url) == true ? CefReturnValue.Cancel : CefReturnValue.Continue;
        }

        /// <summary>
        /// HTML documents of the main frame, and of same-origin sub frames when configured, get the
        /// window.external script while an external is set; the nonce is the one of the response's
        /// Content-Security-Policy, if any.
        /// </summary>
        public IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            if (!string.Equals(response.MimeType, "text/html", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            bool inject = frame.IsMain
                || (NwbcConfiguration.Instance.GetChromiumSettingsValue<bool>(CfgEnums.ChromiumPropertyExposeWindowExternalInSameOriginSubFrames)
                    && SecuritySettings.IsSameOrigin(browser.MainFrame.Url, request.Url));
            if (!inject || BeforeInjectExternal?.Invoke() == null)
            {
                return null;
            }
            var policy = response.ResponseHeaders["Content-Security-Policy"] ?? "";
            var nonce = Regex.Match(policy, "'nonce-([^']+)'").Groups[1].Value;
            Log<Ambits.Chrome>.Verbose("Inject window.external script into " + request.Url);
            return new InjectInlineScriptResponseFilter(WindowExternalScriptUrl, nonce);
        }
    }

    public class BeforeBrowseResult
    {
        public bool Cancel;
        public string AbortMessage;

        public BeforeBrowseResult(bool cancel, string abortMessage)
        {
            Cancel = cancel;
            AbortMessage = abortMessage;
        }
    }
}
