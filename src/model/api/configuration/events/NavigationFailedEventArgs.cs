/*
 * Event data for a failed navigation: a URL and main-frame flag plus the error as an int.
 */
using System;
using com.sap.nw.nwbc.model.api.runtime;

namespace com.sap.nw.nwbc.model.api.configuration.events
{
    public class NavigationFailedEventArgs : WebResourceEventArgs, INavigationFailedEventArgs
    {
        public NavigationFailedEventArgs(string url, bool isMainFrame, Enum errorCode)
            : base(url, isMainFrame)
        {
            // Convert.ToInt32 takes the enum's numeric value, so any enum type is accepted; a
            // value outside the int range throws OverflowException.
            ErrorCode = Convert.ToInt32(errorCode);
        }

        public int ErrorCode { get; }
    }
}
