/*
 * Configures and starts CEF. Init registers a SchemeHandlerFactory for each of res, http and
 * https, maps the trace level to a CEF log severity, turns configuration values into Chromium
 * command-line switches, and sets the download and cache paths. All of this is written to the
 * trace as one block. Cef.Initialize runs only if libcef.dll in the cef subfolder reports exactly
 * the CEF version the wrapper expects; otherwise an exception is thrown. After a successful start,
 * every cookie is deleted each time a browser session ends.
 */
using CefSharp;
using CefSharp.WinForms;
using com.sap.nw.nwbc.browser.chromium.Handler;
using com.sap.nw.nwbc.config;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.cache;
using com.sap.nw.nwbc.util.cookiestore;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util.trace.ambit;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Text;

namespace com.sap.nw.nwbc.browser.chromium.util
{
    public static class Settings
    {
        /// <summary>
        /// Folder where all downloads are stored
        /// </summary>
        private static string _downloadPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + @"\Downloads";

        /// <summary>
        /// Returns default path where all downloads are stored.
        /// Used if no user dependent value is spezified in the config.
        /// </summary>
        public static string DefaultDownloadPath { get { return _downloadPath; } }
        /// <summary>
        /// Set from configuration near the end of Init; false until Init has run.
        /// </summary>
        internal static bool TraceResponseFilter { get; private set; }

        public static Action<bool> DownloadBarVisibleChanged;

