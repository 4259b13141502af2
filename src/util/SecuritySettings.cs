/*
 * Holds the image and JavaScript permissions for Chromium browsers in one shared dictionary keyed
 * by setting type, which Init fills from configuration. Callers use it to compare or apply those
 * permissions on CefSharp browser settings for a given URL. CheckCurrentBrowserSettingsIfOk and
 * ChangeBrowserSettings index both entries directly, so Init must run first, or the dictionary
 * lookup throws KeyNotFoundException. Separate helpers compare two URLs by authority, or by their
 * trailing host labels, to decide whether a navigation leaves the site or a sub frame shares the
 * main frame's domain.
 */
using CefSharp;
using com.sap.nw.nwbc.config;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.cookiestore;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util.trace.ambit;
using System;
using System.Collections.Generic;

namespace com.sap.nw.nwbc.browser.chromium.util
{
    public class SecuritySettings
    {
        #region private fields

        /// <summary>
        /// Set on the first read of Instance; the constructor is private, so that getter is the
        /// only way to obtain an instance.
        /// </summary>
        private static SecuritySettings _instance;

        private readonly Dictionary<SecuritySettingType, SecuritySettingState> _listOfSettings =
            new Dictionary<SecuritySettingType, SecuritySettingState>();
        #endregion private fields

        #region fields
        public static SecuritySettings Instance
        {
            get
            {
                return _instance ?? (_instance = new SecuritySettings());
            }
        }
        #endregion fields

        #region private ctor
        private SecuritySettings()
        {
        }
        #endregion private ctor

        #region public methods
        public void Init()
        {
            // Clearing first lets Init run again and rebuild both entries, since Dictionary.Add
            // throws on a duplicate key.
            _listOfSettings.Clear();
            // The default comes from the general ALLOW_IMAGES flag, while the whitelist comes from
            // the Chromium-specific configuration.
            SecuritySettingState imageState = 
                new SecuritySettingState(SecuritySettingType.Images, Settings.GetConfigValue<bool>(CfgEnums.ALLOW_IMAGES));
            imageState.Whitelist = NwbcConfiguration.Instance.GetChromiumSettingsValue<string[]>(CfgEnums.CHROMIUM_IMAGES_WHITE_LIST);
            _listOfSettings.Add(SecuritySettingType.Images, imageState);

            SecuritySettingState jsState =
                 new SecuritySettingState(SecuritySettingType.Javascript, Settings.GetConfigValue<bool>(CfgEnums.ALLOW_JAVASCRIPT));
            jsState.Whitelist = NwbcConfiguration.Instance.GetChromiumSettingsValue<string[]>(CfgEnums.CHROMIUM_JAVASCRIPT_WHITE_LIST);
            _listOfSettings.Add(SecuritySettingType.Javascript, jsState);
        }
        public void InitBrowserSettings(IBrowserSettings browserSettings)
        {
            // Configuration is not consulted here; both features start enabled, and
            // ChangeBrowserSettings is what applies the per-URL states.
            browserSettings.ImageLoading = CefState.Enabled;
            browserSettings.Javascript = CefState.Enabled;
        }

        public Dictionary<SecuritySettingType, SecuritySettingState> ListOfSettings
        {
            get
            {
                return _listOfSettings;
            }
        }

        /// <summary>
        /// Returns false on the first mismatch, checking images before JavaScript; true only when
        /// both current values equal the states computed for the URL.
        /// </summary>
        public bool CheckCurrentBrowserSettingsIfOk(IBrowserSettings browserSettings, string url)
        {
            SecuritySettingState imageState = _listOfSettings[SecuritySettingType.Images];
            if (browserSettings.ImageLoading != imageState.GetStateForUrl(url))
            {
                return false;
            }

            SecuritySettingState jsState = _listOfSettings[SecuritySettingType.Javascript];
            if (browserSettings.Javascript != jsState.GetStateForUrl(url))
            {
                return false;
            }
            return true;
        }

        public void ChangeBrowserSettings(IBrowserSettings browserSettings, string url)
        {
            // Overwrites both values with the states computed for this URL; the lookups require
            // Init to have run.
            browserSettings.ImageLoading = _listOfSettings[SecuritySettingType.Images].GetStateForUrl(url);
            browserSettings.Javascript = _listOfSettings[SecuritySettingType.Javascript].GetStateForUrl(url);
        }

