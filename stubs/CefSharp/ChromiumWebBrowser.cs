// Stand-in for CefSharp's WinForms browser (Chromium cannot run on these machines). A plain
// WinForms control with one child control standing for Chromium's widget window; it creates its
// browser when its handle is created and works on the thread that calls it. It renders nothing.
// Written from the callers here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    /// <summary>
    /// Unlike CefSharp, this control does not hand input or script to a Chromium process. Keys go
    /// to the keyboard handlers and then to the page's script. A right-click builds a WinForms
    /// menu. Scripts run synchronously on the calling thread, so the Async methods return tasks
    /// that are already complete.
    /// </summary>
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        #region Members

        private readonly ChromeWidget _widget;
        private Browser _browser;
        private bool _isPopup;
        /// <summary>
        /// Only stored by SetZoomLevel and read back by GetZoomLevelAsync; unlike CefSharp, nothing
        /// on screen is scaled.
        /// </summary>
        private double _zoomLevel;
        private Form _devToolsForm;

        #endregion Members

        public static bool ActivateConsole { get; set; }

        /// <summary>The vendor build's trace: written to the console while ActivateConsole is set.</summary>
        public static void Output(string message)
        {
            if (ActivateConsole)
            {
                Console.WriteLine(message);
            }
        }

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            _widget = new ChromeWidget(this) { Dock = DockStyle.Fill };
            Controls.Add(_widget);
        }

        #region Properties

        public string Address { get; private set; }
        public bool IsBrowserInitialized { get; private set; }
        public bool CanGoBack => _browser?.CanGoBack ?? false;
        public IBrowserSettings BrowserSettings { get; } = new BrowserSettings();
        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();
        public IContextMenuHandler MenuHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IDisplayHandler DisplayHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public ILoadHandler LoadHandler { get; set; }
        public IFindHandler FindHandler { get; set; }
        public IFocusHandler FocusHandler { get; set; }

        #endregion Properties

        public event EventHandler<IsBrowserInitializedChangedEventArgs> IsBrowserInitializedChanged;
        public event EventHandler<AddressChangedEventArgs> AddressChanged;

        #region Browser

        /// <summary>Must be called before the handle, and so the browser, is created.</summary>
        public void SetAsPopup() => _isPopup = true;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_browser != null)
            {
                return;
            }
            var initialAddress = Address;
            _browser = new Browser(this, _isPopup);
            IsBrowserInitialized = true;
            IsBrowserInitializedChanged?.Invoke(this, new IsBrowserInitializedChangedEventArgs(true));
            LifeSpanHandler?.OnAfterCreated(this, _browser);
            if (!string.IsNullOrEmpty(initialAddress))
            {
                Load(initialAddress);
            }
        }

        public IBrowser GetBrowser() => _browser;

        public IFrame GetMainFrame() => _browser.MainFrame;

        public void Load(string url)
        {
            if (_browser == null)
            {
                Address = url;
                return;
            }
            _browser.MainFrame.LoadRequest(new Request { Url = url });
        }

        public void Reload() => _browser.Reload();

        public void Back() => _browser.GoBack();

        public void Stop() => _browser?.Stop();

        internal void SetAddress(string address)
        {
            Address = address;
            var args = new AddressChangedEventArgs(_browser, address);
            DisplayHandler?.OnAddressChanged(this, args);
            AddressChanged?.Invoke(this, args);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are not asked: the owner disposes on purpose.
                _browser?.Close();
                CloseDevTools();
            }
            base.Dispose(disposing);
        }

        #endregion Browser

        #region Scripts, text, find and zoom

        /// <summary>
        /// Runs synchronously on the calling thread and discards the result, whereas CefSharp posts
        /// the script to the render process and returns at once.
        /// </summary>
        public void ExecuteScriptAsync(string script) => _browser.Document.Evaluate(script);

        public Task<JavascriptResponse> EvaluateScriptAsync(string script) => Task.FromResult(_browser.Document.Evaluate(script));

        public Task<string> GetTextAsync() => Task.FromResult(_browser.Document.Text);

        /// <summary>
        /// findNext is ignored in this stub, unlike CefSharp, which continues the previous search
        /// when it is true.
        /// </summary>
        public void Find(int identifier, string searchText, bool forward, bool matchCase, bool findNext) => _browser.Find(identifier, searchText, forward, matchCase);

        /// <summary>
        /// clearSelection is ignored in this stub, unlike CefSharp.
        /// </summary>
        public void StopFinding(bool clearSelection) => _browser.StopFinding();

        public void SetZoomLevel(double zoomLevel) => _zoomLevel = zoomLevel;

        public Task<double> GetZoomLevelAsync() => Task.FromResult(_zoomLevel);

        #endregion Scripts, text, find and zoom

        #region Developer tools

        public void ShowDevTools()
        {
            if (_devToolsForm != null)
            {
                _devToolsForm.Activate();
                return;
            }
            var devTools = new ChromiumWebBrowser("chrome-devtools://devtools/devtools_app.html") { Dock = DockStyle.Fill };
            _devToolsForm = new Form { Text = "DevTools", Size = new Size(640, 480) };
            _devToolsForm.Controls.Add(devTools);
            _devToolsForm.FormClosing += (sender, e) =>
            {
                // Closed by hand: the inspected browser's life span handler decides, as for any browser.
                if (_devToolsForm == null || LifeSpanHandler == null)
                {
                    return;
                }
                if (LifeSpanHandler.DoClose(this, devTools.GetBrowser()))
                {
                    e.Cancel = true;
                    return;
                }
                LifeSpanHandler.OnBeforeClose(this, devTools.GetBrowser());
            };
            _devToolsForm.FormClosed += (sender, e) => _devToolsForm = null;
            _devToolsForm.Show();
        }

        public void CloseDevTools()
        {
            var form = _devToolsForm;
            _devToolsForm = null;
            form?.Close();
        }

        #endregion Developer tools

        #region Widget input

        internal void OnWidgetKey(KeyType type, KeyEventArgs e)
        {
            if (_browser == null)
            {
                return;
            }
            var flags = (e.Control ? CefEventFlags.ControlDown : 0) | (e.Alt ? CefEventFlags.AltDown : 0) | (e.Shift ? CefEventFlags.ShiftDown : 0);
            bool isSystemKey = e.Alt || e.KeyCode == Keys.Menu || e.KeyCode == Keys.F10;
            bool isShortcut = false;
            var handler = KeyboardHandler;
            // The native key code is always 0 here, and OnKeyEvent runs before the page sees the
            // key. CEF passes the platform's code and calls OnKeyEvent only after the page has had
            // the key.
            if (handler != null && (handler.OnPreKeyEvent(this, _browser, type, (int)e.KeyCode, 0, flags, isSystemKey, ref isShortcut)
                || handler.OnKeyEvent(this, _browser, type, (int)e.KeyCode, 0, flags, isSystemKey)))
            {
                e.Handled = true;
                return;
            }
            // Only RawKeyDown reaches the page; this stub raises no Char events, which CEF sends
            // for typed characters.
            if (type != KeyType.RawKeyDown)
            {
                return;
            }
            // The page gets the key; with nothing focusable in it, Tab leaves the page.
            _browser.Document.KeyDown((int)e.KeyCode, e.Control, e.Alt, e.Shift);
            if (e.KeyCode == Keys.Tab)
            {
                FocusHandler?.OnTakeFocus(this, _browser, !e.Shift);
            }
        }

        /// <summary>Builds the page's context menu; WinForms shows what the handler leaves.</summary>
        internal void OnWidgetRightButtonDown()
        {
            if (_browser == null)
            {
                return;
            }
            var model = new MenuModel("Back", "Forward", "Reload", "Print...", "View page source");
            MenuHandler?.OnBeforeContextMenu(this, _browser, _browser.MainFrame, model);
            var strip = _widget.ContextMenuStrip;
            _widget.ContextMenuStrip = null;
            strip?.Dispose();
            if (model.Count > 0)
            {
                _widget.ContextMenuStrip = new ContextMenuStrip();
                // The items get no click actions, so choosing one does nothing, unlike CEF's
                // default menu.
                _widget.ContextMenuStrip.Items.AddRange(model.Labels.Select(label => (ToolStripItem)new ToolStripMenuItem(label)).ToArray());
            }
        }

        #endregion Widget input
    }

    /// <summary>Stands for Chromium's Chrome_WidgetWin_1 window inside the browser control.</summary>
    internal class ChromeWidget : Control
    {
        private readonly ChromiumWebBrowser _owner;
        private readonly List<Action<Message>> _hooks = new List<Action<Message>>();

        public ChromeWidget(ChromiumWebBrowser owner)
        {
            _owner = owner;
        }

        internal void AddHook(Action<Message> hook)
        {
            lock (_hooks) _hooks.Add(hook);
        }

        internal void RemoveHook(Action<Message> hook)
        {
            lock (_hooks) _hooks.Remove(hook);
        }

        protected override bool IsInputKey(Keys keyData) => true;

        protected override void OnKeyDown(KeyEventArgs e) => _owner.OnWidgetKey(KeyType.RawKeyDown, e);

        protected override void OnKeyUp(KeyEventArgs e) => _owner.OnWidgetKey(KeyType.KeyUp, e);

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                _owner.OnWidgetRightButtonDown();
            }
            base.OnMouseDown(e);
        }

        protected override void WndProc(ref Message m)
        {
            // Mouse messages (WM_MOUSEFIRST to WM_MOUSELAST) reach the interceptors first.
            if (m.Msg >= 0x0200 && m.Msg <= 0x020E)
            {
                Action<Message>[] hooks;
                lock (_hooks) hooks = _hooks.ToArray();
                foreach (var hook in hooks)
                {
                    hook(m);
                }
            }
            base.WndProc(ref m);
        }
    }

    internal class MenuModel : IMenuModel
    {
        internal readonly List<string> Labels;

        public MenuModel(params string[] labels)
        {
            Labels = labels.ToList();
        }

        public int Count => Labels.Count;

        public bool Clear()
        {
            Labels.Clear();
            return true;
        }
    }

    internal class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        internal readonly Dictionary<string, object> Objects = new Dictionary<string, object>();

        public void Register(string name, object objectToBind, bool isAsync = false)
        {
            if (Objects.ContainsKey(name))
            {
                throw new ArgumentException($"Object '{name}' is already registered.", nameof(name));
            }
            Objects.Add(name, objectToBind);
        }
    }
}