        #region public functions
        /// <summary>
        /// The settings object is filled completely before Cef.Initialize reads it. The version
        /// check runs last, so the trace block is written even when startup then fails.
        /// </summary>
        public static void Init()
        {
            string currentRunningDirectory = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            // CEF binaries are expected in a cef folder below the application base directory; both
            // the subprocess path and libcef.dll are resolved against it.
            string cefInstallDirectory = Path.Combine(currentRunningDirectory, "cef");

            var settings = new CefSharp.WinForms.CefSettings();

            // Each scheme gets its own SchemeHandlerFactory instance, so requests on res, http and
            // https all go through the custom handler.
            CefCustomScheme res = new CefCustomScheme()
            {
                SchemeName = "res",
                SchemeHandlerFactory = new SchemeHandlerFactory()
            };

            CefCustomScheme http = new CefCustomScheme()
            {
                SchemeName = "http",
                SchemeHandlerFactory = new SchemeHandlerFactory()
            };

            CefCustomScheme https = new CefCustomScheme()
            {
                SchemeName = "https",
                SchemeHandlerFactory = new SchemeHandlerFactory()
            };

            settings.RegisterScheme(res);
            settings.RegisterScheme(http);
            settings.RegisterScheme(https);
            // One CEF log file per process, named with the process id (for example CEF.#4242.log
            // in the log folder), so concurrent instances do not write to the same file.
            settings.LogFile = LogInfrastructure.GetLogFolder() + @"\CEF.#" + Process.GetCurrentProcess().Id + ".log";
            settings.LogSeverity = LogSeverityFromTraceLevel();

            // The default subprocess file name from CefSettings is kept and only moved into the
            // cef folder.
            settings.BrowserSubprocessPath = Path.Combine(cefInstallDirectory, settings.BrowserSubprocessPath);
            // JavaScript stack capture for uncaught exceptions, limited to 5 frames, is enabled
            // only while CEF logging is not disabled.
            if (settings.LogSeverity != LogSeverity.Disable)
            {
                settings.UncaughtExceptionStackSize = 5;
            }
            CefSharpSettings.ConcurrentTaskExecution = true;
               
            // create infos to display and export them as log
            Log<Ambits.Chrome>.Verbose(settings.BrowserSubprocessPath);

            SecuritySettings.Instance.Init();

            DownloadManager.Instance.Init();

            // The builder gathers versions, switches, security, download and cache settings into
            // one report that is written as a single verbose trace entry.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("\n##### CEF Version Info ############################################################################################################################################################");
            sb.AppendLine();
            sb.AppendLine("CEF Version: " + Cef.CefVersion);
            sb.AppendLine("Chromium Version: " + Cef.ChromiumVersion);
            sb.AppendLine();

            // GetConfigValue<bool> returns only True or False, so each switch below is added only
            // for the value it tests; the same pattern repeats for proxy, certificate and
            // startup-dialog switches.
            CefState configValue = GetConfigValue<bool>(CfgEnums.ChromiumPropertyEnableHighDPISupport);
            if( configValue == CefState.True)
            {
                settings.CefCommandLineArgs.Add("enable-per-monitor-dpi", "1");
            }
            configValue = GetConfigValue<bool>(CfgEnums.ChromiumPropertyEnableProxyAutoConfiguration);
            if (configValue == CefState.True)
            {
                settings.CefCommandLineArgs.Add("winhttp-proxy-resolver", "1");
            }
            configValue = GetConfigValue<bool>(CfgEnums.ChromiumPropertyIgnoreCertificateErrors);
            if (configValue == CefState.True)
            {
                settings.CefCommandLineArgs.Add("ignore-certificate-errors", "1");
            }

            string configSSLMin = NwbcConfiguration.Instance.GetChromiumSettingsValue<string>(CfgEnums.ChromiumPropertySslVersionMin);
            // An SSL bound is passed only when the configured text contains tls1 in any case, and
            // it is passed unchanged. For example, TLS1.2 is added as TLS1.2, while ssl3 or an
            // unset value adds nothing.
            if (configSSLMin.IsSet() && configSSLMin.ToLowerInvariant().Contains("tls1"))
            {
                settings.CefCommandLineArgs.Add("ssl-version-min", configSSLMin);
            }

            string configSSLMax = NwbcConfiguration.Instance.GetChromiumSettingsValue<string>(CfgEnums.ChromiumPropertySslVersionMax);
            if (configSSLMax.IsSet() && configSSLMax.ToLowerInvariant().Contains("tls1"))
            {
                settings.CefCommandLineArgs.Add("ssl-version-max", configSSLMax);
            }

            configValue = GetConfigValue<bool>(CfgEnums.ChromiumPropertyRendererStartupDialog);
            if (configValue == CefState.True)
            {
                settings.CefCommandLineArgs.Add("renderer-startup-dialog", "1");
            }
            // A false value of EnableGpuAcceleration adds the disable-gpu switches.
            configValue = GetConfigValue<bool>(CfgEnums.ChromiumPropertyEnableGpuAcceleration);
            // This check tests for False, unlike the checks above, because the switches it adds
            // turn a feature off.
            if (configValue == CefState.False)
            {
                settings.CefCommandLineArgs.Add("disable-gpu", "1");
                settings.CefCommandLineArgs.Add("disable-gpu-compositing", "1");
            }

            // all others commands line parameters as a list
            StringDictionary commandLines = NwbcConfiguration.Instance.GetChromiumSettingsValue<StringDictionary>(CfgEnums.ChromiumCommandLines);
            // Free-form switches are added after the named ones. CefCommandLineArgs is a
            // dictionary, so a key already added above makes Add throw and stops Init.
            foreach (string key in commandLines.Keys)
            {
                settings.CefCommandLineArgs.Add(key, commandLines[key]);
            }

            sb.AppendLine("###### Command line arguments #####################################################################################################################################################");
            sb.AppendLine();
            // The listing shows the final switch set, including the free-form entries.
            foreach (string key in settings.CefCommandLineArgs.Keys)
            {
                sb.AppendLine(key + " = " + settings.CefCommandLineArgs[key]);
            }
            sb.AppendLine();

            sb.AppendLine("###### Security Settings ###########################################################################################################################################################");
            sb.AppendLine();
            foreach (SecuritySettingState state in SecuritySettings.Instance.ListOfSettings.Values)
            {
                sb.AppendLine(state.Type + " = " + state.ConvertStateToBool + " => Whitelist: " + state.ConvertWhitelistToString);
            }
            bool exposeWindowExternalInSameOriginSubFrames = NwbcConfiguration.Instance.GetChromiumSettingsValue<bool>(CfgEnums.ChromiumPropertyExposeWindowExternalInSameOriginSubFrames);
            sb.AppendLine("ExposeWindowExternalInSameOriginSubFrames: " + exposeWindowExternalInSameOriginSubFrames);
            sb.AppendLine();

            sb.AppendLine("###### Download Path ##############################################################################################################################################################");
            sb.AppendLine();
            string downloadPathCfg = NwbcConfiguration.Instance.GetChromiumSettingsValue<string>(CfgEnums.ChromiumPropertyDownloadPath);
            // A configured download folder replaces the Downloads folder in the user profile only
            // if the folder exists, so the path traced below is the one in effect.
            if (downloadPathCfg.IsSet() && System.IO.Directory.Exists(downloadPathCfg))
            {
                _downloadPath = downloadPathCfg;
            }
            sb.AppendLine(_downloadPath);
            sb.AppendLine("EnableFileExecutionAfterDownload: " + DownloadManager.StateEnableExecution.ToString());
            sb.AppendLine("Extension-Whitelist: " + string.Join(", ", DownloadManager.ExtensionWhitelist));
            sb.AppendLine();

            sb.AppendLine("###### Cache Path #################################################################################################################################################################");
            sb.AppendLine();

            bool cacheEnabled = NwbcConfiguration.Instance.GetChromiumSettingsValue<bool>(CfgEnums.ChromiumPropertyEnableCaching);
            // With caching on, the disk cache uses the session-based cache manager's storage path;
            // otherwise CachePath stays unset and CEF keeps its cache in memory.
            if (cacheEnabled)
            {
                CacheManager manager = CacheManagerFactory.GetCacheManager(CacheManagerType.SessionBased);
                settings.CachePath = manager.PathToStorage;
                sb.AppendLine(manager.PathToStorage);
            }
            else
            {
                sb.AppendLine("Not defined. Using In-Memory Cache");
            }
            sb.AppendLine();

            Log<Ambits.Chrome>.Verbose(sb);

            TraceResponseFilter = NwbcConfiguration.Instance.GetChromiumSettingsValue<bool>(CfgEnums.ChromiumPropertyTraceResourceResponseFilter);

            string cefVersionFromFile;
            // CEF is not initialised when libcef.dll is missing or its product version differs.
            // The exception carries both versions, and the file version is empty when the file is
            // absent.
            if (LibCefIsOk(cefInstallDirectory, Cef.CefVersion, out cefVersionFromFile))
            {
                Cef.Initialize(settings);
                Cef.EnableHighDPISupport();

                // The handler is subscribed only after a successful start, so cookie deletion is
                // not requested from a CEF that failed to initialise.
                CookieHandler.Instance.BrowserSessionEnded += OnBrowserSessionEnded;
            }
            else
            {
                throw new CefWrongFileVersionException(cefVersionFromFile, Cef.CefVersion);
            }
        }
        #endregion public functions

