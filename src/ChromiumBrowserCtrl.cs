using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using CefSharp;
using CefSharp.WinForms;
using CefSharp.WinForms.Internals;
using com.sap.nw.nwbc.browser.chromium.Handler;
using com.sap.nw.nwbc.browser.chromium.util;
using com.sap.nw.nwbc.httpruntime.windowexternal.chrome;
using com.sap.nw.nwbc.model.api.configuration.events;
using com.sap.nw.nwbc.model.api.runtime;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util.trace.ambit;
using com.sap.nw.nwbc.util.win32;
using NwbcCefWrapper.ObjectWrapper;

namespace com.sap.nw.nwbc.browser.chromium
{
    public class ChromiumBrowserCtrl : SapBrowser, IRemoteInputGestureTransmitter, IDownloadItemHandler
    {
        #region Members

        private const string Devtools = "chrome-devtools:";
        private ChromiumWebBrowser _browserCef;
        private readonly Stack<ExecutionItem> _navigationStack;

        // external object
        private static ExternalJsProxy _external;
        private WindowExternalAbstract _windowExternal;

        // handler
        private MenuHandler _menuHandler;
        private LifeSpanHandler _lifeSpanHandler;
        private DisplayHandler _displayHandler;
        private RequestHandler _requestHandler;
        private KeyboardHandler _keyboardHandler;
        private DownloadHandler _downloadHandler;
        private LoadHandler _loadHandler;
        private FindHandler _findHandler;
        private FocusHandler _focusHandler;


        private static int _instanceCounter;
        protected readonly int InstanceNumber;
        private ZoomHandler _zoomHandler;
        private IntPtr _browserHandle;
        private ChromeWidgetMessageInterceptor _messageHook;
        // flag for handle popups
        private static bool _setAsPopup;

        private string _currentMainFrameLocation;

        // booleans
        private bool _disposed;
        private bool _disposing;
        private Action<bool> _finallyClosedCallback;
        private bool _isInitialLoad = true;
        private bool _leaving;
        private List<KeyGesture> _registeredShortCuts;
        private bool _showDevTools;

        #endregion Members

        #region Constructors

        public ChromiumBrowserCtrl()
        {
            ChromiumWebBrowser.ActivateConsole = false;
            // Interlocked gives each instance a distinct number even under concurrent
            // construction. PopupHandler uses this number as the key.
            InstanceNumber = Interlocked.Increment(ref _instanceCounter);
            // Settings and the cookie import run only while CEF is not yet initialized, so only
            // the first control in a process does them.
            if (!Cef.IsInitialized)
            {
                // set culled application data structure
                Settings.Init();
                CookieSynchronizer.Instance.SyncAllCookiesFromCentralStore();
            }
            _navigationStack = new Stack<ExecutionItem>();
            InitControls();
            _currentMainFrameLocation = "";
            RegisterExternalJsObject();
            RegisterEventHandler();
        }

        #endregion Constructors

        #region Init Web Control

        private void InitControls()
        {
            InitBrowserControl();
            _zoomHandler = new ZoomHandler();
        }

        private void InitBrowserControl()
        {
            // The empty initial address is what lets Navigate recognise the first load.
            _browserCef = new ChromiumWebBrowser("")
            {
                Dock = DockStyle.Fill,
                Location = new Point(0, 0),
                Margin = new Padding(0),
                Size = new Size(1, 1),
                TabIndex = 0,
#pragma warning disable SCS0019
                Name = "ChromeBrowserControl"
#pragma warning restore SCS0019
            };
            // If this instance is a popup, indicate this by calling SetAsPopup()
            if (_setAsPopup)
            {
                // This must be set before the underlying browser is created.
                _browserCef.SetAsPopup();
                // The flag is consumed here so that later, unrelated instances are not created as
                // popups.
                _setAsPopup = false;
            }
            // set security settings immediately for the first creation of the renderer process
            SecuritySettings.Instance.InitBrowserSettings(_browserCef.BrowserSettings);
        }

        #endregion Init Web Control

        #region Properties

        public override double DpiScaleFactor { get; set; }

        public override object ActiveX => null;

        public override string BrowserEngine => "Chromium";

        public override string BrowserVersion => "CEF: " + Cef.CefVersion + "; Chromium: " + Cef.ChromiumVersion;

        public override bool CanGoBack => _browserCef.CanGoBack;

        public override object Control => _browserCef;

        public override bool DisplayDeveloperTools
        {
            get => _showDevTools;
            set
            {
                // Devtools are shown or closed only on an actual change, so repeated sets do
                // nothing.
                if (value && !_showDevTools)
                {
                    Log<Ambits.Chrome>.Verbose("Show developer tools via shortcut command");
                    _browserCef.ShowDevTools();
                    _showDevTools = true;
                }
                if (!value && _showDevTools)
                {
                    Log<Ambits.Chrome>.Verbose("Close developer tools via shortcut command");
                    _browserCef.CloseDevTools();
                    _showDevTools = false;
                }
            }
        }

        /// <summary>
        /// Each read returns a new proxy object.
        /// </summary>
        public override object JavascriptObject => new ScriptProxyObject();

        public override FontSize FontSize  // Not supported in Chromium!
        {
            set { }
        }


        public override int OpticalZoom
        {
            get
            {
                var t = _browserCef.GetZoomLevelAsync();
                // This blocks the caller for up to 250 ms. On timeout the value last stored in the
                // base class is returned instead of the live Chromium level.
                if (!t.Wait(TimeSpan.FromMilliseconds(250)))
                {
                    // timed out ...
                    return base.OpticalZoom;
                }

                var level = t.Result; // we got our result
                // Chromium zoom levels are exponential with base 1.2. Level 0 gives 100, level 1
                // gives 120, level 2 gives 144 and level -1 gives about 83, rounded to the nearest
                // integer.
                var zoom = Math.Pow(1.2, level) * 100;
                return Convert.ToInt32(zoom);
            }

            // The setter only stores the value. Chromium's zoom changes when OnPropertyChanged
            // sees "OpticalZoom".
            set
            {
                // store in base
                base.OpticalZoom = value; 
            }
        }

        public override IWebDebugTools DebugTools => null;
        #endregion Properties

        #region Event Handler

