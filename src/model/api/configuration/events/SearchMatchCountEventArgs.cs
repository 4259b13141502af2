/*
 * Carries the number of search matches, fixed when the event data is created and read-only after.
 */
using System;
using com.sap.nw.nwbc.model.api.runtime;

namespace com.sap.nw.nwbc.model.api.configuration.events
{
    public class SearchMatchCountEventArgs : EventArgs, ISearchMatchCountEventArgs
    {
        public SearchMatchCountEventArgs(int matchCount)
        {
            MatchCount = matchCount;
        }

        public int MatchCount { get; }
    }
}