        #region private functions

        /// <summary>
        /// Compares the ProductVersion string exactly with no normalisation, so an equal version
        /// written in a different format fails. The out value stays empty if the file does not
        /// exist.
        /// </summary>
        private static bool LibCefIsOk(string cefBasePath, string cefVersion, out String libcefProductVersion)
        {
            string cefLibFile = Path.Combine(cefBasePath, "libcef.dll");
            libcefProductVersion = "";

            if (File.Exists(cefLibFile))
            {
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(cefLibFile);

                libcefProductVersion = fileVersion.ProductVersion;
                if ( fileVersion.ProductVersion == cefVersion)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a configuration value to a CefState: for bool, true gives True and false gives
        /// False. Any other T reads the value but still returns Default; for example,
        /// GetConfigValue&lt;string&gt; always returns Default.
        /// </summary>
        public static CefState GetConfigValue<T>(CfgEnums nwbcProperty)
        {
            T result = NwbcConfiguration.Instance.GetChromiumSettingsValue<T>(nwbcProperty);
            if (typeof(T) == typeof(bool))
            {
                bool resultValue = Convert.ToBoolean(result);
                return resultValue ? CefState.True : CefState.False;
            }
            return CefState.Default;
        }

        private static void OnBrowserSessionEnded(object sender, EventArgs eventArgs)
        {
            // An empty URL and an empty cookie name delete every cookie in the global cookie
            // store.
            Cef.GetGlobalCookieManager().DeleteCookiesAsync(string.Empty, string.Empty);
        }

        /// <summary>
        /// Maps the four trace levels one to one. Any other level, such as Off, leaves severity at
        /// Disable, which also skips the stack-size setting in Init.
        /// </summary>
        internal static LogSeverity LogSeverityFromTraceLevel()
        {
            LogSeverity severity = LogSeverity.Disable;
            switch (LogInfrastructure.TraceLevel)
            {
                case TraceLevel.Error:
                    severity = LogSeverity.Error;
                    break;

                case TraceLevel.Info:
                    severity = LogSeverity.Info;
                    break;

                case TraceLevel.Warning:
                    severity = LogSeverity.Warning;
                    break;

                case TraceLevel.Verbose:
                    severity = LogSeverity.Verbose;
                    break;
            }

            return severity;
        }

        #endregion private functions
    }
}
