using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace com.sap.nw.nwbc.util.trace
{
    public static class LogInfrastructure
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Initialised from the appSettings key "TraceLevel"; Off when missing or invalid.
        /// </summary>
        public static TraceLevel TraceLevel { get; set; } = ReadTraceLevel();

        public static string GetLogFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ChromiumBrowserCtrl", "Logs");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Appends one line to the trace file of this process when the level allows it.
        /// </summary>
        internal static void Write(TraceLevel level, string ambit, object text)
        {
            if (TraceLevel < level)
            {
                return;
            }
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{ambit ?? "-"}] {text}{Environment.NewLine}";
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(Path.Combine(GetLogFolder(), "trace.#" + Process.GetCurrentProcess().Id + ".log"), line);
                }
            }
            catch (Exception)
            {
                // tracing must never break the caller
            }
        }

        private static TraceLevel ReadTraceLevel()
        {
            try
            {
                return Enum.TryParse(ConfigurationManager.AppSettings["TraceLevel"], true, out TraceLevel level) ? level : TraceLevel.Off;
            }
            catch (ConfigurationException)
            {
                return TraceLevel.Off;
            }
        }
    }
}
