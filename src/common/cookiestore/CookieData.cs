using System;
using System.Net;

namespace com.sap.nw.nwbc.util.cookiestore
{
    /// <summary>
    /// A stored cookie with the URI it was set for.
    /// </summary>
    public class CookieData
    {
        public Uri Uri { get; set; }

        public Cookie Cookie { get; set; }
    }
}