namespace CefSharp.WinForms.Internals
{
    public static class ControlExtensions
    {
        /// <summary>Runs the action now on the control's thread, or posts it there from another thread.</summary>
        public static void InvokeOnUiThreadIfRequired(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }

    public static class ChromeWidgetHandleFinder
    {
        /// <summary>Finds the widget window inside the browser control whose handle is given.</summary>
        public static bool TryFindHandle(IntPtr browserHandle, out IntPtr chromeWidgetHandle)
        {
            var widget = (Control.FromHandle(browserHandle) as ChromiumWebBrowser)?.Controls.OfType<ChromeWidget>().FirstOrDefault();
            chromeWidgetHandle = widget != null && widget.IsHandleCreated ? widget.Handle : IntPtr.Zero;
            return chromeWidgetHandle != IntPtr.Zero;
        }
    }

    /// <summary>Hands the widget window's mouse messages to a callback until released.</summary>
    public class ChromeWidgetMessageInterceptor
    {
        private ChromeWidget _widget;
        private readonly Action<Message> _forwardAction;

        public ChromeWidgetMessageInterceptor(Control browser, IntPtr chromeWidgetHandle, Action<Message> forwardAction)
        {
            _widget = (ChromeWidget)Control.FromHandle(chromeWidgetHandle);
            _forwardAction = forwardAction;
            _widget.AddHook(forwardAction);
        }

        public void ReleaseHandle()
        {
            _widget?.RemoveHook(_forwardAction);
            _widget = null;
        }
    }
}
