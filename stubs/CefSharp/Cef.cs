// Stand-in for CefSharp's process-wide entry points (Chromium cannot run on these machines):
// Cef.Initialize keeps the settings, and one cookie manager for the process hands on to
// System.Net.CookieContainer. Written from the callers here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CefSharp.WinForms;

namespace CefSharp
{
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Equals the product version of the stand-in libcef.dll (stubs/libcef).</summary>
        public static string CefVersion => "73.1.130";

        public static string ChromiumVersion => "73.0.3683.75";

        /// <summary>The settings Initialize was given: schemes, command-line switches and paths.</summary>
        public static CefSettings Settings { get; private set; }

        public static bool Initialize(CefSettings settings)
        {
            if (IsInitialized)
            {
                throw new InvalidOperationException("Cef can only be initialized once per process.");
            }
            Settings = settings;
            IsInitialized = true;
            return true;
        }

        public static void EnableHighDPISupport()
        {
            // DPI awareness is a setting of a Windows process; X11 under Mono has none to change.
        }

        public static ICookieManager GetGlobalCookieManager() => CookieManager.Global;
    }

    internal class CookieManager : ICookieManager
    {
        internal static readonly CookieManager Global = new CookieManager();

        private readonly object _lock = new object();
        // Every address that cookies were set or received for: CookieContainer lists cookies by address only.
        private readonly HashSet<Uri> _addresses = new HashSet<Uri>();
        private CookieContainer _container = new CookieContainer();

        internal CookieContainer Container(Uri address)
        {
            lock (_lock)
            {
                _addresses.Add(new Uri(address.GetLeftPart(UriPartial.Authority)));
                return _container;
            }
        }

        public Task<bool> SetCookieAsync(string url, Cookie cookie)
        {
            try
            {
                var uri = new Uri(url);
                // A cookie without domain or path takes the address's host and the root path. One set for
                // the address's own host is stored host-only, so it replaces the cookie the server set.
                var netCookie = new System.Net.Cookie(cookie.Name, cookie.Value) { Secure = cookie.Secure, HttpOnly = cookie.HttpOnly };
                if (!string.IsNullOrEmpty(cookie.Domain) && !string.Equals(cookie.Domain.TrimStart('.'), uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    netCookie.Domain = cookie.Domain;
                }
                if (!string.IsNullOrEmpty(cookie.Path))
                {
                    netCookie.Path = cookie.Path;
                }
                if (cookie.Expires.HasValue)
                {
                    netCookie.Expires = cookie.Expires.Value;
                }
                Container(uri).Add(uri, netCookie);
                return Task.FromResult(true);
            }
            catch (Exception e) when (e is CookieException || e is UriFormatException)
            {
                return Task.FromResult(false);
            }
        }

        public Task<List<Cookie>> VisitUrlCookiesAsync(string url, bool includeHttpOnly)
        {
            var address = new Uri(url);
            var cookies = Container(address).GetCookies(address).Cast<System.Net.Cookie>()
                .Where(c => includeHttpOnly || !c.HttpOnly)
                .Select(c => new Cookie
                {
                    Name = c.Name,
                    Value = c.Value,
                    Domain = c.Domain,
                    Path = c.Path,
                    Secure = c.Secure,
                    HttpOnly = c.HttpOnly,
                    Expires = c.Expires == DateTime.MinValue ? (DateTime?)null : c.Expires
                }).ToList();
            return Task.FromResult(cookies);
        }

        /// <summary>Empty url and name delete every cookie; a url limits it to its host, a name to that name.</summary>
        public Task<int> DeleteCookiesAsync(string url = null, string name = null)
        {
            lock (_lock)
            {
                var host = string.IsNullOrEmpty(url) ? null : new Uri(url).Host;
                var all = _addresses.SelectMany(a => _container.GetCookies(a).Cast<System.Net.Cookie>())
                    .GroupBy(c => c.Name + ";" + c.Domain + ";" + c.Path).Select(g => g.First()).ToList();
                var kept = new CookieContainer();
                int deleted = 0;
                foreach (var cookie in all)
                {
                    bool hostMatches = host == null || host.EndsWith(cookie.Domain.TrimStart('.'), StringComparison.OrdinalIgnoreCase);
                    if (hostMatches && (string.IsNullOrEmpty(name) || cookie.Name == name))
                    {
                        deleted++;
                    }
                    else
                    {
                        kept.Add(cookie);
                    }
                }
                _container = kept;
                return Task.FromResult(deleted);
            }
        }
    }
}

namespace CefSharp.WinForms
{
    public class CefSettings
    {
        private readonly List<CefCustomScheme> _schemes = new List<CefCustomScheme>();

        public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
        public IEnumerable<CefCustomScheme> CefCustomSchemes => _schemes;
        public string LogFile { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public string BrowserSubprocessPath { get; set; } = "CefSharp.BrowserSubprocess.exe";
        public int UncaughtExceptionStackSize { get; set; }
        public string CachePath { get; set; }

        public void RegisterScheme(CefCustomScheme scheme) => _schemes.Add(scheme);
    }
}
