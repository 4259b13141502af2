/*
 * Drives ChromiumBrowserCtrl through the test Host by feeding it keys, a raw wheel message, find
 * calls and mouse calls, then checks the events it raised and the state it keeps. The key tests
 * cover refresh, new window, menu release, zoom and developer tools. Registered shortcuts reach
 * RemoteInputGesture, and a handler that sets Handled keeps the key from the page. Further tests
 * trace zoom levels, find counts, tab-out direction, the DevTools form's lifetime and switching
 * the context menu off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Input;
using com.sap.nw.nwbc.browser.chromium;
using com.sap.nw.nwbc.browser.chromium.Handler;
using com.sap.nw.nwbc.model.api.runtime;
using Xunit;

namespace BrowserCtrlTests
{
    public class InputTests
    {
        [Fact]
        public void KeysRefreshOpenWindowsZoomShowDevToolsAndReleaseTheMenu()
        {
            using (var host = new Host())
            {
                int refresh = 0, newWindow = 0, menu = 0;
                host.Browser.UserRefresh += (sender, args) => refresh++;
                host.Browser.UserNewWindow += (sender, args) => newWindow++;
                host.Browser.MenuShortcut += (sender, args) => menu++;

                // F5 and Ctrl+R each count as a refresh and Ctrl+N as a new window. Releasing Alt
                // (Keys.Menu) and releasing F10 each raise MenuShortcut. Together these give the
                // 2, 1, 2 checked at the end.
                Assert.True(host.Key(Keys.F5));
                Assert.True(host.Key(Keys.Control | Keys.R));
                Assert.True(host.Key(Keys.Control | Keys.N));
                Assert.True(host.Key(Keys.Menu, up: true));
                Assert.True(host.Key(Keys.F10, up: true));
                // Zoom moves in steps of 10 around 100: minus gives 90, two pluses give 110, and
                // Ctrl+0 resets it to 100.
                Assert.True(host.Key(Keys.Control | Keys.OemMinus));
                Assert.Equal(90, host.Browser.OpticalZoom);
                Assert.True(host.Key(Keys.Control | Keys.Oemplus));
                Assert.True(host.Key(Keys.Control | Keys.Oemplus));
                Assert.Equal(110, host.Browser.OpticalZoom);
                Assert.True(host.Key(Keys.Control | Keys.D0));
                Assert.Equal(100, host.Browser.OpticalZoom);
                Assert.True(host.Key(Keys.F12));

                Assert.Equal(new[] { 2, 1, 2 }, new[] { refresh, newWindow, menu });
                Assert.True(host.Browser.DisplayDeveloperTools);
                // Closes the tools again. The developer-tools test finds the form by title with
                // SingleOrDefault, which throws when two such forms are open.
                host.Browser.DisplayDeveloperTools = false;
            }
        }

        [Fact]
        public void RegisteredShortcutsRaiseRemoteInputGestureAndHandledKeepsTheKeyFromThePage()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                server.Page("/keys", "<script>keys = []; onkeydown = function (e) { keys.push(e.keyCode); };</script>");
                host.Load(server.Url("/keys"));
                host.Browser.SetRegisteredShortCuts(new List<KeyGesture> { new KeyGesture(Key.S, ModifierKeys.Control), new KeyGesture(Key.F3, ModifierKeys.None) });
                var gestures = new List<KeyGesture>();
                host.Browser.RemoteInputGesture += (sender, args) =>
                {
                    gestures.Add(args.InputGesture);
                    args.Handled = args.InputGesture.Key == Key.S;
                };

                // Ctrl+S is registered and handled, so it returns true and never reaches the page.
                // F3 is registered but left unhandled, and Ctrl+Q is not registered, so both
                // return false. The page records them as keyCodes 114 and 81.
                Assert.True(host.Key(Keys.Control | Keys.S));
                Assert.False(host.Key(Keys.F3));
                Assert.False(host.Key(Keys.Control | Keys.Q));

                Assert.Equal(new[] { Key.S, Key.F3 }, gestures.Select(g => g.Key).ToArray());
                Assert.Equal(ModifierKeys.Control, gestures[0].Modifiers);
                Assert.Equal("114,81", host.Evaluate("keys.join(',')"));
            }
        }

        [Fact]
        public void OpticalZoomUsesChromiumLevelsAndTheShiftWheelSteps()
        {
            using (var host = new Host())
            {
                host.Browser.OpticalZoom = 144;
                // Chromium zoom levels are powers of 1.2: 1.2 squared is 1.44, so 144 percent is
                // level 2, and reading the property back gives 144 again.
                Assert.Equal(2, host.Web.GetZoomLevelAsync().Result, 6);
                Assert.Equal(144, host.Browser.OpticalZoom);

                var hook = typeof(ChromiumBrowserCtrl).GetField("_messageHook", BindingFlags.NonPublic | BindingFlags.Instance);
                // Wheel messages are sent only after the control's private _messageHook field has
                // been set.
                Assert.True(Pump.Until(() => hook.GetValue(host.Browser) != null));
                Wheel(host, 120);
                // From 144, one wheel step up lands on 175, and one step down from there lands on
                // 150. The steps therefore follow a list of levels, not a fixed increment.
                Assert.Equal(175, host.Browser.OpticalZoom);
                Wheel(host, -120);
                Assert.Equal(150, host.Browser.OpticalZoom);
            }
        }

        /// <summary>
        /// For delta 120 the wParam is 0x00780008. For -120 the shift gives a negative value whose
        /// high word reads -120.
        /// </summary>
        private static void Wheel(Host host, int delta)
        {
            // WM_MOUSEWHEEL: the delta in the high word, the key flags (0x0008) in the low word.
            host.Call("WndProc", Message.Create(host.Widget.Handle, 0x020A, (IntPtr)((delta << 16) | 0x0008), IntPtr.Zero));
        }

        [Fact]
        public void FindCountsMatchesAndMovesTheActiveOne()
        {
            using (var server = new PageServer())
            using (var host = new Host())
            {
                server.Page("/find", "<title>one</title><body>one two One one</body>");
                host.Load(server.Url("/find"));
                var results = new List<string>();
                // The SelectionChanged handler appends "/active" to the newest entry, so it relies
                // on MatchCountChanged coming first for each search; each entry then reads
                // count/active.
                host.Browser.MatchCountChanged += (sender, args) => results.Add(args.MatchCount.ToString());
                host.Browser.SelectionChanged += (sender, args) => results[results.Count - 1] += "/" + args.ActiveMatch;
                var none = new List<MatchOptions>();

                host.Browser.Find("one", none, true);
                host.Browser.Find("one", none, true);
                host.Browser.Find("one", none, false);
                host.Browser.Find("one", none, false);
                host.Browser.Find("One", new List<MatchOptions> { MatchOptions.CaseSensitive }, true);
                host.Browser.Find("one", none, true);
                host.Browser.Find("one", none, true);
                host.Browser.StopFinding();
                host.Browser.Find("one", none, true);
                host.Browser.Find("three", none, true);

                // The body has three case-insensitive matches. They step forward to 1 and 2, back
                // to 1, then back again, wrapping to 3. Case-sensitive "One" has a single match.
                // Switching back to "one", and searching again after StopFinding, both start at 1.
                // "three" gives 0/0.
                Assert.Equal(new[] { "3/1", "3/2", "3/1", "3/3", "1/1", "3/1", "3/2", "3/1", "0/0" }, results);
                Assert.True(host.Browser.DisplaySearchBar);
                Assert.Contains(SearchFeatures.CaseSensitive, host.Browser.SearchFeatures);
            }
        }

        [Fact]
        public void TabLeavesThePageInItsDirection()
        {
            using (var host = new Host())
            {
                var directions = new List<bool>();
                host.Browser.UserTabOut += (sender, args) => directions.Add(args.Forward);

                host.Key(Keys.Tab);
                host.Key(Keys.Shift | Keys.Tab);

                Assert.Equal(new[] { true, false }, directions);
            }
        }

        [Fact]
        public void DeveloperToolsOpenCloseAndResetWhenClosedByHand()
        {
            using (var host = new Host())
            {
                Func<Form> devTools = () => Application.OpenForms.Cast<Form>().SingleOrDefault(f => f.Text == "DevTools");

                host.Browser.DisplayDeveloperTools = true;
                var first = devTools();
                Assert.NotNull(first);
                host.Browser.DisplayDeveloperTools = false;
                // Turning the property off disposes the form it opened.
                Assert.True(first.IsDisposed);

                host.Browser.DisplayDeveloperTools = true;
                devTools().Close();
                // Closing the form by hand sets the property back to false without disposing the
                // browser.
                Assert.False(host.Browser.DisplayDeveloperTools);
                Assert.Null(devTools());
                Assert.False(host.Web.IsDisposed);
            }
        }

        [Fact]
        public void TheMenuHandlerSuppressesThePagesContextMenuWhileHandlingIsOff()
        {
            using (var host = new Host())
            {
                var rightClick = new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0);

                host.Call("OnMouseDown", rightClick);
                // With menu handling on, a right click gives the widget a five-item
                // ContextMenuStrip. After StartContextMenuHandling(false), the same click leaves
                // it with none.
                Assert.Equal(5, host.Widget.ContextMenuStrip.Items.Count);
                ((MenuHandler)host.Web.MenuHandler).StartContextMenuHandling(false);
                host.Call("OnMouseDown", rightClick);

                Assert.Null(host.Widget.ContextMenuStrip);
            }
        }
    }
}
