/*
 * String and SecureString helpers; "set" means neither null nor empty, both for a string and for a
 * SecureString.
 */
using System.Net;
using System.Security;

namespace com.sap.nw.nwbc.util
{
    public static class StringExtensions
    {
        public static bool IsSet(this string value) => !string.IsNullOrEmpty(value);

        public static bool IsSet(this SecureString value) => value != null && value.Length > 0;

        /// <summary>
        /// True only if both strings are set and equal (ordinal).
        /// </summary>
        public static bool IsEqualOnlyIfSet(this string value, string other) =>
            value.IsSet() && other.IsSet() && string.Equals(value, other, System.StringComparison.Ordinal);

        /// <summary>
        /// Copies the secure content into an ordinary managed string through
        /// NetworkCredential.Password.
        /// </summary>
        public static string AsString(this SecureString value) => new NetworkCredential(string.Empty, value).Password;
    }
}
