using CefSharp;
using com.sap.nw.nwbc.httpruntime.windowexternal.chrome;

namespace NwbcCefWrapper.ObjectWrapper
{
    public static class JavascriptObjectRepositoryExtensions
    {
        /// <summary>
        /// The name under which the window.external script (Resources/WindowExternal.js) reaches the proxy.
        /// </summary>
        public const string ExternalProxyName = "chromeExternalProxy";

        public static void RegisterChromeExternalProxy(this IJavascriptObjectRepository repository, ExternalJsProxy proxy)
        {
            repository.Register(ExternalProxyName, proxy);
        }
    }
}