        /// <summary>
        /// Unparseable or relative URLs, and any exception, fall through to false, so such
        /// navigations are reported as not cross-site.
        /// </summary>
        public bool IsCrossSiteNavigation(string oldUrl, string newUrl)
        {
            try
            {
                Uri oldUri;
                if (Uri.TryCreate(oldUrl, UriKind.Absolute, out oldUri))
                {
                    Uri newUri;
                    if (Uri.TryCreate(newUrl, UriKind.Absolute, out newUri))
                    {
                        // Authority includes a non-default port, unlike Host, so the same host on
                        // a different port yields a different string for the comparison.
                        string oldDomain = oldUri.Authority;
                        string newDomain = newUri.Authority;
                        bool isCrossSiteNavigation = !CookieStore.IsEqualOrSubDomain(oldDomain, newDomain);
                        if (isCrossSiteNavigation)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log<Ambits.Chrome>.LogException(ex, "Chromium Cross-Site Navigation Check fails");
            }
            return false;
        }

        #endregion public methods

        #region public static

        /// <summary>
        /// An exact case-insensitive host match wins first; otherwise both hosts must be DNS names
        /// whose last level labels agree. For example, with main portal.corp.example.com, sub
        /// app.example.com and level 2, both reduce to example.com and the result is true.
        /// </summary>
        public static bool IsSameOrigin(string mainUrl, string subframeUrl, int level = 2)
        {
            try
            {
                Uri mainFrameUri;
                if (Uri.TryCreate(mainUrl, UriKind.Absolute, out mainFrameUri))
                {
                    Uri subFrameUri;
                    if (Uri.TryCreate(subframeUrl, UriKind.Absolute, out subFrameUri))
                    {
                        string mainFrameDomain = mainFrameUri.Host.ToLowerInvariant();
                        string subFrameDomain = subFrameUri.Host.ToLowerInvariant();
                        if (mainFrameDomain.Equals(subFrameDomain))
                        {
                            return true;
                        }

                        // IP address hosts skip the label comparison, so they only match when they
                        // are identical.
                        if (mainFrameUri.HostNameType == UriHostNameType.Dns
                            && subFrameUri.HostNameType == UriHostNameType.Dns)
                        {
                            string mainFrameDomainlv2 = GetDomainLevel(mainFrameDomain, level);
                            string subFrameDomainlv2 = GetDomainLevel(subFrameDomain, level);
                            // A host with fewer labels than level yields null from GetDomainLevel
                            // and cannot match here.
                            if ((mainFrameDomainlv2.IsSet() && subFrameDomainlv2.IsSet())
                                && mainFrameDomainlv2.Equals(subFrameDomainlv2))
                            {
                                return true;
                            }
                            Log.Verbose(string.Format("Same origin check failed. Main Frame [{0}] and sub frame [{1}] are not identical",
                                mainFrameDomainlv2, subFrameDomainlv2));
                        }
                        else
                        {
                            Log.Verbose(string.Format("Same origin check failed because one of the domains is of type IP address. "+
                                "Main Frame [{0}] and sub frame [{1}] are not identical",
                                mainFrameDomain, subFrameDomain));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log<Ambits.Chrome>.LogException(ex, "Chromium sub frame domain Check fails");
            }
            return false;
        }

        /// <summary>
        /// Strips leading labels until level labels remain. For a.b.example.com at level 2, the
        /// split has 4 parts and the loop runs twice, removing a. then b., leaving example.com. A
        /// host with exactly level labels is returned unchanged.
        /// </summary>
        internal static string GetDomainLevel(string domain, int level)
        {
            string domainSecondLevel = domain;
            string[] split = domain.Split('.');
            if (split.Length >= level)
            {
                for (int i = 0; i < split.Length - level; i++)
                {
                    // Labels are removed in order, so each check tests the label now at the front
                    // before cutting it and its dot.
                    if (domainSecondLevel.StartsWith(split[i] + ".", StringComparison.Ordinal))
                    {
                        domainSecondLevel = domainSecondLevel.Substring(split[i].Length + 1);
                    }
                }
                return domainSecondLevel;
            }
            // Returned when the host has fewer labels than requested.
            return null;
        }
        #endregion public static
    }
}
