/*
 * A thread-safe dictionary of cookies that adds, replaces or removes an entry on each Add and
 * reports every real change through a callback. CookieHandler supplies that callback and turns it
 * into its CookieStoreUpdated event.
 */
using com.sap.nw.nwbc.util.trace;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace com.sap.nw.nwbc.util.cookiestore
{
    /// <summary>
    /// The central cookie store, keyed by name, domain and path.
    /// </summary>
    public class CookieStore : ICookieStoreInternal
    {
        public enum AddResult
        {
            Added,
            Updated,
            Unchanged,
            Removed
        }

        #region private fields
        /// <summary>
        /// Guards _cookies only; logging and the callback run outside it, so a subscriber may call
        /// back into the store without deadlocking.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Keyed by "name;domain;path", with the domain in lower case.
        /// </summary>
        private readonly Dictionary<string, CookieData> _cookies = new Dictionary<string, CookieData>();
        private readonly Action<Uri, CookieData, AddResult> _onUpdated;
        #endregion private fields

        internal CookieStore(Action<Uri, CookieData, AddResult> onUpdated)
        {
            _onUpdated = onUpdated;
        }

        #region public methods
        /// <summary>
        /// True when both are equal or subDomain lies below domain; a leading '.' is ignored.
        /// </summary>
        public static bool IsEqualOrSubDomain(string domain, string subDomain)
        {
            // A null or empty argument never matches.
            if (!domain.IsSet() || !subDomain.IsSet())
            {
                return false;
            }
            domain = domain.TrimStart('.');
            subDomain = subDomain.TrimStart('.');
            // Domain "b.c" matches "b.c" and "a.b.c", but not "xb.c", because a '.' must come
            // before the domain; a domain of only dots gives false.
            return domain.Length > 0
                && (string.Equals(domain, subDomain, StringComparison.OrdinalIgnoreCase)
                    || subDomain.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds, replaces or (for an expired cookie) removes the entry. keepExisting leaves an
        /// existing entry untouched. Every change raises CookieHandler.CookieStoreUpdated.
        /// </summary>
        public AddResult Add(Uri uri, Cookie cookie, string source, bool keepExisting)
        {
            if (!cookie.Domain.IsSet())
            {
                // Fills in the caller's Cookie object itself, so the defaults of host and "/" are
                // visible to the caller afterwards.
                cookie.Domain = uri.Host;
            }
            if (!cookie.Path.IsSet())
            {
                cookie.Path = "/";
            }
            // The name and path stay case-sensitive, so "ID" and "id" are separate entries, while
            // "Host" and "host" as domains share one.
            string key = cookie.Name + ";" + cookie.Domain.ToLowerInvariant() + ";" + cookie.Path;
            var data = new CookieData { Uri = uri, Cookie = cookie };
            AddResult result;
            lock (_lock)
            {
                bool exists = _cookies.ContainsKey(key);
                if (cookie.Expired)
                {
                    // An expired cookie is never stored; it removes a matching entry or otherwise
                    // leaves the store Unchanged.
                    result = exists && _cookies.Remove(key) ? AddResult.Removed : AddResult.Unchanged;
                }
                else if (exists && keepExisting)
                {
                    result = AddResult.Unchanged;
                }
                else
                {
                    _cookies[key] = data;
                    // An existing entry is replaced wholesale by the new data, Uri included.
                    result = exists ? AddResult.Updated : AddResult.Added;
                }
            }
            Log.Verbose($"CookieStore.Add({uri}, {cookie.Name}, source={source}) => {result}");
            if (result != AddResult.Unchanged)
            {
                // Unchanged results raise nothing, so listeners see only real additions, updates
                // and removals.
                _onUpdated?.Invoke(uri, data, result);
            }
            return result;
        }

        public IEnumerable<CookieData> GetAllCookies()
        {
            lock (_lock)
            {
                // Returns a copy taken under the lock, so callers can enumerate it while other
                // threads keep adding.
                return _cookies.Values.ToList();
            }
        }
        #endregion public methods
    }
}
