/*
 * Read-only contracts for the data that SapBrowser's events carry; the classes in the events
 * namespace implement most of them. Several extend IWebResourceEventArgs (URL plus main-frame
 * flag) or ICancellableEventArgs (a settable Cancel). A handler answers the event's raiser through
 * the settable members: Cancel, AbortMessage, User and Password, and NewWebBrowserCtrl.
 * IRefreshEventArgs and IFileDownloadEventArgs declare no members at all.
 */
using System.Security;
using System.Windows;
using com.sap.nw.nwbc.browser;

namespace com.sap.nw.nwbc.model.api.runtime
{
    public interface IWebResourceEventArgs
    {
        string Url { get; }
        bool IsMainFrame { get; }
    }

    /// <summary>
    /// Adds no members to IWebResourceEventArgs; it gives the DomContentLoaded event an argument
    /// type of its own.
    /// </summary>
    public interface IDomContentLoadedEventArgs : IWebResourceEventArgs
    {
    }

    public interface ICancellableEventArgs
    {
        /// <summary>
        /// Settable by handlers; each implementing class here starts it at false.
        /// </summary>
        bool Cancel { get; set; }
    }

    public interface INavigationStartingEventArgs : ICancellableEventArgs
    {
        string AbortMessage { get; set; }
        /// <summary>
        /// The navigation's own data; a handler may change its Url.
        /// </summary>
        INavigateData NavigationData { get; }
        bool IsMainFrame { get; }
    }

    public interface INavigationFailedEventArgs : IWebResourceEventArgs
    {
        int ErrorCode { get; }
    }

    public interface INewWindowRequestedEventArgs : ICancellableEventArgs
    {
        string Url { get; }
        bool UserInitiated { get; }
        string Referrer { get; }
        bool IsDialog { get; }
        int Height { get; }
        int Width { get; }
        /// <summary>
        /// Typed as object, so whoever reads it must cast it to the control type it expects; it
        /// stays null unless a handler sets it.
        /// </summary>
        object NewWebBrowserCtrl { get; set; }
    }

    /// <summary>
    /// Has no members, so a UserRefresh handler learns only that the event happened.
    /// </summary>
    public interface IRefreshEventArgs
    {
    }

    public interface IBasicAuthenticationRequestedEventArgs : ICancellableEventArgs
    {
        string Url { get; }
        string Scheme { get; }
        string Host { get; }
        string Realm { get; }
        string User { get; set; }
        SecureString Password { get; set; }
    }

    public interface IResourceDownloadEventArgs : ICancellableEventArgs
    {
        string Url { get; }
        string MimeType { get; }
    }

    public interface ITabOutEventArgs
    {
        bool Forward { get; }
    }

    public interface ISearchMatchCountEventArgs
    {
        int MatchCount { get; }
    }

    public interface ISearchSelectionChangedEventArgs
    {
        int ActiveMatch { get; }
        Rect Selection { get; }
    }

    public interface IDownloadItemEventArgs
    {
        BrowserDownloadItem Item { get; }
    }

    /// <summary>
    /// Has no members, so FileDownload handlers get no details from the argument itself.
    /// </summary>
    public interface IFileDownloadEventArgs
    {
    }
}
