using CefSharp;
using com.sap.nw.nwbc.browser.chromium.util;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util.trace.ambit;
using System;

namespace com.sap.nw.nwbc.browser.chromium.Handler
{
    public class DownloadHandler : IDownloadHandler
    {
        #region properties

        /// <summary>
        /// Action should be called before the download of the file starts
        /// </summary>
        public Action<DownloadItem> BeforeDownload;
        
        /// <summary>
        /// Action should be called if something in the download progress changes
        /// </summary>
        public Action<IBrowser, DownloadItem> DownloadUpdated;
        #endregion properties

        #region IDownloadHandler Members

        /// <summary>
        /// The method is called if the the download should be started.
        /// It adds the file name prefix if needed, calls the Action BeforeDownload
        /// and continues the download into the download path.
        /// </summary>
        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            Log<Ambits.Chrome>.Verbose("Start downloading the file " + downloadItem.OriginalUrl);

            // The prefix is applied before BeforeDownload runs, so subscribers see the final file
            // name.
            downloadItem.SuggestedFileName = DownloadManager.Instance.CheckAndAddFileNamePrefix(downloadItem.SuggestedFileName);

            BeforeDownload?.Invoke(downloadItem);
            // CEF may already have disposed the callback. The using block disposes it after
            // Continue; false means no save dialog is shown.
            if (!callback.IsDisposed)
            {
                using (callback)
                {
                    callback.Continue(DownloadManager.GetDownloadPath(downloadItem.SuggestedFileName), false);
                }
            }
        }

        /// <summary>
        /// The method is called if something on the download changed.
        /// If the download is completed it checks if the application of the file is as execuable allowed based in the extension list. 
        /// In this case it opens the downloaded file.
        /// </summary>
        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            DownloadUpdated?.Invoke(browser, downloadItem);

            // Propagates a cancellation that arrives while the download is still in progress to
            // CEF.
            if (downloadItem.IsInProgress && downloadItem.IsCancelled)
            {
                callback.Cancel();
            }

            var item = DownloadManager.ConvertFromCefItem(downloadItem);
            // Opens the file only when it has finished and its extension is allowed by the admin
            // settings. The start is asynchronous and swallows exceptions.
            if (downloadItem.IsValid && downloadItem.IsComplete && DownloadManager.IsExecutionEnabled(item))
            {
                Log<Ambits.Chrome>.Verbose("Download completed, admin allows to execute files with this extension.... => Try to open " + downloadItem.FullPath);
                SystemUtil.StartProcessWithoutExceptionsAsync(downloadItem.FullPath);
            }
        }
        #endregion IDownloadHandler Members
    }
}
