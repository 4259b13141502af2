/*
 * Abstract base for a browser control. It stores six observable state properties itself and leaves
 * navigation, scripting, find and all events to derived classes. Each of those setters goes
 * through SetField, which stores the value and raises PropertyChanged only when it differs. The
 * constructor subscribes the abstract OnPropertyChanged to that event before any outside code can,
 * so the derived handler runs first for each change, and Dispose removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;

namespace com.sap.nw.nwbc.model.api.runtime
{
    /// <summary>
    /// Base of the browser controls. The plain properties raise PropertyChanged only on a change,
    /// and every change also reaches the abstract OnPropertyChanged.
    /// </summary>
    public abstract class SapBrowser : INotifyPropertyChanged, IDisposable
    {
        #region Members

        private string _documentTitle;
        private bool _busy;
        private WebBrowserReadyState _readyState;
        private SecurityEncryptionLevel _securityLevel;
        private string _locationUrl;
        /// <summary>
        /// Starts at 100, so OpticalZoom reads 100 before any set; the other fields start at their
        /// type defaults (null, false or the first enum member).
        /// </summary>
        private int _opticalZoom = 100;

        #endregion Members

        /// <summary>
        /// The self-subscription is made here because multicast handlers run in the order they were
        /// added, so the derived OnPropertyChanged sees each change before outside listeners. No
        /// property is set during construction, so nothing is raised yet.
        /// </summary>
        protected SapBrowser()
        {
            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Also fires for names that derived classes pass to RaisePropertyChanged, which skips the
        /// equality check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        /// <summary>
        /// Setting the same title twice raises one event: for strings, SetField's comparison is by
        /// value, so "a" then "a" stops at the early return, and null to null does too.
        /// </summary>
        public string DocumentTitle
        {
            get => _documentTitle;
            set => SetField(ref _documentTitle, value);
        }

        public bool Busy
        {
            get => _busy;
            set => SetField(ref _busy, value);
        }

        public WebBrowserReadyState ReadyState
        {
            get => _readyState;
            set => SetField(ref _readyState, value);
        }

        public SecurityEncryptionLevel SecurityLevel
        {
            get => _securityLevel;
            set => SetField(ref _securityLevel, value);
        }

        public string LocationUrl
        {
            get => _locationUrl;
            set => SetField(ref _locationUrl, value);
        }

        /// <summary>
        /// Virtual so a derived control can override it; an override that does not call the base
        /// setter neither stores the value nor raises PropertyChanged.
        /// </summary>
        public virtual int OpticalZoom
        {
            get => _opticalZoom;
            set => SetField(ref _opticalZoom, value);
        }

        public abstract double DpiScaleFactor { get; set; }
        public abstract object ActiveX { get; }
        public abstract string BrowserEngine { get; }
        public abstract string BrowserVersion { get; }
        public abstract bool CanGoBack { get; }
        public abstract object Control { get; }
        public abstract bool DisplayDeveloperTools { get; set; }
        public abstract object JavascriptObject { get; }
        /// <summary>
        /// Write-only: with no getter, the current font size cannot be read through this base.
        /// </summary>
        public abstract FontSize FontSize { set; }
        public abstract IWebDebugTools DebugTools { get; }
        public abstract bool DisplaySearchBar { get; }
        public abstract List<SearchFeatures> SearchFeatures { get; }

        #endregion Properties

        #region Methods

        public abstract void Navigate(string url);
        public abstract void Navigate(INavigateData navData);
        public abstract void Refresh(bool completely);
        public abstract void Back();
        public abstract void Stop();
        public abstract void TryLeavePage(Action<bool> completedCallback);
        public abstract void SetRegisteredShortCuts(List<KeyGesture> shortcutsGestures);
        public abstract void SetExternal(object windowExternal);
        public abstract void ExecuteScript(string script);
        public abstract IJavascriptResponse EvaluateScript(string name, object[] parameters);
        public abstract Task<IJavascriptResponse> EvaluateScriptAsync(string name, object[] parameters);
        public abstract IJavascriptResponse InvokeJsObjectMethod(object jsObject, string methodName, object[] methodParams);
        public abstract Task<string> GetDocumentTextAsync();
        public abstract void Find(string searchText, List<MatchOptions> matchOptions, bool forward);
        public abstract void StopFinding();

        /// <summary>
        /// Hook for derived controls; the base subscribes it to its own PropertyChanged.
        /// </summary>
        public abstract void OnPropertyChanged(object sender, PropertyChangedEventArgs args);

        /// <summary>
        /// Removes only the constructor's self-subscription; outside PropertyChanged subscribers
        /// stay attached. An override that skips base.Dispose leaves OnPropertyChanged subscribed.
        /// </summary>
        public virtual void Dispose()
        {
            PropertyChanged -= OnPropertyChanged;
        }

        /// <summary>
        /// Raises with no equality check, for derived classes announcing their own properties. When
        /// no name is passed, CallerMemberName supplies the calling member's name, so a call from a
        /// property setter passes that property's name. The null-conditional call makes it a no-op
        /// once no handler is attached.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called only from the property setters, so CallerMemberName gives the property's name.
        /// For example, setting Busy from false to true stores true and raises
        /// PropertyChanged("Busy"), while setting true again returns early.
        /// EqualityComparer&lt;T&gt;.Default handles null, so null to null raises nothing.
        /// </summary>
        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            RaisePropertyChanged(propertyName);
        }

        #endregion Methods

        #region Events

        /// <summary>
        /// Declared abstract, so each derived control supplies add and remove and decides when
        /// these fire; this base never raises them.
        /// </summary>
        public abstract event EventHandler<IWebResourceEventArgs> FaviconUrlChanged;
        public abstract event EventHandler<INavigationStartingEventArgs> NavigationStarting;
        public abstract event EventHandler<IWebResourceEventArgs> NavigationCompleted;
        public abstract event EventHandler<IDomContentLoadedEventArgs> DomContentLoaded;
        public abstract event EventHandler<ICancellableEventArgs> Closing;
        public abstract event EventHandler<EventArgs> InstanceCrashed;
        public abstract event EventHandler<INavigationFailedEventArgs> NavigationFailed;
        public abstract event EventHandler<INewWindowRequestedEventArgs> NewWindowRequested;
        public abstract event EventHandler<IRefreshEventArgs> UserRefresh;
        public abstract event EventHandler<EventArgs> UserNewWindow;
        public abstract event EventHandler<IWebResourceEventArgs> ScriptObjectAvailable;
        public abstract event EventHandler<IBasicAuthenticationRequestedEventArgs> BasicAuthenticationRequested;
        public abstract event EventHandler<IResourceDownloadEventArgs> ResourceDownloadStarting;
        public abstract event EventHandler<IResourceDownloadEventArgs> ResourceDownloaded;
        public abstract event EventHandler<ITabOutEventArgs> UserTabOut;
        public abstract event EventHandler<IFileDownloadEventArgs> FileDownload;
        public abstract event EventHandler<ISearchMatchCountEventArgs> MatchCountChanged;
        public abstract event EventHandler<ISearchSelectionChangedEventArgs> SelectionChanged;

        #endregion Events
    }
}
