/*
 * Event data for a search selection: the active match number and its WPF Rect, both fixed at
 * construction and read-only.
 */
using System;
using System.Windows;
using com.sap.nw.nwbc.model.api.runtime;

namespace com.sap.nw.nwbc.model.api.configuration.events
{
    public class SearchSelectionChangedEventArgs : EventArgs, ISearchSelectionChangedEventArgs
    {
        public SearchSelectionChangedEventArgs(int activeMatch, Rect selection)
        {
            ActiveMatch = activeMatch;
            Selection = selection;
        }

        public int ActiveMatch { get; }
        public Rect Selection { get; }
    }
}
