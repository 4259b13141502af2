using CefSharp;
using com.sap.nw.nwbc.util.cookiestore;
using System;
using System.Linq;

namespace com.sap.nw.nwbc.browser.chromium.util
{
    /// <summary>
    /// One security setting: the configured state and the hosts allowed even when it is off.
    /// </summary>
    public class SecuritySettingState
    {
        private readonly CefState _state;

        public SecuritySettingState(SecuritySettingType type, CefState state)
        {
            Type = type;
            _state = state;
        }

        public SecuritySettingType Type { get; }

        public string[] Whitelist { get; set; } = new string[0];

        public bool ConvertStateToBool => _state == CefState.True;

        public string ConvertWhitelistToString => string.Join(", ", Whitelist);

        /// <summary>
        /// Enabled when the setting allows it or the URL's host is, or lies below, an allow-list entry.
        /// </summary>
        public CefState GetStateForUrl(string url)
        {
            if (ConvertStateToBool
                || (Uri.TryCreate(url, UriKind.Absolute, out var uri) && Whitelist.Any(host => CookieStore.IsEqualOrSubDomain(host, uri.Host))))
            {
                return CefState.Enabled;
            }
            return CefState.Disabled;
        }
    }
}