        private void RegisterEventHandler()
        {
            // Must set this through MenuHandler?.StartContextMenuHandling(false) from UrlLoadingService before passing url to prevent context menu from showing up
            _menuHandler = new MenuHandler();
            _browserCef.MenuHandler = _menuHandler;

            _lifeSpanHandler = new LifeSpanHandler();
            _lifeSpanHandler.BeforePopup += BeforePopup;
            _lifeSpanHandler.BeforeClose += BeforeClose;
            _lifeSpanHandler.CanClose += CanClose;
            _browserCef.LifeSpanHandler = _lifeSpanHandler;

            _displayHandler = new DisplayHandler();

            _displayHandler.FaviconUrlChange += FaviconUrlChange;
            _displayHandler.TitleChanged += TitleChanged;

            _browserCef.DisplayHandler = _displayHandler;

            _requestHandler = new RequestHandler();
            _requestHandler.BeforeBrowse += BeforeBrowse;
            _requestHandler.AuthCredentialNeeded += AuthCredentialNeeded;
            _requestHandler.BeforeInjectExternal += BeforeInjectExternal;
            _requestHandler.BeforeResourceLoaded += BeforeResourceLoaded;

            _browserCef.RequestHandler = _requestHandler;

            _keyboardHandler = new KeyboardHandler();
            _keyboardHandler.InternalShowDevTools += InternalShowDevTools;
            _keyboardHandler.UserZoomLevelChange += OnUserZoomLevelChange;
            _keyboardHandler.UserRefresh += OnUserRefresh;
            _keyboardHandler.UserNewWindow += OnUserNewWindow;
            _keyboardHandler.OnKeyGesture += OnKeyGesture;
            _keyboardHandler.UserSysKeyUp += OnUserSysKeyUp;
            _browserCef.KeyboardHandler = _keyboardHandler;

            _downloadHandler = new DownloadHandler();
            _downloadHandler.BeforeDownload += BeforeDownload;
            _downloadHandler.DownloadUpdated += DownloadUpdated;

            _browserCef.DownloadHandler = _downloadHandler;

            _loadHandler = new LoadHandler();
            _loadHandler.OnFrameLoadingStateChangedCefSharp += OnLoadingStateChanged;
            _loadHandler.OnFrameLoadStartCefSharp += OnFrameLoadStart;
            _loadHandler.OnFrameLoadEndCefSharp += OnFrameLoadEnd;
            _loadHandler.OnFrameLoadErrorCefSharp += OnLoadError;

            _browserCef.LoadHandler = _loadHandler;

            _findHandler = new FindHandler();
            _findHandler.FindResultFinished += OnFindResultFinished;

            _browserCef.FindHandler = _findHandler;

            _focusHandler = new FocusHandler();
            _focusHandler.TabOut += OnTabOut;
            _browserCef.FocusHandler = _focusHandler;

            // Register event handler
            _browserCef.IsBrowserInitializedChanged += BrowserCefOnIsBrowserInitializedChanged;
            _browserCef.AddressChanged += OnAddressChanged;

            _browserCef.HandleCreated += OnBrowserHandleCreated;
        }

        private void UnregisterEventHandler()
        {
            _browserCef.MenuHandler = null;

            _lifeSpanHandler.BeforePopup -= BeforePopup;
            _lifeSpanHandler.BeforeClose -= BeforeClose;
            _lifeSpanHandler.CanClose -= CanClose;
            _browserCef.LifeSpanHandler = null;

            _displayHandler.FaviconUrlChange -= FaviconUrlChange;
            _displayHandler.TitleChanged -= TitleChanged;

            _browserCef.DisplayHandler = null;

            _requestHandler.BeforeBrowse -= BeforeBrowse;
            _requestHandler.AuthCredentialNeeded -= AuthCredentialNeeded;
            _requestHandler.BeforeInjectExternal -= BeforeInjectExternal;
            _requestHandler.BeforeResourceLoaded -= BeforeResourceLoaded;
            _browserCef.RequestHandler = null;

            _keyboardHandler.InternalShowDevTools -= InternalShowDevTools;
            _keyboardHandler.UserZoomLevelChange -= OnUserZoomLevelChange;
            _keyboardHandler.UserRefresh -= OnUserRefresh;
            _keyboardHandler.UserNewWindow -= OnUserNewWindow;
            _keyboardHandler.OnKeyGesture -= OnKeyGesture;
            _keyboardHandler.UserSysKeyUp -= OnUserSysKeyUp;
            _browserCef.KeyboardHandler = null;

            _downloadHandler.BeforeDownload -= BeforeDownload;
            _downloadHandler.DownloadUpdated -= DownloadUpdated;

            _browserCef.DownloadHandler = null;

            _loadHandler.OnFrameLoadingStateChangedCefSharp -= OnLoadingStateChanged;
            _loadHandler.OnFrameLoadStartCefSharp -= OnFrameLoadStart;
            _loadHandler.OnFrameLoadEndCefSharp -= OnFrameLoadEnd;
            _loadHandler.OnFrameLoadErrorCefSharp -= OnLoadError;

            _browserCef.LoadHandler = null;
            _findHandler.FindResultFinished -= OnFindResultFinished;

            _browserCef.FindHandler = null;
            _focusHandler.TabOut -= OnTabOut;
            _browserCef.FocusHandler = null;

            // Unregister event handler
            _browserCef.IsBrowserInitializedChanged -= BrowserCefOnIsBrowserInitializedChanged;
            _browserCef.AddressChanged -= OnAddressChanged;

            _browserCef.HandleCreated -= OnBrowserHandleCreated;
        }

        #endregion Event Handler

        #region Navigation

        private void OnFrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
            // We get this event from CefSharp before the url request was actually
            // processed in the before browse method. So the only reasonable way
            // to determine navigation start is performed by looking for "about:blank"!
            UpdateBusyAndReadystate(e.Browser.IsLoading);
            // CefSharp raises this before BeforeBrowse has seen the request. Only about:blank
            // loads are reported as navigation starts here.
            if (e.Url == "about:blank")
            {
                var navData = new NavigateData {Url = e.Url};
                var args = new NavigationStartingEventArgs(navData, e.Frame.IsMain);
                _browserCef.InvokeOnUiThreadIfRequired(() => NavigationStarting?.Invoke(this, args));
            }
        }

