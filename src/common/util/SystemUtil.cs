/*
 * Opens a file, folder or URL with the shell's default handler, logging failures instead of
 * throwing; the async form runs the same call on the thread pool.
 */
using com.sap.nw.nwbc.util.trace;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace com.sap.nw.nwbc.util
{
    public static class SystemUtil
    {
        /// <summary>
        /// Opens the path through the shell. Returns false and logs instead of throwing.
        /// </summary>
        public static bool StartProcessWithoutExceptions(string path)
        {
            try
            {
                // The returned Process is disposed at once, as only the start matters; a null
                // return still counts as success.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true })?.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "StartProcessWithoutExceptions: " + path);
                return false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the caller does not wait for the shell to start the
        /// process.
        /// </summary>
        public static Task<bool> StartProcessWithoutExceptionsAsync(string path) =>
            Task.Run(() => StartProcessWithoutExceptions(path));
    }
}
