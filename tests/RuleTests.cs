/*
 * Tests for the rule-based parts of the control: the response filter that injects a script tag,
 * the request handler's choice of filter, same-origin and cross-site checks, per-host security
 * settings, download naming and execution, the keyboard handler and zoom steps. Most tests call
 * these classes directly without a page load; only the request-handler and zoom tests need a Host.
 * The Filter helper stands in for Chromium, feeding the filter chunk by chunk through a fixed-size
 * output buffer and joining everything it writes. Expected strings fix the exact shape of the
 * injected tag, including attribute order and where a nonce goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Input;
using CefSharp;
using com.sap.nw.nwbc.browser;
using com.sap.nw.nwbc.browser.chromium.Filters;
using com.sap.nw.nwbc.browser.chromium.Handler;
using com.sap.nw.nwbc.browser.chromium.util;
using Xunit;

namespace BrowserCtrlTests
{
    public class RuleTests
    {
        /// <summary>
        /// The tag the filter is expected to emit when no nonce is given; with a nonce, the nonce
        /// attribute comes before src.
        /// </summary>
        private const string Tag = "<script src=\"res://x/a.js\" type=\"text/javascript\"></script>";

        /// <summary>Feeds the chunks to the filter as Chromium does, with an output buffer of the given size.</summary>
        private static string Filter(IResponseFilter filter, int bufferSize, params object[] chunks)
        {
            // InitFilter is called once before the first Filter call, the order the filter
            // expects.
            filter.InitFilter();
            var output = new MemoryStream();
            // A small buffer, such as the 7 bytes used below, forces the NeedMoreData loop, so the
            // filter has to hold back output across calls.
            var buffer = new byte[bufferSize];
            foreach (var chunk in chunks)
            {
                // A chunk is either raw bytes, which allows splitting a character, or a string
                // encoded as UTF-8.
                var dataIn = new MemoryStream(chunk as byte[] ?? Encoding.UTF8.GetBytes((string)chunk));
                FilterStatus status;
                do
                {
                    // Each call writes into a writable stream over the same buffer, and only the
                    // reported written bytes are copied out.
                    status = filter.Filter(dataIn, out long read, new MemoryStream(buffer, true), out long written);
                    output.Write(buffer, 0, (int)written);
                    // Repeated calls for the same chunk pass no input, so the filter has to drain
                    // what it already holds.
                    dataIn = null;
                }
                while (status == FilterStatus.NeedMoreData);
            }
            // Decoding once at the end lets bytes of one character written in different calls join
            // again.
            return Encoding.UTF8.GetString(output.ToArray());
        }

        /// <summary>
        /// The rows cover a page with a head, one with attributes on the html tag and no head, one
        /// with only a doctype, and bare body content; a head is created where none exists.
        /// </summary>
        [Theory]
        [InlineData("<html><head><title>t</title></head></html>", "<html><head>" + Tag + "<title>t</title></head></html>")]
        [InlineData("<html lang=\"en\"><body>b</body></html>", "<html lang=\"en\"><head>" + Tag + "</head><body>b</body></html>")]
        [InlineData("<!DOCTYPE html><body>b</body>", "<!DOCTYPE html><head>" + Tag + "</head><body>b</body>")]
        [InlineData("<body>b</body>", "<head>" + Tag + "</head><body>b</body>")]
        public void TheFilterInjectsOneScriptTag(string page, string expected)
        {
            Assert.Equal(expected, Filter(new InjectInlineScriptResponseFilter("res://x/a.js", null), 4096, page));
            // A null and an empty nonce give the same tag without a nonce attribute; the 7-byte
            // buffer checks that output split across calls stays identical.
            Assert.Equal(expected, Filter(new InjectInlineScriptResponseFilter("res://x/a.js", ""), 7, page));
        }

        [Fact]
        public void TheFilterInjectsOnlyIntoTheFirstChunkAndCarriesTheNonce()
        {
            // The empty first chunk yields nothing, the first "<head>" gets the tag with the
            // nonce, and the second "<head>" passes unchanged.
            var result = Filter(new InjectInlineScriptResponseFilter("res://x/a.js", "n1"), 4096, "", "<head>", "<head>");

            Assert.Equal("<head><script nonce=\"n1\" src=\"res://x/a.js\" type=\"text/javascript\"></script><head>", result);

            // A character split across two chunks stays whole.
            var page = Encoding.UTF8.GetBytes("<head>\u00e4</head>");
            // The first 7 bytes are the six of "<head>" plus the first of the two UTF-8 bytes of
            // ä, so the character is split between the chunks.
            result = Filter(new InjectInlineScriptResponseFilter("res://x/a.js", null), 4096, page.Take(7).ToArray(), page.Skip(7).ToArray());
            Assert.Equal("<head>" + Tag + "\u00e4</head>", result);
        }

        [Fact]
        public void TheRequestHandlerFiltersHtmlWhileAnExternalIsSetWithTheCspNonce()
        {
            using (var host = new Host())
            {
                var handler = new RequestHandler();
                var request = new CefSharp.Request { Url = "http://127.0.0.1/" };
                var html = new Response { MimeType = "text/html" };
                html.ResponseHeaders["Content-Security-Policy"] = "default-src 'self'; script-src 'nonce-abc'";
                // Builds the filter for a response the way Chromium asks for it, using the real
                // browser and frame of the host.
                Func<Response, IResponseFilter> filterFor = response => handler.GetResourceResponseFilter(host.Web, host.Web.GetBrowser(), host.Web.GetMainFrame(), request, response);

                // Without BeforeInjectExternal set, no filter is returned even for HTML.
                Assert.Null(filterFor(html));
                handler.BeforeInjectExternal = () => new External();
                // With it set, a CSS response still gets no filter; only HTML does.
                Assert.Null(filterFor(new Response { MimeType = "text/css" }));
                // The nonce "abc" is taken from the script-src part of the response's
                // Content-Security-Policy header.
                Assert.Contains("<script nonce=\"abc\" src=\"" + RequestHandler.WindowExternalScriptUrl + "\"", Filter(filterFor(html), 4096, "<head>"));
            }
        }

        [Theory]
        [InlineData("http://a.example.com/x", "https://b.example.com:8443/y", 2, true)]
        [InlineData("http://a.b.example.com/", "http://c.b.example.com/", 3, true)]
        [InlineData("http://a.b.example.com/", "http://c.d.example.com/", 3, false)]
        [InlineData("http://example.com/", "http://example.org/", 2, false)]
        [InlineData("http://127.0.0.1:1/", "http://127.0.0.1:2/", 2, true)]
        [InlineData("http://127.1.0.1/", "http://127.2.0.1/", 2, false)]
        [InlineData("http://intranet/", "http://portal/", 2, false)]
        [InlineData("relative/url", "http://example.com/", 2, false)]
        public void SameOriginComparesTheLastDomainLevels(string main, string subFrame, int level, bool expected)
        {
            Assert.Equal(expected, SecuritySettings.IsSameOrigin(main, subFrame, level));
        }

        /// <summary>
        /// A subdomain of the same domain with another scheme is not cross-site, while another port
        /// on the same host is, and an unparsable source URL gives false.
        /// </summary>
        [Theory]
        [InlineData("http://example.com/", "https://www.example.com/", false)]
        [InlineData("http://example.com/", "http://other.com/", true)]
        [InlineData("http://example.com:1/", "http://example.com:2/", true)]
        [InlineData("not a url", "http://other.com/", false)]
        public void CrossSiteNavigationLeavesTheDomain(string from, string to, bool expected)
        {
            Assert.Equal(expected, SecuritySettings.Instance.IsCrossSiteNavigation(from, to));
        }

        [Fact]
        public void ASettingThatIsOffEnablesOnlyAllowListedHosts()
        {
            // For a setting that is off, the allow-list enables the listed host and its
            // subdomains; any other host or an unparsable URL stays Disabled.
            var off = new SecuritySettingState(SecuritySettingType.Images, CefState.False) { Whitelist = new[] { "example.com" } };
            var on = new SecuritySettingState(SecuritySettingType.Images, CefState.True);

            Assert.Equal(CefState.Enabled, off.GetStateForUrl("http://www.example.com/a"));
            Assert.Equal(CefState.Disabled, off.GetStateForUrl("http://example.org/"));
            Assert.Equal(CefState.Disabled, off.GetStateForUrl("no url"));
            // A setting that is on is Enabled without an allow-list.
            Assert.Equal(CefState.Enabled, on.GetStateForUrl("http://example.org/"));
        }

        [Fact]
        public void DownloadsGetANumberBeforeTheExtensionAndOnlyListedTypesRun()
        {
            // Init runs first so that names are checked in the configured download folder that
            // Seed created.
            DownloadManager.Instance.Init();
            // A fresh GUID name keeps files left over from earlier runs from clashing.
            var name = Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(Seed.DownloadFolder, name + ".pdf"), "");
            File.WriteAllText(Path.Combine(Seed.DownloadFolder, name + " (1).pdf"), "");

            // With name.pdf and name (1).pdf present, the next free number is 2, placed before the
            // extension.
            Assert.Equal(name + " (2).pdf", DownloadManager.Instance.CheckAndAddFileNamePrefix(name + ".pdf"));
            // A name with no existing file is returned unchanged.
            Assert.Equal(name + ".txt", DownloadManager.Instance.CheckAndAddFileNamePrefix(name + ".txt"));
            // The extension check ignores case, and a name without an extension cannot run.
            Assert.True(DownloadManager.IsExecutionEnabled(new BrowserDownloadItem { FileName = "run.CMD" }));
            Assert.False(DownloadManager.IsExecutionEnabled(new BrowserDownloadItem { FileName = "run.txt" }));
            Assert.False(DownloadManager.IsExecutionEnabled(new BrowserDownloadItem { FileName = "run" }));
            // For a completed item the extension of FullPath decides, even though FileName ends in
            // .txt.
            Assert.True(DownloadManager.IsExecutionEnabled(new BrowserDownloadItem { FileName = "run.txt", FullPath = "/d/run.cmd", IsComplete = true }));
        }

        [Fact]
        public void KeyboardHandlerPassesOnlyGesturesItDoesNotHandleItself()
        {
            var handler = new KeyboardHandler();
            var raised = new List<string>();
            handler.UserZoomLevelChange = direction => raised.Add("zoom " + direction);
            handler.UserSysKeyUp = () => raised.Add("menu");
            // Returning true tells the handler that the host consumed the gesture.
            handler.OnKeyGesture = gesture => { raised.Add(gesture.Modifiers + " " + gesture.Key); return true; };
            // Sends a raw key-down with the given modifiers, not as a system key.
            Func<int, CefEventFlags, bool> down = (key, flags) => handler.OnKeyEvent(null, null, KeyType.RawKeyDown, key, 0, flags, false);
            bool shortcut = false;

            Assert.True(down(0xBD, CefEventFlags.ControlDown | CefEventFlags.ShiftDown));
            Assert.True(down(0x79, CefEventFlags.None));
            Assert.True(down(0x12, CefEventFlags.AltDown));
            Assert.False(down(0x41, CefEventFlags.None));
            Assert.False(down(0x11, CefEventFlags.ControlDown));
            Assert.True(down(0x72, CefEventFlags.None));
            Assert.True(handler.OnKeyEvent(null, null, KeyType.RawKeyDown, 0xBB, 0, CefEventFlags.ControlDown, false));
            Assert.False(handler.OnKeyEvent(null, null, KeyType.KeyUp, 0xBB, 0, CefEventFlags.ControlDown, false));
            // The final argument is CefSharp's isSystemKey flag; only the system-key release is
            // consumed.
            Assert.False(handler.OnPreKeyEvent(null, null, KeyType.KeyUp, 0x12, 0, CefEventFlags.None, false, ref shortcut));
            Assert.True(handler.OnPreKeyEvent(null, null, KeyType.KeyUp, 0x12, 0, CefEventFlags.None, true, ref shortcut));

            // Seven calls returned true but only four entries were raised, in call order, so some
            // keys were consumed by the handler itself without calling any hook.
            Assert.Equal(new[] { "Control, Shift OemMinus", "None F3", "zoom Up", "menu" }, raised);
        }

        [Fact]
        public void ZoomStepsStopAtTheirBoundsAndFollowTheSetZoom()
        {
            using (var host = new Host())
            {
                // Sends Ctrl plus the key through the widget's OnKeyDown and returns the zoom that
                // follows.
                Func<Keys, int> press = key => { host.Key(Keys.Control | key); return host.Browser.OpticalZoom; };
                // Twelve steps are enough to reach the upper bound from the start value, and
                // twenty to reach the lower one.
                for (int i = 0; i < 12; i++) press(Keys.Oemplus);
                Assert.Equal(400, host.Browser.OpticalZoom);
                for (int i = 0; i < 20; i++) press(Keys.OemMinus);
                Assert.Equal(25, host.Browser.OpticalZoom);

                host.Browser.OpticalZoom = 95;
                // 95 is not one of the steps, and zooming in goes to the next step above it, 110,
                // not to 95 plus a fixed increment.
                Assert.Equal(110, press(Keys.Oemplus));
                host.Browser.OpticalZoom = 600;
                // A zoom above the top bound is kept on zoom in and drops to 300 on zoom out.
                Assert.Equal(600, press(Keys.Oemplus));
                Assert.Equal(300, press(Keys.OemMinus));
            }
        }
    }
}
