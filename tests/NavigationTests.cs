/*
 * Integration tests that drive a ChromiumBrowserCtrl docked in a Host form against a local
 * PageServer, checking queued navigation, the HTTPS security level, POST data, cancellation and
 * redirection, browser recreation, failures and history, favicons, basic authentication and
 * cancelled resource loads. Each test creates its server and host in using blocks, so the listener
 * and the control are disposed even when an assertion fails. Waiting happens either through
 * Pump.Until, which runs the UI message loop until a condition holds, or through Host.Load, which
 * waits for the NavigationCompleted count to rise and Busy to clear. Request counts come from the
 * server's own log: Hits matches the exact path and query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using CefSharp;
using com.sap.nw.nwbc.browser.chromium;
using com.sap.nw.nwbc.browser.chromium.Handler;
using com.sap.nw.nwbc.model.api.runtime;
using com.sap.nw.nwbc.util.cookiestore;
using Xunit;

namespace BrowserCtrlTests
{
    public class NavigationTests
    {
        /// <summary>
        /// Both navigations are issued before the form is shown and the browser exists, and the
        /// test asserts that only the later one reaches the server.
        /// </summary>
        [Fact]
        public void NavigateLoadsThePageAndOnlyTheLastQueuedNavigation()
        {
            // With show false, the Chromium browser is not initialized until Show is called after
            // the two Navigate calls.
            using (var server = new PageServer())
            using (var host = new Host(show: false))
            {
                server.Page("/a", "<title>A</title>");
                server.Page("/b", "<html><head><title>Page B</title></head><body>b</body></html>", "Set-Cookie", "visit=b; Path=/");
                var changed = new List<string>();
                // Records every property name raised, so the assertion below can check that Busy
                // changes were reported.
                host.Browser.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
                IWebResourceEventArgs completed = null, domLoaded = null;
                host.Browser.NavigationCompleted += (sender, args) => completed = args;
                host.Browser.DomContentLoaded += (sender, args) => domLoaded = args;

                host.Browser.Navigate(server.Url("/a"));
                host.Browser.Navigate(server.Url("/b"));
                host.Show();
                // Pump.Until returns false after five seconds, so a load that never completes
                // fails this assertion instead of hanging the test.
                Assert.True(Pump.Until(() => completed != null && !host.Browser.Busy));

                Assert.Equal(0, server.Hits("/a"));
                Assert.Equal(1, server.Hits("/b"));
                Assert.Equal(server.Url("/b"), completed.Url);
                Assert.True(completed.IsMainFrame);
                // One event-args object is expected to be passed to both NavigationCompleted and
                // DomContentLoaded.
                Assert.Same(completed, domLoaded);
                Assert.Equal("Page B", host.Browser.DocumentTitle);
                Assert.Equal(server.Url("/b"), host.Browser.LocationUrl);
                Assert.Equal(WebBrowserReadyState.Complete, host.Browser.ReadyState);
                // A plain http page gives None, in contrast with the MediumHigh of the HTTPS test.
                Assert.Equal(SecurityEncryptionLevel.None, host.Browser.SecurityLevel);
                Assert.Contains("Busy", changed);
                // The Set-Cookie sent with /b has to show up in the internal cookie store; this is
                // polled, not asserted at once.
                Assert.True(Pump.Until(() => CookieHandler.Instance.GetInternalCookieStore().GetAllCookies().Any(c => c.Cookie.Name == "visit")));
            }
        }

        [Fact]
        public void HttpsPagesHaveAMediumHighSecurityLevel()
        {
            using (var host = new Host())
            {
                // tests/App.config asks Chromium to ignore certificate errors: the certificate is self-signed.
                host.Load(PageServer.ServeOnceOverTls("<title>secure</title>"));

                // ServeOnceOverTls answers one connection only, so this single Load is the only
                // request the page can serve.
                Assert.Equal("secure", host.Browser.DocumentTitle);
                Assert.Equal(SecurityEncryptionLevel.MediumHigh, host.Browser.SecurityLevel);
            }
        }

        /// <summary>
        /// The control first issues a GET to the same path carrying the interception parameter, and
        /// then sends the real POST with the given body, headers and cookies.
        /// </summary>
        [Fact]
        public void PostDataIsPostedWithHeadersAndCookiesAfterTheInterceptionGet()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                server.Page("/form", "<title>posted</title>");
                // Waiting on the task makes sure the cookie exists in Chromium before the
                // navigation starts.
                Cef.GetGlobalCookieManager().SetCookieAsync(server.Url("/"), new Cookie { Name = "session", Value = "42" }).Wait();
                var navigation = new NavigateData { Url = server.Url("/form"), PostData = Encoding.UTF8.GetBytes("a=1&b=2") };
                navigation.Headers.Add("X-Test", "yes");
                navigation.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

                host.Browser.Navigate(navigation);
                // Hits compares the full path with its query, so the interception GET
                // ("/form?...") is not counted here; the one hit is the POST.
                Assert.True(Pump.Until(() => host.Browser.DocumentTitle == "posted" && server.Hits("/form") == 1));

                // Single also asserts that exactly one GET was made.
                var get = server.Requests.Single(r => r.Method == "GET");
                Assert.Equal("/form?" + RequestHandler.InterceptionPostParamKey + "=true", get.Path);
                var post = server.Requests.Single(r => r.Method == "POST");
                Assert.Equal("a=1&b=2", post.Body);
                Assert.Equal("yes", post.Headers["X-Test"]);
                // Contains, not Equal, because the Cookie header may carry other cookies besides
                // session=42.
                Assert.Contains("session=42", post.Headers["Cookie"]);
            }
        }

        [Fact]
        public void NavigationStartingMayCancelWithAMessageOrRedirect()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                server.Page("/instead", "<title>instead</title>");
                // Cancelling with an AbortMessage is expected to show the message as the page,
                // while cancelling after changing NavigationData.Url loads that URL in its place.
                host.Browser.NavigationStarting += (sender, args) =>
                {
                    if (args.NavigationData.Url.EndsWith("/blocked"))
                    {
                        args.Cancel = true;
                        args.AbortMessage = "Not <allowed>";
                    }
                    else if (args.NavigationData.Url.EndsWith("/moved"))
                    {
                        args.Cancel = true;
                        args.NavigationData.Url = server.Url("/instead");
                    }
                };

                host.Browser.Navigate(server.Url("/blocked"));
                // The angle brackets come back as text, so the message is shown as text and not
                // parsed as markup.
                Assert.Equal("Not <allowed>", host.Browser.GetDocumentTextAsync().Result);
                // Load waits for completion, which here is the completion of the redirected
                // /instead page.
                host.Load(server.Url("/moved"));

                Assert.Equal("instead", host.Browser.DocumentTitle);
                // Neither cancelled URL ever reaches the server.
                Assert.Equal(0, server.Hits("/blocked") + server.Hits("/moved"));
            }
        }

        /// <summary>
        /// The script setting differs between the two host names of the same server, and the
        /// control is expected to replace its ChromiumWebBrowser with one created under the other
        /// settings.
        /// </summary>
        [Fact]
        public void AUrlWithOtherScriptSettingsRecreatesTheBrowser()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                server.Page("/js", "<title>js</title><script>marker = 'ran';</script>");
                host.Load(server.Url("/js"));
                Assert.Equal("ran", host.Evaluate("marker"));
                // The first instance is kept so the assertion below can prove that a new one was
                // created.
                var first = host.Web;

                // JavaScript is allowed for 127.0.0.1 only (tests/App.config), not for localhost.
                host.Load($"http://localhost:{server.Port}/js");

                Assert.NotSame(first, host.Web);
                // The replacement has to be placed in the same host form as the one it replaces.
                Assert.Same(host.Form, host.Web.Parent);
                Assert.Equal(CefState.Disabled, host.Web.BrowserSettings.Javascript);
                Assert.Equal("js", host.Browser.DocumentTitle);
                // The page's script did not run in the new browser, so marker is not defined.
                Assert.Equal("undefined", host.Evaluate("typeof marker"));
            }
        }

        [Fact]
        public void FailedLoadsBackRefreshAndStop()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                server.Page("/one", "<title>one</title>");
                server.Page("/two", "<title>two</title>");
                INavigationFailedEventArgs failed = null;
                host.Browser.NavigationFailed += (sender, args) => failed = args;

                // Nothing is expected to listen on port 1; the ConnectionRefused assertion below
                // confirms that.
                host.Browser.Navigate("http://127.0.0.1:1/");
                Assert.True(Pump.Until(() => failed != null));
                Assert.Equal("http://127.0.0.1:1/", failed.Url);
                Assert.Equal((int)CefErrorCode.ConnectionRefused, failed.ErrorCode);

                host.Load(server.Url("/one"));
                // The failed load does not count as a history entry, so there is nothing to go
                // back to.
                Assert.False(host.Browser.CanGoBack);
                host.Load(server.Url("/two"));
                Assert.True(host.Browser.CanGoBack);
                host.Browser.Back();
                Assert.Equal(server.Url("/one"), host.Browser.LocationUrl);
                host.Browser.Refresh(true);
                // Three requests for /one: the first Load, the Back navigation and the Refresh.
                Assert.Equal(3, server.Hits("/one"));

                // This handler stops every navigation from the moment it starts.
                host.Browser.NavigationStarting += (sender, args) => host.Browser.Stop();
                host.Browser.Navigate(server.Url("/two"));
                // The single hit is the Load of /two made earlier, so the stopped navigation never
                // reached the server.
                Assert.Equal(1, server.Hits("/two"));
                Assert.False(host.Browser.Busy);
            }
        }

        [Fact]
        public void TitleAndFirstFaviconComeFromThePage()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                // The first link uses an absolute path and the second a relative one; only the
                // first is expected to be reported.
                server.Page("/icons", "<title>Icons &amp; more</title><link rel=\"shortcut icon\" href=\"/a.ico\"><link rel=icon href='b.png'>");
                server.Page("/plain", "<title>plain</title>");
                var icons = new List<string>();
                host.Browser.FaviconUrlChanged += (sender, args) => icons.Add(args.Url);

                host.Load(server.Url("/icons"));
                host.Load(server.Url("/plain"));

                // Exactly one entry: the first icon of /icons, and nothing for /plain, which
                // declares no icon.
                Assert.Equal(new[] { server.Url("/a.ico") }, icons);
                Assert.Equal("plain", host.Browser.DocumentTitle);
            }
        }

        [Fact]
        public void BasicAuthenticationUsesTheHostsCredentialsOrCancels()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("user:pa ss"));
                // Only the exact header built from "user:pa ss" gets the 200 page; the space in
                // the password checks that it is encoded intact.
                server.Routes["/secret"] = c =>
                {
                    if (c.Request.Headers["Authorization"] == expected)
                        PageServer.Reply(c, 200, "text/html", "<title>secret</title>");
                    else
                        PageServer.Reply(c, 401, "text/html", "<title>denied</title>", "WWW-Authenticate", "Basic realm=\"vault\"");
                };
                // The handler captures these variables, so changing them between loads changes
                // what it answers.
                string user = "user", realm = null;
                bool cancel = false;
                host.Browser.BasicAuthenticationRequested += (sender, args) =>
                {
                    realm = args.Realm;
                    args.User = user;
                    args.Password = new SecureString();
                    // The SecureString is filled one character at a time.
                    foreach (var c in "pa ss") args.Password.AppendChar(c);
                    args.Cancel = cancel;
                };

                host.Load(server.Url("/secret"));
                Assert.Equal("secret", host.Browser.DocumentTitle);
                Assert.Equal("vault", realm);
                // With an empty user name the request is not accepted, so the 401 page is what
                // remains.
                user = "";
                host.Load(server.Url("/secret"));
                Assert.Equal("denied", host.Browser.DocumentTitle);
                user = "user";
                // With Cancel set, the challenge is refused and the 401 page stays.
                cancel = true;
                host.Load(server.Url("/secret"));
                Assert.Equal("denied", host.Browser.DocumentTitle);
            }
        }

        [Fact]
        public void ResourceDownloadStartingMayCancelALoad()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                server.Page("/page", "<title>page</title>");
                var seen = new List<string>();
                // Every URL is recorded before deciding; only URLs containing "blocked" are
                // cancelled.
                host.Browser.ResourceDownloadStarting += (sender, args) =>
                {
                    seen.Add(args.Url);
                    args.Cancel = args.Url.Contains("blocked");
                };
                INavigationFailedEventArgs failed = null;
                host.Browser.NavigationFailed += (sender, args) => failed = args;

                // Not waited on; the following Load waits for /page, and by then the failure of
                // /blocked has been reported.
                host.Browser.Navigate(server.Url("/blocked"));
                host.Load(server.Url("/page"));

                Assert.Equal((int)CefErrorCode.Aborted, failed.ErrorCode);
                Assert.Equal(0, server.Hits("/blocked"));
                // The order shows that the event fired for the cancelled URL first and for /page
                // second, and for nothing else.
                Assert.Equal(new[] { server.Url("/blocked"), server.Url("/page") }, seen);
            }
        }
    }
}
