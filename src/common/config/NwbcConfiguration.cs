/*
 * A process-wide singleton that reads one appSettings entry per CfgEnums key and converts the text
 * to the type the caller asks for. Every call reads the configuration again, so there is no
 * caching here.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;

namespace com.sap.nw.nwbc.config
{
    /// <summary>
    /// Reads settings from the host's appSettings, keyed by the CfgEnums name.
    /// </summary>
    public class NwbcConfiguration
    {
        /// <summary>
        /// Created once when the type is first used; the private constructor prevents other
        /// instances.
        /// </summary>
        private static readonly NwbcConfiguration _instance = new NwbcConfiguration();

        public static NwbcConfiguration Instance => _instance;

        private NwbcConfiguration()
        {
        }

        /// <summary>
        /// Supports bool, string, string[] and StringDictionary; a missing key gives false, "",
        /// an empty array or an empty dictionary.
        /// </summary>
        public T GetChromiumSettingsValue<T>(CfgEnums key)
        {
            string value = ConfigurationManager.AppSettings[key.ToString()] ?? string.Empty;
            object result;
            if (typeof(T) == typeof(bool))
            {
                // A failed parse leaves flag false, so "yes", "1" or a missing key all read as
                // false; "True" and "true" both parse.
                bool.TryParse(value, out bool flag);
                result = flag;
            }
            else if (typeof(T) == typeof(string))
            {
                result = value;
            }
            else if (typeof(T) == typeof(string[]))
            {
                // Splits on both ';' and ',' and drops blanks, so "a; b,,c" gives ["a", "b", "c"].
                result = value.Split(';', ',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
            }
            else if (typeof(T) == typeof(StringDictionary))
            {
                var dictionary = new StringDictionary();
                foreach (string entry in value.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0))
                {
                    int index = entry.IndexOf('=');
                    string name = (index < 0 ? entry : entry.Substring(0, index)).Trim();
                    if (name.Length > 0)
                    {
                        // "x=1; y ; =z" gives x -> "1" and y -> "", and "=z" is dropped for its
                        // empty name; a repeated name keeps the last value, and StringDictionary
                        // stores keys in lower case.
                        dictionary[name] = index < 0 ? string.Empty : entry.Substring(index + 1).Trim();
                    }
                }
                result = dictionary;
            }
            else
            {
                // Any other type parameter fails at run time rather than returning a default.
                throw new NotSupportedException("Unsupported setting type " + typeof(T).Name);
            }
            return (T)result;
        }
    }
}
