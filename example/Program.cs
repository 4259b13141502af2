/*
 * A small WinForms host that opens a browser control in a window, navigates it to a URL from the
 * command line and prints the control's events to the console. Main checks the arguments and runs
 * one BrowserForm. Each form wires all of its control's events in the constructor, starts
 * navigation only after the window is shown, and disposes the control when the window closes.
 * Popups get a new BrowserForm that carries the same user and password. Basic authentication is
 * answered with those credentials, or cancelled when no user was given. ExampleExternal is the
 * object the control is given as window.external.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Windows.Forms;
using System.Windows.Input;
using com.sap.nw.nwbc.httpruntime.windowexternal.chrome;
using com.sap.nw.nwbc.model.api.runtime;
using BrowserCtrl = com.sap.nw.nwbc.browser.chromium.ChromiumBrowserCtrl;

namespace ChromiumBrowserCtrl.Example
{
    /// <summary>
    /// The page's window.external: a page calls these public methods by name.
    /// </summary>
    public class ExampleExternal : WindowExternalAbstract
    {
        public void Log(string message)
        {
            // Writes the page's text to the console prefixed with the method name, so calls from
            // script are easy to tell apart from control events.
            Console.WriteLine($"window.external.Log: {message}");
        }

        public int Add(int a, int b)
        {
            Console.WriteLine($"window.external.Add: {a}, {b}");
            // Integer addition in the default unchecked context, so a sum beyond int.MaxValue
            // wraps to a negative value instead of throwing.
            return a + b;
        }
    }

    /// <summary>
    /// One window with one control; prints what the control tells its host.
    /// </summary>
    public class BrowserForm : Form
    {
        /// <summary>
        /// One control per form, created with the form and owned by it until FormClosed disposes
        /// it.
        /// </summary>
        private readonly BrowserCtrl _browser = new BrowserCtrl();
        private readonly string _user;
        private readonly string _password;

        /// <summary>
        /// Pass url as null to get a form that does not navigate on its own, as popups need; user
        /// and password may be null.
        /// </summary>
        public BrowserForm(string url, string user, string password)
        {
            _user = user;
            _password = password;
            Width = 800;
            Height = 600;
            ((Control)_browser.Control).Dock = DockStyle.Fill;
            Controls.Add((Control)_browser.Control);
            // Gives the control the object whose public methods Log and Add pages can call.
            _browser.SetExternal(new ExampleExternal());
            // Registers Ctrl+S and F2 with the control; the RemoteInputGesture handler below
            // prints a gesture as Modifiers+Key, for example "Control+S", and marks it handled.
            _browser.SetRegisteredShortCuts(new List<KeyGesture>
            {
                new KeyGesture(Key.S, System.Windows.Input.ModifierKeys.Control),
                new KeyGesture(Key.F2, System.Windows.Input.ModifierKeys.None)
            });
            _browser.RemoteInputGesture += (s, e) =>
            {
                Print("RemoteInputGesture", $"{e.InputGesture.Modifiers}+{e.InputGesture.Key}");
                e.Handled = true;
            };
            _browser.NewWindowRequested += OnNewWindowRequested;
            _browser.BasicAuthenticationRequested += OnBasicAuthenticationRequested;
            _browser.NavigationStarting += (s, e) => Print("NavigationStarting", e.NavigationData.Url);
            _browser.NavigationCompleted += (s, e) => Print("NavigationCompleted", e.Url);
            _browser.NavigationFailed += (s, e) => Print("NavigationFailed", $"{e.Url} ({e.ErrorCode})");
            _browser.PropertyChanged += (s, e) =>
            {
                // Only these three properties are printed; because each name is a SapBrowser
                // property name, GetProperty finds it and the value is read from the control by
                // reflection.
                if (e.PropertyName == nameof(SapBrowser.DocumentTitle) || e.PropertyName == nameof(SapBrowser.LocationUrl) || e.PropertyName == nameof(SapBrowser.Busy))
                {
                    Print(e.PropertyName, typeof(SapBrowser).GetProperty(e.PropertyName).GetValue(_browser));
                }
            };
            _browser.FaviconUrlChanged += (s, e) => Print("FaviconUrlChanged", e.Url);
            _browser.UserRefresh += (s, e) => Print("UserRefresh", "");
            _browser.UserNewWindow += (s, e) => Print("UserNewWindow", "");
            _browser.MenuShortcut += (s, e) => Print("MenuShortcut", "");
            _browser.BeforeDownloadStarted += (s, e) => Print("BeforeDownloadStarted", e.Item.Url);
            _browser.DownloadItemUpdated += (s, e) => Print("DownloadItemUpdated", $"{e.Item.FileName} {e.Item.ReceivedBytes}/{e.Item.TotalBytes}");
            _browser.MatchCountChanged += (s, e) => Print("MatchCountChanged", e.MatchCount);
            _browser.UserTabOut += (s, e) => Print("UserTabOut", e.Forward ? "forward" : "backward");
            _browser.Closing += (s, e) => Print("Closing", "");
            _browser.ScriptObjectAvailable += (s, e) => Print("ScriptObjectAvailable", e.Url);
            // The stand-in's widget takes the keys, so it gets the focus once the window is shown.
            Shown += (s, e) =>
            {
                ((Control)_browser.Control).Controls[0].Focus();
                // A popup form is built with a null url, so it skips this and waits for the page
                // it was created for.
                if (url != null)
                {
                    _browser.Navigate(url);
                }
            };
            // The control is released together with its window, including each popup window on its
            // own close.
            FormClosed += (s, e) => _browser.Dispose();
        }

        public BrowserCtrl Browser => _browser;

        private static void Print(string name, object value)
        {
            Console.WriteLine($"{name}: {value}");
        }

        private void OnNewWindowRequested(object sender, INewWindowRequestedEventArgs e)
        {
            Print("NewWindowRequested", e.Url);
            // The control must be created while the event runs: it then becomes the popup.
            var form = new BrowserForm(null, _user, _password);
            form.Show();
            // Handing back the new form's control is what makes it the popup's browser.
            e.NewWebBrowserCtrl = form.Browser;
        }

        private void OnBasicAuthenticationRequested(object sender, IBasicAuthenticationRequestedEventArgs e)
        {
            Print("BasicAuthenticationRequested", $"{e.Host} '{e.Realm}' -> {_user ?? "cancel"}");
            // With no user on the command line every authentication request is cancelled instead
            // of answered.
            if (_user == null)
            {
                e.Cancel = true;
                return;
            }
            var password = new SecureString();
            // With a user but no password, _password is null and an empty SecureString is sent.
            foreach (char c in _password ?? "")
            {
                password.AppendChar(c);
            }
            e.User = _user;
            e.Password = password;
        }
    }

    public static class Program
    {
        /// <summary>
        /// Usage: Example.exe url [user password]
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The URL is required; the user and password are optional, and any arguments after the
            // third are ignored.
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Example.exe url [user password]");
                return;
            }
            Application.Run(new BrowserForm(args[0], args.Length > 1 ? args[1] : null, args.Length > 2 ? args[2] : null));
        }
    }
}
