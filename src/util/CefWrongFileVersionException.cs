using System;

namespace com.sap.nw.nwbc.browser.chromium.util
{
    /// <summary>
    /// libcef.dll is missing or has another product version than the CefSharp build expects.
    /// </summary>
    public class CefWrongFileVersionException : Exception
    {
        public CefWrongFileVersionException(string foundVersion, string expectedVersion)
            : base($"libcef.dll has the version '{foundVersion}', but version '{expectedVersion}' is required.")
        {
        }
    }
}
