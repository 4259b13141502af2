/*
 * Keeps cookies consistent in both directions between the application's central cookie store and
 * Chromium's global cookie manager. One lazily created instance subscribes to store updates in its
 * constructor and pushes each added or changed cookie to Chromium. SyncAllCookiesFromCentralStore
 * pushes the whole store at once, and SyncCookiesToCentralStore reads Chromium's cookies for a URL
 * back into the store. Reading from Chromium goes through GetCookies, whose task is either
 * continued asynchronously or waited on briefly. The two converters drop cookies with an unset
 * name or the value "0", and cookies pushed to Chromium carry no expiry.
 */
using CefSharp;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.cookiestore;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util.trace.ambit;
using System;
using System.Collections.Generic;
namespace com.sap.nw.nwbc.browser.chromium.util
{
    using System.Threading.Tasks;
    using CefSharp.WinForms;
    public class CookieSynchronizer
    {
        /// <summary>
        /// Created on the first read of Instance, which also subscribes the store update handler,
        /// so syncing to Chromium starts with the first use.
        /// </summary>
        private static CookieSynchronizer _instance;
        public static CookieSynchronizer Instance
        {
            get { return _instance ?? (_instance = new CookieSynchronizer()); }
        }
        private CookieSynchronizer()
        {
            // From here on, every store update reaches Chromium until Dispose removes the handler.
            CookieHandler.Instance.CookieStoreUpdated += OnCookieStoreUpdated;
        }
        /// <summary>
        /// Only detaches the update handler; _instance is not cleared, so a later Instance call
        /// returns this same object without a subscription.
        /// </summary>
        public void Dispose()
        {
            CookieHandler.Instance.CookieStoreUpdated -= OnCookieStoreUpdated;
        }
        private void OnCookieStoreUpdated(object sender, CookieHandler.CookieUpdatedArgs args)
        {
            SyncCookiesForUrlFromCentralStore(args.Url, args.CookieData.Cookie, args.StoreResult);
        }
        private void SyncCookiesForUrlFromCentralStore(string url, System.Net.Cookie cookie, CookieStore.AddResult result)
        {
            ChromiumWebBrowser.Output($"SyncCookiesForUrlFromCentralStore => {result}");
            // check currently Cef lacks of a remove cookies method support, therefore we must not sync all known cookies in that case!
            if (result != CookieStore.AddResult.Removed)
            {
                ChromiumWebBrowser.Output($"SetCookie(url={url}, cookie={cookie.Name}");
                // Null when the cookie has no name, has the value "0" or is expired, and such
                // cookies are not pushed.
                var cefCookie = ConvertToCefCookie(cookie);
                if (cefCookie != null)
                {
                    // The returned task is not awaited, so the method returns before Chromium has
                    // stored the cookie.
                    Cef.GetGlobalCookieManager().SetCookieAsync(url, cefCookie);
                }
            }
        }
        public void SyncAllCookiesFromCentralStore()
        {
            ChromiumWebBrowser.Output("SyncAllCookiesFromCentralStore");
            // The cast exposes GetAllCookies, which yields every stored entry together with the
            // URI it was stored under.
            var cookieStore = (ICookieStoreInternal)CookieHandler.Instance.GetInternalCookieStore();
            var cookieData = cookieStore.GetAllCookies();
            foreach (var entry in cookieData)
            {
                var cefCookie = ConvertToCefCookie(entry.Cookie);
                if (cefCookie == null) continue;
                ChromiumWebBrowser.Output($"SetCookie(url={entry.Uri.OriginalString}, cookie={entry.Cookie.Name}");
                // Each cookie is set for its own stored URI rather than for one shared URL.
                Cef.GetGlobalCookieManager().SetCookieAsync(entry.Uri.OriginalString, cefCookie);
            }
        }
        /// <summary>
        /// Returns right after starting the cookie visit; the central store is filled later in the
        /// continuation, and a malformed URL does nothing.
        /// </summary>
        public void SyncCookiesToCentralStore(string url)
        {
            // check the integrity of the URL
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                return;
            }
            //Start the visitor
            var task = GetCookies(url);
            _ = task.ContinueWith(previous =>
            {
                if (previous.Status == TaskStatus.RanToCompletion)
                {
                    var currentCookies = previous.Result;
                    foreach (var cefCookie in currentCookies)
                    {
                        var netCookie = ConvertToNetCookie(cefCookie);
                        if (netCookie != null && Uri.IsWellFormedUriString(url, UriKind.Absolute))
                        {
                            // Every cookie is added under the requested URL, whatever domain
                            // Chromium reports for it.
                            CookieHandler.Instance.GetInternalCookieStore().Add(new Uri(url), netCookie, "", false);
                        }
                    }
                }
                else
                {
                    // The task is either still running (which should not happen) or got cancelled or an exception occurred.
                    // Trace the exception and ignore further handling
                    Log<Ambits.Chrome>.Error($"Unexpected failure of calling SyncCookiesToLocalStore: {previous.Exception}");
                }
            }, TaskContinuationOptions.HideScheduler);
        }
        /// <summary>
        /// Blocks the caller while waiting for Chromium. For cookies a=1 and b=2 the result is
        /// "a=1;b=2;". No cookies gives an empty string and a timeout gives null, so callers must
        /// tell the two apart.
        /// </summary>
        public string GetCookieRequestString(string url)
        {
            var task = GetCookies(url);
            // wait max 250 ms, otherwise return null
            if (!task.Wait(TimeSpan.FromMilliseconds(250)))
            {
                return null;
            }
            var currentCookies = task.Result;
            string cookieRequestString = "";
            foreach (var cookie in currentCookies)
            {
                cookieRequestString += cookie.Name + "=" + cookie.Value + ";";
            }
            return cookieRequestString;
        }
        /// <summary>
        /// Writes only cookie names with a masked value. Like SyncCookiesToCentralStore, it returns
        /// before the cookies are listed.
        /// </summary>
        public void TraceCookies(string url)
        {
            Log.Verbose($"TraceCookies for URL = {url}\n\r");
            // check the integrity of the URL
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                return;
            }
            var task = GetCookies(url);
            _ = task.ContinueWith(previous =>
            {
                if (previous.Status == TaskStatus.RanToCompletion)
                {
                    var currentCookies = previous.Result;
                    Log.Verbose($"TraceCookies - found {currentCookies.Count} Cookies");
                    foreach (var cookie in currentCookies)
                    {
                        ChromiumWebBrowser.Output($"{cookie.Name} = ***");
                        Log.Verbose($"TraceCookies: {cookie.Name} = ***\n");
                    }
                }
                else
                {
                    // The task is either still running (which should not happen) or got cancelled or an exception occurred.
                    // Trace the exception and ignore further handling
                    Log<Ambits.Chrome>.Error($"Unexpected failure of calling CatchCookies: {previous.Exception}");
                }
            }, TaskContinuationOptions.HideScheduler);
        }
        /// <summary>
        /// Passing true makes Chromium include HttpOnly cookies in the visit.
        /// </summary>
        private async Task<List<Cookie>> GetCookies(string url)
        {
            //Start the visitor
            return await Cef.GetGlobalCookieManager().VisitUrlCookiesAsync(url, true);
        }
        private System.Net.Cookie ConvertToNetCookie(Cookie cefCookie)
        {
            // Skips cookies whose name is not set or whose value is exactly "0". Callers treat
            // null as "skip this cookie".
            if (!cefCookie.Name.IsSet() || cefCookie.Value.Equals("0"))
            {
                return null;
            }
            var netCookie = new System.Net.Cookie
            {
                Name = cefCookie.Name,
                Value = cefCookie.Value,
                Domain = cefCookie.Domain,
                HttpOnly = cefCookie.HttpOnly,
                Path = cefCookie.Path,
                Secure = cefCookie.Secure
            };
            // Without an expiry, Expires keeps the default value of System.Net.Cookie, which marks
            // a session cookie.
            if (cefCookie.Expires.HasValue)
            {
                netCookie.Expires = cefCookie.Expires.Value;
            }
            return netCookie;
        }
        private Cookie ConvertToCefCookie(System.Net.Cookie netCookie)
        {
            // Expired cookies are dropped here as well, unlike in ConvertToNetCookie.
            if (!netCookie.Name.IsSet() || netCookie.Value.Equals("0") || netCookie.Expired)
            {
                return null;
            }
            var cefCookie = new Cookie()
            {
                Name = netCookie.Name,
                Value = netCookie.Value,
                Domain = netCookie.Domain,
                HttpOnly = netCookie.HttpOnly,
                Path = netCookie.Path,
                Secure = netCookie.Secure
            };
            // the expiration date is not set, so that all cookies will be a session cookie
            return cefCookie;
        }
    }
}
