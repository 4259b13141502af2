/*
 * Handles downloads: the download folder path, finding a free file name, deciding whether a
 * download may be executed, and copying data between Chromium's download item and
 * BrowserDownloadItem. Init reads two Chromium settings into static fields that IsExecutionEnabled
 * then checks. Until Init runs, the flag is false and execution is never enabled. Paths are built
 * by joining Settings.DefaultDownloadPath with a file name, and CheckAndAddFileNamePrefix probes
 * those paths on disk to find a free name.
 */
using com.sap.nw.nwbc.config;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util.trace.ambit;
using System;
using System.IO;
namespace com.sap.nw.nwbc.browser.chromium.util
{
    public class DownloadManager
    {
        private static DownloadManager _instance;
        public static DownloadManager Instance
        {
            get { return _instance ?? (_instance = new DownloadManager()); }
        }
        internal static bool StateEnableExecution;
        /// <summary>
        /// Entries may be written with or without a leading dot and in any letter case, because the
        /// comparison normalizes both.
        /// </summary>
        internal static string[] ExtensionWhitelist;
        public void Init()
        {
            StateEnableExecution = NwbcConfiguration.Instance.GetChromiumSettingsValue<bool>(CfgEnums.EnableDownloadExecution);
            ExtensionWhitelist = NwbcConfiguration.Instance.GetChromiumSettingsValue<string[]>(CfgEnums.DownloadExecutionWhitelistExtension);
        }
        public static string GetDownloadPath(string suggestedFileName)
        {
            // Joins with a backslash without checking the name, so an empty name yields the folder
            // path with a trailing backslash.
            return $"{Settings.DefaultDownloadPath}\\{suggestedFileName}";
        }
        public static bool IsExecutionEnabled(BrowserDownloadItem item)
        {
            // All three conditions must hold; if execution is disabled, or the whitelist is null
            // or empty, the result is false.
            if (StateEnableExecution && ExtensionWhitelist != null && ExtensionWhitelist.Length > 0)
            {
                string extension;
                // Before completion only the suggested file name is known; after completion the
                // extension is taken from the saved full path.
                if (!item.IsComplete)
                {
                    extension = Path.GetExtension(item.FileName);
                }
                else
                {
                    extension = Path.GetExtension(item.FullPath);
                }
                if (!string.IsNullOrEmpty(extension))
                {
                    // For example "Report.PDF" gives ".PDF" and then "pdf", which matches a
                    // whitelist entry of ".pdf" or "PDF". A name without an extension never
                    // matches.
                    extension = extension.TrimStart('.').ToLowerInvariant();
                    foreach (var webExt in ExtensionWhitelist)
                    {
                        var whitelistExtension = webExt.TrimStart('.').ToLowerInvariant();
                        if (extension.Equals(whitelistExtension, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the suggested name unchanged when its path is free. Otherwise a counter is
        /// inserted before the extension until a free name is found: if "report.pdf" and "report
        /// (1).pdf" exist, the result is "report (2).pdf".
        /// </summary>
        public string CheckAndAddFileNamePrefix(string suggestedFileName)
        {
            // check if suggested filename already exists
            var path = GetDownloadPath(suggestedFileName);
            if (File.Exists(path))
            {
                Log<Ambits.Chrome>.Verbose($"The suggested filename exists in the current download folder => {path}");
                // A name that is not set is returned as it is, even when its path exists.
                if (suggestedFileName.IsSet())
                {
                    // try to get extension
                    var extension = Path.GetExtension(suggestedFileName);
                    // try to get filename 
                    var filename = Path.GetFileNameWithoutExtension(suggestedFileName);
                    // The counter starts again at 0 on each call, and every loop pass checks the
                    // disk again.
                    int counter = 0;
                    string newFilename = suggestedFileName;
                    // now try to find a prefix by adding a incremented counter
                    Log<Ambits.Chrome>.Verbose("Try to find a prefix for the download file");
                    while (File.Exists(GetDownloadPath(newFilename)))
                    {
                        counter++;
                        newFilename = $"{filename} ({counter}){extension}";
                    }
                    Log<Ambits.Chrome>.Verbose($"The new suggested filename is => {newFilename}");
                    return newFilename;
                }
            }
            Log<Ambits.Chrome>.Verbose($"The suggested filename does not exist in the download foalder and can be used => {path}");
            return suggestedFileName;
        }
        public static BrowserDownloadItem ConvertFromCefItem(CefSharp.DownloadItem item)
        {
            // When Chromium gives no suggested name, the original URL is used as FileName, so
            // FileName can hold a whole URL.
            return new BrowserDownloadItem
            {
                Id = item.Id,
                FileName = item.SuggestedFileName.IsSet() ? item.SuggestedFileName : item.OriginalUrl,
                Url = item.Url,
                TotalBytes = item.TotalBytes,
                ReceivedBytes = item.ReceivedBytes,
                MimeType = item.MimeType,
                FullPath = item.FullPath,
                IsComplete = item.IsComplete,
                IsCancelled = item.IsCancelled,
                CurrentSpeed = item.CurrentSpeed
            };
        }
        public static void CopyToCefItem(BrowserDownloadItem item, CefSharp.DownloadItem downloadItem)
        {
            // Mirrors ConvertFromCefItem field by field, so a round trip keeps every copied value;
            // FileName goes back as SuggestedFileName.
            downloadItem.Id = item.Id;
            // take the saved filename as a parameter for the suggested filename to make sure it is set
            downloadItem.SuggestedFileName = item.FileName;
            downloadItem.Url = item.Url;
            downloadItem.TotalBytes = item.TotalBytes;
            downloadItem.ReceivedBytes = item.ReceivedBytes;
            downloadItem.MimeType = item.MimeType;
            downloadItem.FullPath = item.FullPath;
            downloadItem.IsComplete = item.IsComplete;
            downloadItem.IsCancelled = item.IsCancelled;
            downloadItem.CurrentSpeed = item.CurrentSpeed;
        }
    }
}
