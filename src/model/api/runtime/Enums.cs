/*
 * Enumerations for the browser API: font sizes ordered from smallest to largest, search features,
 * find match options and two encryption levels. All members take the default values counting up
 * from 0.
 */
namespace com.sap.nw.nwbc.model.api.runtime
{
    public enum FontSize
    {
        Smallest,
        Smaller,
        Medium,
        Larger,
        Largest
    }

    public enum SearchFeatures
    {
        Next,
        Previous,
        Restart,
        StartSearch,
        CaseSensitive,
        WholeWord
    }

    public enum MatchOptions
    {
        CaseSensitive,
        WholeWord
    }

    public enum SecurityEncryptionLevel
    {
        None,
        MediumHigh
    }
}
