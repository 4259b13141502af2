/*
 * Checks the process-wide Chromium setup. The first Host must leave Cef initialized with a fixed
 * set of command-line switches, custom schemes, a per-process log file, an existing cache folder,
 * the seed download folder and the store's cookies. Settings.Init must refuse a libcef.dll whose
 * file version is wrong or absent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CefSharp;
using com.sap.nw.nwbc.browser.chromium.util;
using Xunit;

namespace BrowserCtrlTests
{
    public class InitTests
    {
        [Fact]
        public void FirstControlInitializesCefFromTheSettingsAndCopiesTheStoresCookies()
        {
            using (new Host())
            {
                Assert.True(Cef.IsInitialized);
                var settings = Cef.Settings;
                var args = settings.CefCommandLineArgs;
                Assert.Equal("1", args["ignore-certificate-errors"]);
                Assert.Equal("tls1.2", args["ssl-version-min"]);
                Assert.Equal("1", args["disable-gpu"]);
                Assert.Equal("1", args["disable-gpu-compositing"]);
                Assert.Equal("de", args["lang"]);
                Assert.Equal("", args["disable-extensions"]);
                // Six switches in all, so adding or dropping one fails here. disable-extensions is
                // a bare switch, which is why its value is empty.
                Assert.Equal(6, args.Count);
                Assert.Equal(new[] { "res", "http", "https" }, settings.CefCustomSchemes.Select(s => s.SchemeName));
                Assert.EndsWith("CEF.#" + Process.GetCurrentProcess().Id + ".log", settings.LogFile);
                Assert.Equal(LogSeverity.Disable, settings.LogSeverity);
                Assert.True(Directory.Exists(settings.CachePath));
                Assert.Equal(Seed.DownloadFolder, Settings.DefaultDownloadPath);
                var seeded = Cef.GetGlobalCookieManager().VisitUrlCookiesAsync("http://seed.test/", true).Result;
                Assert.Equal("yes", seeded.Single(c => c.Name == "seeded").Value);
            }
        }

        [Fact]
        public void AMissingOrOtherLibcefVersionStopsSettingsInit()
        {
            var libcef = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "cef", "libcef.dll");
            var kept = libcef + ".kept";
            File.Copy(libcef, kept, true);
            try
            {
                // Overwriting libcef.dll with the test assembly gives it a file version that the
                // message quotes as '1.0.0'. With the file deleted, the quoted version is empty.
                // The finally block restores the kept copy so later tests can still load Chromium.
                File.Copy(typeof(InitTests).Assembly.Location, libcef, true);
                Assert.Contains("'1.0.0'", Assert.Throws<CefWrongFileVersionException>(() => Settings.Init()).Message);
                File.Delete(libcef);
                Assert.Contains("''", Assert.Throws<CefWrongFileVersionException>(() => Settings.Init()).Message);
            }
            finally
            {
                File.Copy(kept, libcef, true);
                File.Delete(kept);
            }
        }
    }
}
