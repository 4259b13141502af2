using System;

namespace com.sap.nw.nwbc.util
{
    public static class URLTools
    {
        /// <summary>
        /// Appends "?key=value", or "&amp;key=value" when the url already has a query.
        /// </summary>
        public static void AppendToUrl(string key, string value, ref string url)
        {
            url += (url.Contains("?") ? "&" : "?") + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value);
        }
    }
}