        private void OnFrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            UpdateBusyAndReadystate(e.Browser.IsLoading);
            // NavigationCompleted and DomContentLoaded receive the same args object, with both
            // numeric values 0.
            var args = new DomContentLoadedEventArgs(e.Url, e.Frame.IsMain, 0, 0);
            _browserCef.InvokeOnUiThreadIfRequired(() => NavigationCompleted?.Invoke(this, args));
            _browserCef.InvokeOnUiThreadIfRequired(() => DomContentLoaded?.Invoke(this, args));

            // Required for wait dialog - signals that the next browsable resource has been completely loaded
            SecurityLevel = GetSecurityLevel(e.Url);
            CookieSynchronizer.Instance.SyncCookiesToCentralStore(e.Url);
        }

        private void OnLoadError(object sender, LoadErrorEventArgs loadErrorEventArgs)
        {
            var args = new NavigationFailedEventArgs(loadErrorEventArgs.FailedUrl, loadErrorEventArgs.Frame.IsMain, loadErrorEventArgs.ErrorCode);
            _browserCef.InvokeOnUiThreadIfRequired(() => NavigationFailed?.Invoke(this, args));
        }

        #endregion

        #region Event Handler Methods

        private BeforeBrowseResult BeforeBrowse(IWebBrowser webBrowser, IBrowser browser, IFrame frame, IRequest request, bool isRedirect)
        {
            Log.Verbose($"BeforeBrowse: request.Method = {request.Method}; request.Url = {request.Url}");

            if (frame.IsMain)
            {
                // Only main-frame requests update the tracked location. OnAddressChanged
                // overwrites it later as well.
                _currentMainFrameLocation = request.Url;
            }

            var navData = new NavigateData { Url = request.Url };
            foreach (string key in request.Headers.Keys)
            {
                navData.Headers.Add(key, request.Headers[key]);
            }

            if (request.Method.ToLowerInvariant() == "post")
            {
                // A POST always gets a non-null body, even an empty one. Navigate treats non-null
                // PostData as a POST, so null would turn it into a GET.
                navData.PostData = new byte[0];
                if (request.PostData != null)
                {
                    if (request.PostData.Elements.Count == 1)
                    {
                        navData.PostData = request.PostData.Elements[0].Bytes;
                    }
                    else if (request.PostData.Elements.Count > 1)
                    {
                        // With several elements, only byte elements are concatenated, in order.
                        // Other element types add nothing to the body.
                        navData.PostData = new byte[0];
                        foreach (var element in request.PostData.Elements)
                        {
                            if (element.Type == PostDataElementType.Bytes)
                            {
                                navData.PostData = navData.PostData.Concat(element.Bytes).ToArray();
                            }
                        }
                    }
                }
            }
            // BeforeBrowse event can arise with e.Url = null when subframe causes browse - to be ignored here!
            // Chromium does not support security settings using http/https, so jump out of this check when we dispose a dev tools window
            if (frame.IsMain && !navData.Url.Contains(Devtools))
            {
                // Check the navigation url against the current browser settings object
                bool matches = SecuritySettings.Instance.CheckCurrentBrowserSettingsIfOk(_browserCef.BrowserSettings, navData.Url);
                // Only main-frame navigations that are not developer-tools URLs are checked
                // against the security settings.
                if (!matches)
                {
                    // Need to create a new renderer process with default browser settings honoring the security settings
                    Log<Ambits.Chrome>.Verbose("Chrome.BeforeBrowse: One of the maintained security settings does not fit to the current browser instance => Need to create a new renderer process with the correct settings");
                    // Workaround to get rid of a deadlock while recreating the browser!
                    _browserCef.InvokeOnUiThreadIfRequired(() => CreateNewBrowserControl(navData));
                    // Cancels the current navigation. The replacement control will load the same
                    // navigation data once it is ready.
                    return new BeforeBrowseResult(true, "");
                }
            }
            var args = new NavigationStartingEventArgs(navData, frame.IsMain);
            // This runs synchronously so the handlers can set Cancel, AbortMessage or a new URL
            // before the result below is built.
            InvokeSynchronousOnUiThreadIfRequired(() => NavigationStarting?.Invoke(this, args));

            // If navigation was cancelled and url was changed then navigate manually
            if (args.Cancel && args.NavigationData.Url != request.Url)
            {
                // Use asynchronous invoke because 
                // CEFSharp does not work in case we are inside an active 'BeforeBrowse' method frame
                // - nav data could be empty otherwise
                _browserCef.BeginInvoke(new Action(() => Navigate(navData)));
            }

            return new BeforeBrowseResult(args.Cancel, args.AbortMessage);
        }

        private void AuthCredentialNeeded(IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            Log<Ambits.Chrome>.Verbose($"Authentication Credentials needed\nURL = {frame.Url}\nisProxy = {isProxy}\nhost = {host}\nport = {port}\nrealm = {realm}\nscheme = {scheme}");
            var args = new BasicAuthenticationRequestedEventArgs(frame.Url, scheme, host, realm);
            InvokeSynchronousOnUiThreadIfRequired(() => BasicAuthenticationRequested?.Invoke(this, args));

            // Credentials are passed on only if the host did not cancel and both user and password
            // are set. Anything else cancels the prompt.
            if (!args.Cancel && args.User.IsSet() && args.Password.IsSet())
            {
                callback.Continue(args.User, args.Password.AsString());
            }
            else
            {
                callback.Cancel();
                callback.Dispose();
            }
        }

        private WindowExternalAbstract BeforeInjectExternal()
        {
            return _windowExternal;
        }

        private bool BeforeResourceLoaded(string url)
        {
            var args = new ResourceDownloadEventArgs(url, "");
            ResourceDownloadStarting?.Invoke(this, args);
            return args.Cancel;
        }

        private BeforePopupResult BeforePopup(string targetUrl, string targetFrameName, IWindowInfo windowInfo, bool enforceWindow)
        {
            // This static flag makes the next ChromiumBrowserCtrl constructed while
            // NewWindowRequested runs mark itself as a popup in InitBrowserControl. Any instance
            // created in that window takes the flag, whichever thread creates it.
            _setAsPopup = true;
            if (!targetUrl.IsSet())
            {
                // An empty target becomes about:blank, which OnFrameLoadStart also reports as a
                // navigation start.
                targetUrl = "about:blank";
            }
            var args = new NewWindowRequestedEventArgs(targetUrl, enforceWindow, null, false, windowInfo.Height, windowInfo.Width);

            InvokeSynchronousOnUiThreadIfRequired(() => NewWindowRequested?.Invoke(this, args));
            if (!args.Cancel)
            {
                // Test if requested popup window is of type ChromiumBrowserCtrl
                if (args.NewWebBrowserCtrl is ChromiumBrowserCtrl chromeBrowserCtrl)
                {
                    // Records this control as the popup's opener. Dispose uses this to delay the
                    // opener's disposal while its popups are alive.
                    PopupHandler.Instance.AddPopup(InstanceNumber, this, chromeBrowserCtrl.InstanceNumber);
                }
            }
            // We deliberately use a flag to mark the next call from CefSharp as forced popup or not.
            // We expected that CefSharp is calling the popup function directly within the request handled by window.open so asynchronous operations
            // will alter the state of the set flag - we do not aware of ongoing processes with another instances - so this fight will be lost in the end..
            // Reset the flag to initial state! In case GUI code did not call this control constructor.
            _setAsPopup = false;

            // NewWebBrowserCtrl may be null when the host supplies no control.
            return new BeforePopupResult(args.NewWebBrowserCtrl, args.Cancel);
        }

        private void BeforeClose(IBrowser browser)
        {
            // Developer-tools windows close through this handler too. They only reset the flag and
            // never dispose this control.
            if (!browser.IsDisposed && browser.MainFrame.Url.Contains(Devtools))
            {
                Log<Ambits.Chrome>.Verbose("Developer tools were closed by the user");
                _showDevTools = false;
            }
            else
            {
                // Browser is being referenced for the last time,
                // 1) GUI code did not called Dispose
                // ..then do disposal on its own, 
                // 2) So we are able to destroy the renderer process
                if (!_disposed)
                {
                    Dispose();
                }
            }
        }

        private bool CanClose(IBrowser browser)
        {
            // Return false means that GUI code not specified to handle close event -> so dispose method is invoked automatically to bring up renderer process down ...

            // Already being in disposing state so browser should be closed
            if (_disposing || _disposed)
            {
                return true;
            }

            // Special handling for callback on try leave
            if (_leaving && !_disposed)
            {
                _leaving = false; // Just reset leaving state!
                _disposing = true;
                InvokeCloseCallback(true);
                // Allow browser to close
                return true;
            }

            // For the initially created browser which is changed to another remote instance after several redirects because of Chromico plugin:
            // We want to prevent dev tools windows to call the gui code control dispose method as this can lead to trouble!
            if (browser.MainFrame.Url.Contains(Devtools))
            {
                return false;
            }

            if (Closing != null)
            {
                var args = new CancellableEventArgs();
                InvokeSynchronousOnUiThreadIfRequired(() => Closing(this, args));
                // The host's Cancel value is returned as the result of the close request.
                return args.Cancel;
            }

            return false;
        }

        private void InvokeCloseCallback(bool completed)
        {
            _browserCef.InvokeOnUiThreadIfRequired(() => _finallyClosedCallback?.Invoke(completed));
        }

        private void BrowserCefOnIsBrowserInitializedChanged(object sender, IsBrowserInitializedChangedEventArgs isBrowserInitializedChangedEventArgs)
        {
            if (isBrowserInitializedChangedEventArgs.IsBrowserInitialized)
            {
                // Process later stack
                ProcessNavigationStack();
                CreateMessageHook();
            }
        }

        private void TitleChanged(IWebBrowser webBrowser, TitleChangedEventArgs titleChangedEventArgs)
        {
            _browserCef.InvokeOnUiThreadIfRequired(() => base.DocumentTitle = titleChangedEventArgs.Title);
        }

        private void FaviconUrlChange(IWebBrowser webBrowser, IList<string> list)
        {
            // Only the first favicon URL is forwarded. An empty list raises nothing.
            if (FaviconUrlChanged != null && list.Count > 0)
            {
                _browserCef.InvokeOnUiThreadIfRequired(() => FaviconUrlChanged?.Invoke(this, new WebResourceEventArgs(list[0], true)));
            }
        }

        // This event handler is shared for both browser control and item handling
        private void DownloadUpdated(IBrowser browser, DownloadItem downloadItem)
        {
            var item = DownloadManager.ConvertFromCefItem(downloadItem);

            // Updates are shown only for file types the admin settings do not allow to execute.
            // Data is copied back to CEF in every case.
            if (!DownloadManager.IsExecutionEnabled(item))
            {
                DownloadItemUpdated?.Invoke(this, new DownloadItemEventArgs(item));
            }
            // Transfer dynamic data which could have been altered on 'BeforeDownload'
            DownloadManager.CopyToCefItem(item, downloadItem);

            // Download finished: Close popus, that are empty and pure initiated by a download, otherwise the Chrome delievers 
            // a second empty window which is useless
            // Memo: This behavior applies for PDFs, but not for other doc types, like txt
            if (!browser.MainFrame.Url.IsSet() && downloadItem.IsComplete && browser.IsPopup)
            {
                // Close popup which initiated PDF download
                browser.CloseBrowser(true);
            }
        }

        private void BeforeDownload(DownloadItem downloadItem)
        {
            var item = DownloadManager.ConvertFromCefItem(downloadItem);

            // Some files (determined by extension) should never appear in  the download bar because corresponding systems
            // state, that those files are normally not delivered to the client and openend internally -> This done by PDFInplaceSupport so we open pdf files as well
            if (!DownloadManager.IsExecutionEnabled(item))
            {
                // The event is raised only when the download bar is shown. Execution-enabled file
                // types skip it.
                BeforeDownloadStarted?.Invoke(this, new DownloadItemEventArgs(item));
            }
            else
            {
                Log<Ambits.Chrome>.Verbose("Download bar is not shown, because admin allows to execute files with this extension");
            }
            // Transfer dynamic data which could have been altered on 'BeforeDownload'
            DownloadManager.CopyToCefItem(item, downloadItem);
        }

        private void InternalShowDevTools()
        {
            DisplayDeveloperTools = true;
        }

        private void OnUserZoomLevelChange(ZoomDirection direction)
        {
            if (_zoomHandler.GetZoomLevel(direction, out int zoomLevel))
            {
                OpticalZoom = zoomLevel;
            }
        }

        private void OnUserRefresh()
        {
            _browserCef.InvokeOnUiThreadIfRequired(() => UserRefresh?.Invoke(this, new RefreshEventArgs()));
        }

        private void OnUserNewWindow()
        {
            _browserCef.InvokeOnUiThreadIfRequired(() => UserNewWindow?.Invoke(this, new EventArgs()));
        }

        private bool OnKeyGesture(KeyGesture keyGesture)
        {
            // Only the first registered gesture with the same key and modifiers is dispatched. A
            // gesture that matches nothing returns false and is left to the browser.
            foreach (var itemGesture in _registeredShortCuts)
            {
                if (itemGesture.Modifiers == keyGesture.Modifiers && keyGesture.Key == itemGesture.Key)
                {
                    var inputGestureEventArgs = new InputGestureEventArgs
                    {
                        InputGesture = keyGesture
                    };
                    InvokeSynchronousOnUiThreadIfRequired(() => RemoteInputGesture?.Invoke(this, inputGestureEventArgs));

                    // Return true, if processed => InvokeSynchronousOnUiThreadIfRequired with argument //inputGestureEventArgs//

                    return inputGestureEventArgs.Handled;
                }
            }
            return false;
        }

        private void OnUserSysKeyUp()
        {
            _browserCef.InvokeOnUiThreadIfRequired(() => MenuShortcut?.Invoke(this, new EventArgs()));
        }

        private void OnFindResultFinished(IWebBrowser webBrowser, int matchCount, int currentPos, CefSharp.Structs.Rect rect)
        {
            _browserCef.InvokeOnUiThreadIfRequired(() => MatchCountChanged?.Invoke(this, new SearchMatchCountEventArgs(matchCount)));

            _browserCef.InvokeOnUiThreadIfRequired(() => SelectionChanged?.Invoke(this, new SearchSelectionChangedEventArgs(currentPos, new System.Windows.Rect(rect.X, rect.Y, rect.Width, rect.Height))));
        }

        private void OnTabOut(bool next)
        {
            _browserCef.InvokeOnUiThreadIfRequired(() => UserTabOut?.Invoke(this, new TabOutEventArgs(next)));
        }

        private void UpdateBusyAndReadystate(bool isLoading)
        {
            // Busy is set synchronously so it changes before loading continues. ReadyState is
            // posted and may update later.
            if (Busy != isLoading)
            {
                InvokeSynchronousOnUiThreadIfRequired(() => Busy = isLoading);
            }

            var state = WebBrowserReadyState.Uninitialized;
            // The ready state stays Uninitialized until the browser exists, whatever the loading
            // flag says.
            if (_browserCef.IsBrowserInitialized)
            {
                state = isLoading ? WebBrowserReadyState.Loading : WebBrowserReadyState.Complete;
                if (isLoading)
                {
                    _leaving = false;
                }
            }

            if (ReadyState != state)
            {
                _browserCef.InvokeOnUiThreadIfRequired(() => ReadyState = state);
            }
        }

        private void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            UpdateBusyAndReadystate(e.IsLoading);
        }

        private void OnAddressChanged(object sender, AddressChangedEventArgs e)
        {
            LocationUrl = e.Address;
            _currentMainFrameLocation = e.Address;
        }
        private void OnBrowserHandleCreated(object sender, EventArgs e)
        {
            _browserHandle = _browserCef.Handle;
        }

        #endregion Event Handler Methods

        #region Overrides of SapBrowser

        #region Actions

        public override void Navigate(string url)
        {
            using (new Footprint<Ambits.Chrome>(null, "url=", url, "isInitialized=", _browserCef.IsBrowserInitialized))
            {
                if (_browserCef.IsBrowserInitialized)
                {
                    Log<Ambits.Chrome>.Verbose("Call Load with url");
                    _browserCef.Load(url);
                }
                else
                {
                    Log<Ambits.Chrome>.Verbose("Navigate is queued.");
                    _navigationStack.Push(new ExecutionItem("Navigate", new object[] { url }));
                }
            }
        }

        public override void Navigate(INavigateData navData)
        {
            using (new Footprint<Ambits.Chrome>(null, "=> navData", "url=", navData.Url, "targetFrame=", navData.TargetFrameName, "isInitialized=", _browserCef.IsBrowserInitialized))
            {
                if (_browserCef.IsBrowserInitialized)
                {
                    // Call GET in case of the first intercepted post request for the initial load of URL
                    // CefSharp will loose the last element because it is shifting the array length by 1 element (-1)
                    if (_browserCef.Address == "" && _isInitialLoad && navData.PostData != null)
                    {
                        // The control starts with an empty address. On the first load with post
                        // data, a GET carrying the interception flag is issued first.
                        var url = navData.Url;
                        // Add a special post reqest paraméter which communicates the intercepting layer that 
                        // the current request is top reload the final URL's HTTP request cycle by fetching the complete post request with make use of 
                        // the webcall query reference id
                        URLTools.AppendToUrl(RequestHandler.InterceptionPostParamKey, "true", ref url);
                        Navigate(url);
                        // This path never runs again for this control, including after the
                        // renderer is recreated. Execution then falls through to the POST branch
                        // below, so both loads are issued.
                        _isInitialLoad = false;
                    }

                    // Handle GET requests!
                    if (navData.PostData == null)
                    {
                        Navigate(navData.Url);
                    }
                    else
                    // Handle POST requests
                    {
                        // to load contents containing a post form element, get the main frame to create the request
                        var frame = _browserCef.GetMainFrame();

                        // User headers for intercepted navigations
                        var headers = new NameValueCollection();
                        GetRequestHeaders(navData, ref headers);

                        var request = frame.CreateRequest(true);
                        request.Url = navData.Url;
                        request.Headers = headers;
                        if (navData.PostData != null)
                        {
                            request.Method = "POST";
                            if (navData.PostData.Length > 0)
                            {
                                // The bytes pass through a UTF-8 string, so only valid UTF-8
                                // bodies arrive unchanged. An empty body adds no data element, but
                                // the method stays POST.
                                request.PostData.AddData(Encoding.UTF8.GetString(navData.PostData), Encoding.UTF8);
                            }
                        }

                        Log<Ambits.Chrome>.Verbose("Call LoadRequest with post data");
                        // The request is created now but loaded on a later turn of the UI message
                        // loop.
                        _browserCef.BeginInvoke(new Action(() => frame.LoadRequest(request)));
                    }
                }
                else
                {
                    Log<Ambits.Chrome>.Verbose("Navigate is queued.");
                    _navigationStack.Push(new ExecutionItem("Navigate", new object[] { navData }));
                }
            }
        }

        /// <summary>
        /// Refreshes the  last displayed document in the browser control.
        /// </summary>
        /// <param name="completely">
        /// Not supported in CEF 
        /// </param>
        public override void Refresh(bool completely)
        {
            if (_browserCef.IsBrowserInitialized)
            {
                _browserCef.Reload();
            }
        }

        /// <summary>
        /// Navigates browser instance backwards if navigation data is available.
        /// </summary>
        public override void Back()
        {
            if (_browserCef.IsBrowserInitialized)
            {
                _browserCef.Back();
            }
        }

        /// <summary>
        /// Stops browser navigation and resource download in progress (if any).
        /// </summary>
        public override void Stop()
        {
            if (_browserCef.IsBrowserInitialized)
            {
                _browserCef.Stop();
            }
        }

        #endregion

        #region Navigation

        public override void TryLeavePage(Action<bool> completedCallback)
        {
            // For better prefomance stop browser load process
            try
            {
                Stop();
                // This must be set before CloseBrowser because CanClose may run during that call.
                _leaving = true;
                _finallyClosedCallback = completedCallback;
                // A non-forced close lets CEF ask the page before closing. The outcome reaches
                // CanClose.
                _browserCef?.GetBrowser()?.CloseBrowser(false);
            }
            catch (Exception)
            {
                // Fallback solution
                InvokeCloseCallback(true);
            }
        }

        #endregion Navigation

        #region Shortcuts

        public override void SetRegisteredShortCuts(List<KeyGesture> shortcutsGestures)
        {
            // Copies the list, so later changes to the caller's list do not affect matching.
            _registeredShortCuts = new List<KeyGesture>();
            _registeredShortCuts.AddRange(shortcutsGestures);
        }

        #endregion Shortcuts

        #region Zoom

        public override void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "OpticalZoom")
            {
                // This is the inverse of the getter's formula. A stored value of 144 gives log
                // base 1.2 of 1.44, which is level 2, and 100 gives level 0.
                var level = Math.Log(base.OpticalZoom / 100d, 1.2);
                _browserCef.SetZoomLevel(level);
                _zoomHandler.UpdateCurrentStep(OpticalZoom);
            }
        }

        public override event EventHandler<IFileDownloadEventArgs> FileDownload;
        #endregion

        #region Script Invocation

        public override void ExecuteScript(string script)
        {
            // Logs at most 50 characters followed by ".....", with double quotes turned into
            // single quotes. A script of "abc" is logged as abc.....
            var scriptPart = script.Substring(0, Math.Min(script.Length, 50)) + ".....";
            scriptPart = scriptPart.Replace("\"", "'");
            Log<Ambits.Chrome>.Verbose("ExecuteScriptAsync: " + scriptPart);
            _browserCef.ExecuteScriptAsync(script);
        }

        public override IJavascriptResponse EvaluateScript(string name, object[] parameters)
        {
            string script;
            // For "invoke", parameters[0] is already a complete script and no wrapper is built.
            if (name.IsEqualOnlyIfSet("invoke"))
            {
                script = (string)parameters[0];
            }
            else
            {
                script = GetInvokeScript("", name, parameters);
            }

            // this method has to be deprecated because it is using Task.Wait
            // in place of Aysnc/Await, but so far CefSharp has no mean to get
            // an equivalent response and we want to wait for that response!
            var t = _browserCef.EvaluateScriptAsync(script);
            // This blocks for up to 250 ms. A timeout is reported as an unsuccessful response with
            // a null result.
            if (!t.Wait(TimeSpan.FromMilliseconds(250)))
            {
                return new JavascriptResponse(false, null); // timed out ...
            }
            return new JavascriptResponse(t.Result.Success, t.Result.Result);
        }

        public override Task<IJavascriptResponse> EvaluateScriptAsync(string name, object[] parameters)
        {
            // The name is ignored here. parameters[0] must be the script text.
            var script = (string)parameters[0];
            // Task.Run unwraps the inner task, so callers get the script response directly.
            // Exceptions come back as an unsuccessful response carrying the message.
            return Task.Run(() => EvaluateScriptInternal(script));
        }

        private async Task<IJavascriptResponse> EvaluateScriptInternal(string script)
        {
            try
            {
                var jresp = await _browserCef.EvaluateScriptAsync(script);
                return new JavascriptResponse(jresp.Success, jresp.Result);
            }
            catch (Exception e)
            {
                return new JavascriptResponse(false, e.Message);
            }
        }

        public override IJavascriptResponse InvokeJsObjectMethod(object jsObject, string methodName, object[] methodParams)
        {
            // The object must be a string. An empty string passes this check and becomes "window".
            if (jsObject == null || !(jsObject is string) || !methodName.IsSet())
            {
                return new JavascriptResponse(false, null);
            }

            var script = GetInvokeScript(jsObject, methodName, methodParams);
            return EvaluateScript("invoke", new object[] { script });
        }

        #endregion Script Invocation

        #region DOM

        public override Task<string> GetDocumentTextAsync() => _browserCef.GetTextAsync();

        #endregion

        #endregion Overrides of SapBrowser

        #region Disposing
        public void DisposeRemoteInstance()
        {
        }

        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposing = true;
                ChromiumWebBrowser.Output($"[{InstanceNumber}] try disposing the browser instance");
                // An opener with live popups stays alive. It is only marked, and _disposing
                // remains true while _disposed stays false, so CanClose allows closing and UI
                // invocations stop.
                if (PopupHandler.Instance.IsPopupOwner(InstanceNumber))
                {
                    // Do not dispose because child controls are existing which need this object to be alive!
                    Log<Ambits.Chrome>.Verbose("This is an opener control and we skip disposing and try later, when last child gets removed");
                    ChromiumWebBrowser.Output($"[{InstanceNumber}] This is an opener control and we skip disposing and try later, when last child gets removed");

                    PopupHandler.Instance.MarkOwnerForDisposing(InstanceNumber);
                    return;
                }
                _browserCef.Dispose();

                UnregisterEventHandler();
                CookieSynchronizer.Instance.Dispose();

                if (_external != null && _windowExternal != null)
                {
                    _external.RemoveWindowExternal(_windowExternal);
                }

                // This is set only after the browser, handlers and external object are released.
                // An early return above leaves it false so a later Dispose can finish the work.
                _disposed = true;

                // Dispose message pump hook
                if (_messageHook != null)
                {
                    _messageHook.ReleaseHandle();
                    _messageHook = null;
                }

                // Removes this instance number from the popup bookkeeping, whether it was a popup
                // or an opener.
                PopupHandler.Instance.CleanUp(InstanceNumber);
            }
            base.Dispose();
        }

        #endregion Disposing

        #region Overrides of SapBrowser

        public override event EventHandler<IWebResourceEventArgs> FaviconUrlChanged;
        public override event EventHandler<INavigationStartingEventArgs> NavigationStarting;
        public override event EventHandler<IWebResourceEventArgs> NavigationCompleted;
        public override event EventHandler<IDomContentLoadedEventArgs> DomContentLoaded;
        public override event EventHandler<ICancellableEventArgs> Closing;
        public override event EventHandler<EventArgs> InstanceCrashed;
        public override event EventHandler<INavigationFailedEventArgs> NavigationFailed;
        public override event EventHandler<INewWindowRequestedEventArgs> NewWindowRequested;
        public override event EventHandler<IRefreshEventArgs> UserRefresh;
        public override event EventHandler<EventArgs> UserNewWindow;
        public override event EventHandler<IWebResourceEventArgs> ScriptObjectAvailable;
        public override event EventHandler<IBasicAuthenticationRequestedEventArgs> BasicAuthenticationRequested;
        public override event EventHandler<IResourceDownloadEventArgs> ResourceDownloadStarting;
        public override event EventHandler<IResourceDownloadEventArgs> ResourceDownloaded;
        public override event EventHandler<ITabOutEventArgs> UserTabOut;

        public override void SetExternal(object windowExternal)
        {
            // Only WindowExternalAbstract values are accepted. Anything else, or the object already
            // set, is silently ignored.
            if (_external != null && windowExternal is WindowExternalAbstract ext && ext != _windowExternal)
            {
                _windowExternal = ext;
                _external.AddWindowExternal(_windowExternal);
                // Re-raises with this control as the sender.
                _windowExternal.ScriptObjectAvailable += (sender, args) => ScriptObjectAvailable?.Invoke(this, args);
            }
        }

        #endregion Overrides of SapBrowser

        #region External

        private void RegisterExternalJsObject()
        {
            // use only one instance of external js object per process!
            if (_external == null)
            {
                _external = new ExternalJsProxy();
            }

            _browserCef.JavascriptObjectRepository.RegisterChromeExternalProxy(_external);
        }

        #endregion External
        #region Browser Event IRemoteInputGestureTransmitter

        public event EventHandler<InputGestureEventArgs> RemoteInputGesture;
        public event EventHandler<EventArgs> MenuShortcut;

        public event EventHandler<EventArgs> UiBlocked;
        public event EventHandler<EventArgs> UiUnblocked;

        #endregion Browser Event IRemoteInputGestureTransmitter

        #region Search in Browser
        public override bool DisplaySearchBar => true;


        public override List<SearchFeatures> SearchFeatures
        {
            get
            {
                return new List<SearchFeatures> {model.api.runtime.SearchFeatures.Next, model.api.runtime.SearchFeatures.Previous, model.api.runtime.SearchFeatures.Restart, model.api.runtime.SearchFeatures.StartSearch, model.api.runtime.SearchFeatures.CaseSensitive, model.api.runtime.SearchFeatures.WholeWord};
            }                                                                              
        }

        public override void Find(string searchText, List<MatchOptions> matchOptions, bool forward)
        {
            // Identifier is not documented otherwise CEF uses the id for the original browser instance
            // which will return result 0 of 1 for the second call!
            // -> workaround id: 0
            _browserCef.Find(0, searchText, forward, matchOptions.Contains(MatchOptions.CaseSensitive), false);
        }

        public override void StopFinding()
        {
            // action = true : current browser instance will be set as active window
            _browserCef.StopFinding(true);
        }

        public override event EventHandler<ISearchMatchCountEventArgs> MatchCountChanged;
        public override event EventHandler<ISearchSelectionChangedEventArgs> SelectionChanged;

        #endregion Search in Browser

        #region Download Support

        /// <summary>
        /// Raised immediately before its displayed in our download bar, so this event is not delivered for each downloaded file
        /// </summary>
        public event EventHandler<IDownloadItemEventArgs> BeforeDownloadStarted;

        /// <summary>
        /// Raised during download phases and when its displayed in our download bar for progess animation and taking user input
        /// </summary>
        public event EventHandler<IDownloadItemEventArgs> DownloadItemUpdated;

        #endregion Download Support

        #region Threading helper methods

        private bool InvokeSynchronousOnUiThreadIfRequired(Action action)
        {
            // prevent browser instance deadlock in any thread case ..
            if (_browserCef.IsDisposed || _browserCef.Disposing || _disposed || _disposing)
            {
                return false;
            }

            if (_browserCef.InvokeRequired)
            {
                try
                {
                    // InvokeSafety returns false instead of blocking when it detects a potential
                    // deadlock.
                    var result = _browserCef.InvokeSafety(action);
                    if (!result)
                    {
                        Log<Ambits.Chrome>.Verbose("Invoke of the following method fails because of a potential deadlock situation: " + action.Method.Name);
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    Log<Ambits.Chrome>.LogException(ex, "InvokeSynchronousOnUiThreadIfRequired");
                }
            }
            else
            {
                action();
            }
            return true;
        }

        /// <summary>
        /// Processes a task stack containing navigation items which are added but processed later in CEF
        /// </summary>
        private void ProcessNavigationStack()
        {
            // Navigations queued before the browser was initialized sit on a stack. Only the most
            // recent one runs and all earlier ones are dropped.
            if (_navigationStack.Count <= 0) return;

            // Only process last action !!
            var execution = _navigationStack.Pop();
            // clear the stack afterwards
            if (_navigationStack.Count > 0)
            {
                _navigationStack.Clear();
            }

            if (execution != null)
            {
                // The queued call is resolved by name at run time. "Navigate" must stay in step
                // with the method name, and the stored argument's type (string or INavigateData)
                // picks the overload.
                GetType().InvokeMember(execution.MethodName,
                    BindingFlags.InvokeMethod, null, this, execution.Args);
            }
        }

        private void CreateMessageHook()
        {
            // Hook Chrome_WidgetWin_1 window for message pump function
            Task.Run(() =>
            {
                // Workaround: Browser control is not properly initialized yet - so wait till one found
                // 10 ms wait interval is working properly at least on test maschine, but polling isn't a non-volatile solution       
                try
                {
                    while (true)
                    {
                        // Polls every 10 ms on a worker thread until the Chrome widget window
                        // under the control's handle exists. _browserHandle is filled when the
                        // control's handle is created.
                        if (ChromeWidgetHandleFinder.TryFindHandle(_browserHandle, out var chromeWidgetWin1Handle))
                        {
                            _messageHook = new ChromeWidgetMessageInterceptor(_browserCef, chromeWidgetWin1Handle, message =>
                            {
                                // Intercept mouse activation and post a non-client button down message to the window given in WParam
                                if (message.Msg == 0x0021) // WM_MOUSEACTIVATE
                                {
                                    // The WParam of WM_MOUSEACTIVATE is the window that receives
                                    // the posted non-client button-down message. The activation
                                    // message itself is not passed on.
                                    var parentHwnd = message.WParam;
                                    Native.PostMessage(parentHwnd, Native.WM.NCLBUTTONDOWN, IntPtr.Zero, IntPtr.Zero);
                                    return;
                                }

                                // If we are using web control with trackpad, receiving horizontal and vertical mouse wheel should executes zoom function
                                // Default key press Ctrl and MOUSE_WHEEL(VERTICAL) event will perform zoom action separetely and this area does not get effect
                                if (message.Msg == 0x020A) // WM_MOUSEWHEEL
                                {
                                    // The low word of WParam holds the key and button flags.
                                    // Equality with 0x0008 means Shift alone, with no other key or
                                    // mouse button down.
                                    int keyState = Native.Loword((int)message.WParam.ToInt64());
                                    if (keyState == 0x0008) // MK_SHIFT
                                    {
                                        int wheelDelta = Native.Hiword((int)message.WParam.ToInt64());
                                        // A positive high word zooms in. Zero or negative zooms
                                        // out.
                                        ZoomDirection direction = wheelDelta > 0 ? ZoomDirection.Up : ZoomDirection.Down;

                                        // The zoom changes only when the zoom handler yields a
                                        // level. The same rule applies to keyboard zoom.
                                        if (_zoomHandler.GetZoomLevel(direction, out int zoomLevel))
                                        {
                                            OpticalZoom = zoomLevel;
                                        }
                                    }
                                }
                            });

                            break;
                        }

                        // Start polling
                        Thread.Sleep(10);
                    }
                }
                catch
                {
                    // nothing could be done so far
                }
            });
        }

        #endregion

        #region Additional Helper methods

        private void GetRequestHeaders(INavigateData navData, ref NameValueCollection headers)
        {
            foreach (string key in navData.Headers.Keys)
            {
                headers.Add(key, navData.Headers[key]);
            }

            // Add additional cookies
            var cookieString = CookieSynchronizer.Instance.GetCookieRequestString(navData.Url);
            if (cookieString.IsSet())
            {
                headers.Add("Cookie", cookieString);
                Log.Verbose("Request headers contains cookies");
            }
            else
            {
                Log.Verbose("No cookies found to add to the request");
            }
        }

        private SecurityEncryptionLevel GetSecurityLevel(string url)
        {
            // Do not check for too long query strings and illegal iri uris 
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                return SecurityEncryptionLevel.None;
            }

            var uri = new Uri(url);

            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                return SecurityEncryptionLevel.MediumHigh;
            }
            return SecurityEncryptionLevel.None;
        }

        private string GetInvokeScript(object jsObject, string methodName, object[] methodParams)
        {
            var jsObj = (string)jsObject;
            if (!jsObj.IsSet())
            {
                jsObj = "window";
            }

            // The object name is lower-cased but the method name is not. With object "" and method
            // "init" and no parameters, this gives "try { window.init(); } catch (e) {
            // window.console.log(e.toString()); } ".
            string script = @"try { " + jsObj.ToLowerInvariant() + "." + methodName + "(";
            foreach (var param in methodParams)
            {
                script += JsonConverter.ConvertObjectToJson(param);
                script += ",";
            }

            // Removes the separator after the last parameter. With no parameters there is nothing
            // to trim.
            script = script.TrimEnd(',');
            script += ");";
            script += " } catch (e) { window.console.log(e.toString()); } ";

            return script;
        }

        /// <summary>
        /// Replaces the renderer when the security settings for the target URL differ from the
        /// current browser's settings. The old control is detached, stopped and unhooked before a
        /// new ChromiumWebBrowser takes its place.
        /// </summary>
        private void CreateNewBrowserControl(INavigateData navData)
        {
            Control parentControl = null;

            // Clean up base ctrl class
            if (_browserCef != null && _browserCef.Parent.Controls.Contains(_browserCef))
            {
                parentControl = _browserCef.Parent;
                parentControl.Controls.Remove(_browserCef);
            }
            // Stop first
            _browserCef.CloseDevTools();
            _showDevTools = false;
            _browserCef.Stop();
            // Handlers are removed before the forced close. Otherwise the old browser's close
            // callbacks would reach BeforeClose and CanClose of this still-living control.
            UnregisterEventHandler();

            var browser = _browserCef.GetBrowser();
            browser.CloseBrowser(true);

            // Initialize new one
            InitBrowserControl();

            // Change settings collection
            SecuritySettings.Instance.ChangeBrowserSettings(_browserCef.BrowserSettings, navData.Url);

            RegisterExternalJsObject();
            // The proxy registered above re-attaches the existing window.external object to the new
            // control's script repository, so this call leaves it as it is.
            SetExternal(_windowExternal);

            RegisterEventHandler();

            _browserCef.CreateControl();

            if (parentControl != null && _browserCef != null)
            {
                parentControl.Controls.Add(_browserCef);
            }

            // The new control is not initialized yet, so this call is queued. It runs from
            // BrowserCefOnIsBrowserInitializedChanged.
            Navigate(navData);
        }

        #endregion helper methods

        #region Execution stack item

        private class ExecutionItem
        {
            public string MethodName { get; }
            public object[] Args { get; }

            public ExecutionItem(string methodName, object[] args)
            {
                MethodName = methodName;
                Args = args;
            }
        }

        #endregion Execution stack item
    }
}
