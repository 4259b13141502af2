/*
 * Event data for an authentication request. The URL, scheme, host and realm are fixed at
 * construction, and a handler answers through the settable User, Password and Cancel.
 */
using System;
using System.Security;
using com.sap.nw.nwbc.model.api.runtime;

namespace com.sap.nw.nwbc.model.api.configuration.events
{
    public class BasicAuthenticationRequestedEventArgs : EventArgs, IBasicAuthenticationRequestedEventArgs
    {
        public BasicAuthenticationRequestedEventArgs(string url, string scheme, string host, string realm)
        {
            Url = url;
            Scheme = scheme;
            Host = host;
            Realm = realm;
        }

        public string Url { get; }
        public string Scheme { get; }
        public string Host { get; }
        public string Realm { get; }
        public bool Cancel { get; set; }
        public string User { get; set; }
        /// <summary>
        /// Starts null, as User does, until a handler sets it; as a SecureString, the password is
        /// not held as an ordinary string.
        /// </summary>
        public SecureString Password { get; set; }
    }
}
