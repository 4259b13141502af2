/*
 * Shared test infrastructure: tests run one at a time because they share one UI thread and
 * singletons such as the cookie stores, and Seed runs at module load, before any control is
 * created. PageServer listens on a free loopback port and records every request under a lock,
 * answering on a background loop. Host builds a form with the control in it and offers waiting
 * loads and synthetic key presses. Pump.Until runs the Windows Forms message loop until a
 * condition holds, which is what lets Chromium callbacks posted to the UI thread run during a
 * wait.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using CefSharp.WinForms;
using com.sap.nw.nwbc.browser.chromium;
using com.sap.nw.nwbc.util.cookiestore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The C# compiler recognizes ModuleInitializer by its full name, so declaring it here lets
    /// Seed use it where the framework does not define it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace BrowserCtrlTests
{
    /// <summary>
    /// Its initializer runs once when the test assembly is loaded, before any test creates a
    /// control.
    /// </summary>
    internal static class Seed
    {
        /// <summary>The download folder of tests/App.config; Settings.Init takes it only when it exists.</summary>
        public const string DownloadFolder = "/tmp/ctrl-test-downloads";

        /// <summary>A central-store cookie from before the first control: Settings.Init's cookie copy must bring it to Chromium.</summary>
        [ModuleInitializer]
        internal static void BeforeFirstControl()
        {
            Directory.CreateDirectory(DownloadFolder);
            // Adds a cookie for seed.test to the internal cookie store.
            CookieHandler.Instance.GetInternalCookieStore().Add(new Uri("http://seed.test/"), new System.Net.Cookie("seeded", "yes"), "", false);
        }
    }

    /// <summary>
    /// One recorded request; Headers is the listener's own collection, and Path includes the query
    /// string.
    /// </summary>
    internal class Request
    {
        public string Method, Path, Body;
        public NameValueCollection Headers;
    }

    /// <summary>Serves pages on 127.0.0.1 (and localhost) for one test and records each request.</summary>
    internal sealed class PageServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Handlers keyed by path without query; unknown paths get a 404 page.
        /// </summary>
        public readonly Dictionary<string, Action<HttpListenerContext>> Routes = new Dictionary<string, Action<HttpListenerContext>>();
        public readonly List<Request> Requests = new List<Request>();
        public readonly int Port;

        public PageServer()
        {
            // Binding a TcpListener to port 0 yields a free port number, which HttpListener
            // prefixes need explicitly; the probe is stopped before the listener takes the port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            // The localhost prefix on the same port lets a test reach the server under a second
            // host name.
            _listener.Prefixes.Add($"http://localhost:{Port}/");
            _listener.Start();
            // Requests are served one at a time on this background loop; when Dispose closes the
            // listener, GetContext throws, and only then is the exception swallowed and the loop
            // left.
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        Serve(_listener.GetContext());
                    }
                    catch (Exception) when (!_listener.IsListening)
                    {
                    }
                }
            });
        }

        public string Url(string path) => $"http://127.0.0.1:{Port}{path}";

        public int Hits(string path)
        {
            // An exact match on the path with its query, so "/form" does not count "/form?x=1".
            lock (Requests) return Requests.Count(r => r.Path == path);
        }

        public void Page(string path, string html, params string[] headers)
        {
            // Extra headers are given as alternating name and value strings.
            Routes[path] = c => Reply(c, 200, "text/html", html, headers);
        }

        public static void Reply(HttpListenerContext context, int status, string type, string body, params string[] headers)
        {
            // The loop stops at the last full pair: with three strings, only one header is added
            // and the trailing name is ignored.
            for (int i = 0; i + 1 < headers.Length; i += 2)
            {
                context.Response.AddHeader(headers[i], headers[i + 1]);
            }
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private void Serve(HttpListenerContext context)
        {
            // The recorded path keeps the query, while routing below uses AbsolutePath, so
            // "/form?x" still reaches the "/form" route.
            var path = context.Request.Url.PathAndQuery;
            // Locked because tests read Requests from the UI thread while this runs on the server
            // thread.
            lock (Requests)
            {
                Requests.Add(new Request
                {
                    Method = context.Request.HttpMethod,
                    Path = path,
                    Headers = context.Request.Headers,
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd()
                });
            }
            if (Routes.TryGetValue(context.Request.Url.AbsolutePath, out var route))
            {
                route(context);
            }
            else
            {
                Reply(context, 404, "text/html", "<title>missing</title>");
            }
            // Closing the response sends it to the client.
            context.Response.Close();
        }

        /// <summary>
        /// Closing the listener also ends the serving loop.
        /// </summary>
        public void Dispose() => _listener.Close();

        /// <summary>Serves one page once over TLS with the self-signed tests/localhost.pfx; returns its address.</summary>
        public static string ServeOnceOverTls(string html)
        {
            // The certificate file is loaded from the application base folder with an empty
            // password.
            var certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "localhost.pfx"), "");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                // Accepts a single client only; later connections are not answered.
                using (var client = listener.AcceptTcpClient())
                using (var tls = new SslStream(client.GetStream()))
                {
                    tls.AuthenticateAsServer(certificate);
                    var reader = new StreamReader(tls);
                    // Reads request lines up to the blank line that ends the headers; any body is
                    // ignored.
                    while (reader.ReadLine() != "")
                    {
                    }
                    // Content-Length counts UTF-8 bytes, not characters, and Connection: close
                    // tells the client not to reuse the socket.
                    var reply = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nConnection: close\r\nContent-Length: "
                        + Encoding.UTF8.GetByteCount(html) + "\r\n\r\n" + html);
                    tls.Write(reply, 0, reply.Length);
                }
                listener.Stop();
            });
            // The listener is already started, so its port is known before the background task
            // accepts a client.
            return $"https://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        }
    }

    /// <summary>A host form with the control docked in it, as a host program sets it up.</summary>
    internal sealed class Host : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly ChromiumBrowserCtrl Browser;
        /// <summary>
        /// Counts NavigationCompleted events; Load compares against it to detect a new completion.
        /// </summary>
        public int Completed;

        public Host(ChromiumBrowserCtrl browser = null, bool show = true)
        {
            Browser = browser ?? new ChromiumBrowserCtrl();
            // Registers an empty list of shortcut gestures.
            Browser.SetRegisteredShortCuts(new List<KeyGesture>());
            Browser.NavigationCompleted += (sender, args) => Completed++;
            Form.Controls.Add((Control)Browser.Control);
            if (show)
            {
                Show();
            }
        }

        /// <summary>
        /// Read from Browser.Control on every access, so a browser the control recreates is
        /// returned from then on.
        /// </summary>
        public ChromiumWebBrowser Web => (ChromiumWebBrowser)Browser.Control;
        /// <summary>
        /// The first child control of ChromiumWebBrowser, the one that receives key events in Key.
        /// </summary>
        public Control Widget => Web.Controls[0];

        public void Show()
        {
            Form.Show();
            // The browser is initialized only after the form is shown.
            Assert.True(Pump.Until(() => Web.IsBrowserInitialized));
        }

        /// <summary>Navigates and waits until the page has completed loading.</summary>
        public void Load(string url)
        {
            // Taking the count before navigating keeps an earlier completion from ending the wait.
            int completed = Completed;
            Browser.Navigate(url);
            Assert.True(Pump.Until(() => Completed > completed && !Browser.Busy), "page not loaded: " + url);
        }

        /// <summary>
        /// Returns only Result; a failed evaluation is not reported separately.
        /// </summary>
        public object Evaluate(string script) => Browser.EvaluateScript("invoke", new object[] { script }).Result;

        /// <summary>A key pressed (or released) in Chromium's widget; returns whether a handler consumed it.</summary>
        public bool Key(Keys keyData, bool up = false)
        {
            var args = new KeyEventArgs(keyData);
            Call(up ? "OnKeyUp" : "OnKeyDown", args);
            // Handled is read after the call, once any handler could set it.
            return args.Handled;
        }

        public void Call(string method, object argument)
        {
            // Reflection reaches the protected Control method on the widget, as a real key press
            // would.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Widget, new[] { argument });
        }

        public void Dispose()
        {
            // The browser is disposed before the form that contains it.
            Browser.Dispose();
            Form.Dispose();
        }
    }

    internal static class Pump
    {
        /// <summary>Runs the UI message loop until the condition holds or five seconds pass.</summary>
        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            // Uses UtcNow so the deadline is not affected by local clock changes.
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                // DoEvents runs queued UI messages, including Chromium callbacks posted to this
                // thread; the short sleep keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(5);
            }
            // A condition already true returns at once without pumping.
            return true;
        }
    }
}
