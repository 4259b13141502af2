using System.Windows.Forms;
using CefSharp;
using com.sap.nw.nwbc.browser.chromium;
using Xunit;

namespace BrowserCtrlTests
{
    public class InitTests
    {
        [Fact]
        public void FirstControlInitializesCefFromTheSettings()
        {
            using (var form = new Form())
            using (var browser = new ChromiumBrowserCtrl())
            {
                form.Controls.Add((Control)browser.Control);
                Assert.True(Cef.IsInitialized);
                var args = Cef.Settings.CefCommandLineArgs;
                Assert.Equal("1", args["ignore-certificate-errors"]);
                Assert.Equal("tls1.2", args["ssl-version-min"]);
                Assert.Equal("1", args["disable-gpu"]);
                Assert.Equal("de", args["lang"]);
                Assert.True(args.ContainsKey("disable-extensions"));
                Assert.False(args.ContainsKey("enable-per-monitor-dpi"));
                Assert.False(args.ContainsKey("ssl-version-max"));
            }
        }
    }
}
