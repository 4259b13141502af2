/*
 * A read-only view of the cookie store that exposes only a snapshot of all cookies; CookieStore
 * implements it.
 */
using System.Collections.Generic;

namespace com.sap.nw.nwbc.util.cookiestore
{
    public interface ICookieStoreInternal
    {
        IEnumerable<CookieData> GetAllCookies();
    }
}
