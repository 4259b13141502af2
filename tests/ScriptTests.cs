/*
 * Tests for script evaluation, document text, cookie mirroring between Chromium and the internal
 * cookie store, and fixed engine properties. The cookie test resets the CookieSynchronizer
 * singleton by reflection before use, raises tracing to Verbose to check that values are masked in
 * the log, and in its finally block restores tracing and copies the central store back to Chromium
 * so later tests start from the same cookies. Log reads go through ReadShared, which allows
 * reading while the logger still writes the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using CefSharp;
using com.sap.nw.nwbc.browser;
using com.sap.nw.nwbc.browser.chromium.util;
using com.sap.nw.nwbc.util.cookiestore;
using com.sap.nw.nwbc.util.trace;
using Xunit;

namespace BrowserCtrlTests
{
    public class ScriptTests
    {
        [Fact]
        public void ScriptsAreExecutedEvaluatedAndInvokedOnNamedObjects()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                // Defines a global function and an object whose method is invoked by name below.
                server.Page("/script", "<script>function add(a, b) { return a + b; } var calc = { mul: function (a, b) { return a * b; } };</script>");
                host.Load(server.Url("/script"));

                var added = host.Browser.EvaluateScript("add", new object[] { 2, "x" });
                Assert.True(added.Success);
                // 2 + "x" in JavaScript is string concatenation, giving "2x".
                Assert.Equal("2x", added.Result);
                // Here the script text is passed as the only argument, and the result shows it was
                // evaluated: 20 + 22 = 42.
                Assert.Equal(42, Convert.ToInt32(host.Browser.EvaluateScriptAsync("any", new object[] { "add(20, 22)" }).Result.Result));
                // Calling an undefined function throws in the page, reported as Success false.
                Assert.False(host.Browser.EvaluateScriptAsync("any", new object[] { "missing()" }).Result.Success);
                host.Browser.ExecuteScript("executed = add(1, 1)");
                // Convert.ToInt32 accepts whichever numeric type the script result arrives as.
                Assert.Equal(2, Convert.ToInt32(host.Evaluate("executed")));
                // The page defines "calc" and the call uses "CALC"; the result 6 × 7 = 42 shows
                // the name is matched regardless of case.
                Assert.Equal(42, Convert.ToInt32(host.Browser.InvokeJsObjectMethod("CALC", "mul", new object[] { 6, 7 }).Result));
                // An object that is not a name is refused without reaching the page.
                var refused = host.Browser.InvokeJsObjectMethod(new object(), "mul", new object[0]);
                Assert.False(refused.Success);
                Assert.Null(refused.Result);
                Assert.IsType<ScriptProxyObject>(host.Browser.JavascriptObject);
                // Each read of JavascriptObject returns a new proxy.
                Assert.NotSame(host.Browser.JavascriptObject, host.Browser.JavascriptObject);
            }
        }

        [Fact]
        public void DocumentTextIsThePagesTextWithoutMarkup()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                server.Page("/text", "<html><head><title>t</title></head><body><p>Hello</p>\n <b>world</b> &amp; more<script>var x = 'hidden';</script></body></html>");
                host.Load(server.Url("/text"));

                // Markup and script content are dropped, the newline and spaces collapse to single
                // spaces, and &amp; becomes &.
                Assert.Equal("Hello world & more", host.Browser.GetDocumentTextAsync().Result);
            }
        }

        [Fact]
        public void CookiesAreMirroredBothWaysFilteredAndDeletedAtTheSessionEnd()
        {
            // Every control's Dispose detaches the synchronizer for good; a new instance subscribes again.
            typeof(CookieSynchronizer).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // After the reset this creates a fresh instance, which subscribes again.
            var synchronizer = CookieSynchronizer.Instance;
            using (var server = new PageServer())
            using (var host = new Host())
            {
                const string Mirror = "http://mirror.test/";
                var store = CookieHandler.Instance.GetInternalCookieStore();
                store.Add(new Uri(Mirror), new System.Net.Cookie("kept", "1"), "", false);
                // Both cookies belong to the mirror host; the one with value "0" is filtered out
                // of the request string below.
                store.Add(new Uri(Mirror), new System.Net.Cookie("zero", "0"), "", false);
                server.Page("/echo", "<title>echo</title>");
                // One header carrying two cookies separated by a comma; only "fine" is expected to
                // be stored.
                server.Page("/set", "<title>set</title>", "Set-Cookie", "fine=1; Path=/, null=0; Path=/");
                // Verbose tracing is needed for TraceCookies to write to the log.
                LogInfrastructure.TraceLevel = System.Diagnostics.TraceLevel.Verbose;
                try
                {
                    Assert.Equal("kept=1;", synchronizer.GetCookieRequestString(Mirror));
                    host.Load(server.Url("/set"));
                    Assert.True(Pump.Until(() => store.GetAllCookies().Any(c => c.Cookie.Name == "fine")));
                    Assert.DoesNotContain(store.GetAllCookies(), c => c.Cookie.Name == "null");
                    // Mirrored back for its own host, the server's cookie is still sent and listed once.
                    host.Load(server.Url("/echo"));
                    // The lock matches the server thread that adds requests; exactly one "fine=1"
                    // shows the mirrored cookie was not sent twice.
                    lock (server.Requests) Assert.Single(Regex.Matches(server.Requests.Last().Headers["Cookie"], "fine=1"));
                    Assert.Single(Regex.Matches(synchronizer.GetCookieRequestString(server.Url("/")), "fine=1"));
                    synchronizer.TraceCookies(Mirror);
                    // The trace file name includes the process id.
                    var log = Path.Combine(LogInfrastructure.GetLogFolder(), "trace.#" + System.Diagnostics.Process.GetCurrentProcess().Id + ".log");
                    // Cookie values are written as *** in the trace, so the value 1 must not
                    // appear.
                    Assert.True(Pump.Until(() => ReadShared(log).Contains("TraceCookies: kept = ***")));
                    Assert.DoesNotContain("kept = 1", ReadShared(log));

                    CookieHandler.Instance.EndBrowserSession();
                    // Ending the browser session deletes the mirror host's cookies, leaving an
                    // empty request string.
                    Assert.Equal("", synchronizer.GetCookieRequestString(Mirror));
                }
                finally
                {
                    // Reset in finally so a failure does not leave later tests tracing verbosely.
                    LogInfrastructure.TraceLevel = System.Diagnostics.TraceLevel.Off;
                    // The later tests find Chromium's cookies as the central store has them.
                    synchronizer.SyncAllCookiesFromCentralStore();
                }
            }
        }

        private static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets the file be opened while the logger still holds it open for
            // writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void PlainPropertiesDescribeTheEngine()
        {
            using (var host = new Host())
            {
                // Only the setter is exercised; nothing below checks its effect.
                host.Browser.FontSize = com.sap.nw.nwbc.model.api.runtime.FontSize.Largest;

                Assert.Equal("Chromium", host.Browser.BrowserEngine);
                Assert.Equal("CEF: " + Cef.CefVersion + "; Chromium: " + Cef.ChromiumVersion, host.Browser.BrowserVersion);
                Assert.Null(host.Browser.ActiveX);
                Assert.Null(host.Browser.DebugTools);
                // The control exposes six search features.
                Assert.Equal(6, host.Browser.SearchFeatures.Count);
            }
        }
    }
}
