/*
 * A singleton that owns the one central CookieStore and turns that store's change callback into
 * the public CookieStoreUpdated event. EndBrowserSession only raises BrowserSessionEnded; it does
 * not clear the store.
 */
using System;

namespace com.sap.nw.nwbc.util.cookiestore
{
    /// <summary>
    /// Owns the central cookie store and announces its changes and the end of the browser session.
    /// </summary>
    public class CookieHandler
    {
        public class CookieUpdatedArgs : EventArgs
        {
            public string Url { get; set; }

            public CookieData CookieData { get; set; }

            public CookieStore.AddResult StoreResult { get; set; }
        }

        private static readonly CookieHandler _instance = new CookieHandler();
        private readonly CookieStore _cookieStore;

        public static CookieHandler Instance => _instance;

        public event EventHandler<CookieUpdatedArgs> CookieStoreUpdated;

        public event EventHandler BrowserSessionEnded;

        private CookieHandler()
        {
            // Handing OnStoreUpdated to the store is what links every store change to
            // CookieStoreUpdated.
            _cookieStore = new CookieStore(OnStoreUpdated);
        }

        public CookieStore GetInternalCookieStore() => _cookieStore;

        public void EndBrowserSession() => BrowserSessionEnded?.Invoke(this, EventArgs.Empty);

        private void OnStoreUpdated(Uri uri, CookieData data, CookieStore.AddResult result)
        {
            // Runs on the thread that called CookieStore.Add, after the store's lock has been
            // released; Url is the absolute form of the URI the cookie was added for.
            CookieStoreUpdated?.Invoke(this, new CookieUpdatedArgs { Url = uri.AbsoluteUri, CookieData = data, StoreResult = result });
        }
    }
}
