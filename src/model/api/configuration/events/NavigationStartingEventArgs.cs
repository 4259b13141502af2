/*
 * Event data raised before a navigation. The INavigateData and main-frame flag are fixed, while
 * handlers may set Cancel and an AbortMessage; both start unset.
 */
using System;
using com.sap.nw.nwbc.model.api.runtime;

namespace com.sap.nw.nwbc.model.api.configuration.events
{
    public class NavigationStartingEventArgs : EventArgs, INavigationStartingEventArgs
    {
        public NavigationStartingEventArgs(INavigateData navData, bool isMainFrame)
        {
            NavigationData = navData;
            IsMainFrame = isMainFrame;
        }

        public bool Cancel { get; set; }
        public string AbortMessage { get; set; }
        public INavigateData NavigationData { get; }
        public bool IsMainFrame { get; }
    }
}
