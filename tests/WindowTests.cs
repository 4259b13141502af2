/*
 * Exercises a browser control hosted in a window through xunit tests. Each test starts a local
 * page server and one or more hosts, then wires handlers onto the control's events. It then drives
 * navigation or script and checks what the handlers recorded, along with server hits, titles,
 * disposal and files on disk. Handlers are attached before the navigation or script that should
 * fire them. Some checks poll with Pump.Until, while others read state right after the triggering
 * call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.sap.nw.nwbc.browser;
using com.sap.nw.nwbc.httpruntime.windowexternal.chrome;
using com.sap.nw.nwbc.model.api.runtime;
using Xunit;

namespace BrowserCtrlTests
{
    /// <summary>
    /// Script-visible object handed to the browser with SetExternal. It logs each Greet call as the
    /// name followed by the count, so Greet('page', 2) logs "page2".
    /// </summary>
    public class External : WindowExternalAbstract
    {
        /// <summary>
        /// Filled in call order and compared against an exact array, so a second Greet call during
        /// the load would fail the check.
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        /// <summary>
        /// The reply is built from name alone; times only shows up in the logged entry.
        /// </summary>
        public string Greet(string name, int times)
        {
            Calls.Add(name + times);
            return "hi " + name;
        }
    }

    public class WindowTests
    {
        [Fact]
        public void PagesReachTheHostsWindowExternalThroughTheInjectedScript()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                server.Page("/ext", "<html><head><title>ext</title></head><body><script>result = window.external.Greet('page', 2);</script></body></html>",
                    "Content-Security-Policy", "script-src 'nonce-r4nd0m'");
                host.Load(server.Url("/ext"));
                // The first load happens without an external object, and the test expects result
                // to still be undefined afterwards.
                Assert.Equal("undefined", host.Evaluate("typeof result"));

                var external = new External();
                object sender = null;
                IWebResourceEventArgs available = null;
                // Records the sender and args so the test can check that they name this browser
                // and the loaded URL.
                host.Browser.ScriptObjectAvailable += (s, args) => { sender = s; available = args; };
                // The object is set before the second load, and the assertions below expect that
                // page's script to reach it even though the response carries a
                // Content-Security-Policy header.
                host.Browser.SetExternal(external);
                host.Load(server.Url("/ext"));

                Assert.Equal("ext", host.Browser.DocumentTitle);
                Assert.Equal(new[] { "page2" }, external.Calls);
                Assert.Equal("hi page", host.Evaluate("result"));
                Assert.Same(host.Browser, sender);
                Assert.Equal(server.Url("/ext"), available.Url);
            }
        }

        [Fact]
        public void WindowOpenAsksTheHostAndTheOpenerWaitsForItsPopups()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                server.Page("/opener", "<title>opener</title>");
                server.Page("/popup", "<title>popup</title>");
                var popups = new List<Host>();
                var requested = new List<string>();
                host.Browser.NewWindowRequested += (sender, args) =>
                {
                    requested.Add(args.Url);
                    // Any URL ending in /refused is cancelled, and the zero hit count below checks
                    // that a cancelled popup never requests its page.
                    args.Cancel = args.Url.EndsWith("/refused");
                    if (!args.Cancel)
                    {
                        popups.Add(new Host());
                        args.NewWebBrowserCtrl = popups.Last().Browser;
                    }
                };
                host.Load(server.Url("/opener"));

                // Of the four opens, the mailto one raises no request and '/refused' is cancelled.
                // The relative 'popup' resolves against /opener to /popup, which gives three
                // requests and two popups.
                host.Browser.ExecuteScript("open('/popup'); open('mailto:someone@example.com'); open('/refused'); window.open('popup');");

                Assert.Equal(new[] { server.Url("/popup"), server.Url("/refused"), server.Url("/popup") }, requested);
                Assert.Equal(0, server.Hits("/refused"));
                Assert.Equal(2, popups.Count);
                // Popups load asynchronously, so their titles are polled until both read popup.
                Assert.True(Pump.Until(() => popups.All(p => p.Browser.DocumentTitle == "popup")));
                Assert.True(popups[0].Web.GetBrowser().IsPopup);
                Assert.False(host.Web.GetBrowser().IsPopup);

                // Disposing the opener's control leaves its web view alive while a popup remains;
                // host.Web reports disposed only after the last popup is disposed.
                host.Browser.Dispose();
                popups[0].Dispose();
                Assert.False(host.Web.IsDisposed);
                popups[1].Dispose();
                Assert.True(host.Web.IsDisposed);
            }
        }

        [Fact]
        public void ClosingLetsTheHostKeepThePageAndTryLeavePageReportsCompletion()
        {
            using (var server = new PageServer())
            using (var kept = new Host())
            using (var closed = new Host())
            using (var leaving = new Host())
            {
                server.Page("/close", "<title>close</title><script>window.close();</script>");
                int closing = 0;
                // kept cancels Closing, so its page survives window.close(). closed lets the close
                // proceed, and its web view ends up disposed. Both handlers count, so closing
                // reaches 2.
                kept.Browser.Closing += (sender, args) => { closing++; args.Cancel = true; };
                closed.Browser.Closing += (sender, args) => closing++;
                bool? completed = null;

                kept.Load(server.Url("/close"));
                closed.Browser.Navigate(server.Url("/close"));
                // leaving has loaded no page, and its callback argument is expected to become
                // true.
                leaving.Browser.TryLeavePage(done => completed = done);

                Assert.True(Pump.Until(() => closed.Web.IsDisposed));
                Assert.Equal(2, closing);
                Assert.False(kept.Web.GetBrowser().IsDisposed);
                Assert.True(Pump.Until(() => completed == true));
            }
        }

        [Fact]
        public void DownloadsGetUniqueNamesAndTheHostMayRenameOrCancel()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                // A fresh name per run keeps these files from clashing with others in the shared
                // download folder.
                var name = Guid.NewGuid().ToString("N");
                server.Page("/page", "<title>page</title>");
                // Serves 100 bytes as an attachment whose filename comes from the n query value.
                server.Routes["/file"] = c => PageServer.Reply(c, 200, "text/plain", new string('x', 100),
                    "Content-Disposition", "attachment; filename=\"" + c.Request.QueryString["n"] + "\"");
                // Pre-creating name.txt makes the first download receive the unique name "name
                // (1).txt".
                File.WriteAllText(Path.Combine(Seed.DownloadFolder, name + ".txt"), "old");
                var started = new List<BrowserDownloadItem>();
                var updated = new List<BrowserDownloadItem>();
                host.Browser.BeforeDownloadStarted += (sender, args) =>
                {
                    started.Add(args.Item);
                    // Setting FileName here changes where the file is saved, as the File.Exists
                    // check below confirms.
                    if (args.Item.FileName.StartsWith("rename"))
                    {
                        args.Item.FileName = name + "-renamed.txt";
                    }
                };
                host.Browser.DownloadItemUpdated += (sender, args) =>
                {
                    updated.Add(args.Item);
                    // The |= keeps a cancellation once it is set; updates for cancel- files
                    // request it.
                    args.Item.IsCancelled |= args.Item.FileName.StartsWith("cancel");
                };

                host.Browser.Navigate(server.Url("/file?n=" + name + ".txt"));
                host.Browser.Navigate(server.Url("/file?n=rename.txt"));
                host.Browser.Navigate(server.Url("/file?n=cancel-" + name + ".txt"));
                // The .cmd download raises neither download event, yet the asserts below expect
                // the file on disk.
                host.Browser.Navigate(server.Url("/file?n=" + name + ".cmd"));

                Assert.Equal(new[] { name + " (1).txt", name + "-renamed.txt", "cancel-" + name + ".txt" }, started.Select(i => i.FileName));
                Assert.Equal(100, new FileInfo(Path.Combine(Seed.DownloadFolder, name + " (1).txt")).Length);
                Assert.True(File.Exists(Path.Combine(Seed.DownloadFolder, name + "-renamed.txt")));
                Assert.False(File.Exists(Path.Combine(Seed.DownloadFolder, "cancel-" + name + ".txt")));
                Assert.True(updated.Last().IsCancelled);
                // The first completed update for the uniquely named file must report all 100 bytes
                // received.
                Assert.True(updated.First(i => i.FileName == name + " (1).txt" && i.IsComplete).ReceivedBytes == 100);
                Assert.DoesNotContain(updated, i => i.FileName.EndsWith(".cmd"));
                Assert.True(File.Exists(Path.Combine(Seed.DownloadFolder, name + ".cmd")));

                // A download opened in a popup leaves it empty: the popup closes.
                Host popup = null;
                // Each opened window gets a new Host, which is kept in popup for the checks below.
                host.Browser.NewWindowRequested += (sender, args) => args.NewWebBrowserCtrl = (popup = new Host()).Browser;
                host.Load(server.Url("/page"));
                host.Browser.ExecuteScript("open('/file?n=" + name + "-popup.txt')");
                Assert.True(popup.Web.IsDisposed);
                // The popup's Form is disposed here by the test, after its web view has been seen
                // disposed.
                popup.Form.Dispose();
            }
        }
    }
}
