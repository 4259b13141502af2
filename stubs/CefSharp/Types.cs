// Stand-in for CefSharp (Chromium cannot run on these machines): the enums, data classes, event
// arguments and handler interfaces the control uses, in CefSharp 73's shapes, with only the
// members the project and the stand-in call. Written from the callers here.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CefSharp.Structs;

namespace CefSharp.Structs
{
    /// <summary>
    /// This stub holds only the window size; CefSharp's WindowInfo also has X, Y and
    /// ParentWindowHandle, which its SetAsChild fills from the parent handle and the left and top
    /// edges.
    /// </summary>
    public struct Rect
    {
        public int X { get; }
        public int Y { get; }
        public int Width { get; }
        public int Height { get; }
        public Rect(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
    }

    public struct Size
    {
        public int Width { get; }
        public int Height { get; }
        public Size(int width, int height) { Width = width; Height = height; }
    }
}

namespace CefSharp
{
    #region Enums

    /// <summary>True and False are the vendor build's values for plain settings; Enabled and Disabled apply to browsers.</summary>
    public enum CefState { Default, Enabled, Disabled, True, False }
    public enum LogSeverity { Default, Verbose, Info, Warning, Error, Disable = 99 }
    public enum KeyType { RawKeyDown, KeyDown, KeyUp, Char }
    [Flags]
    public enum CefEventFlags { None = 0, ShiftDown = 2, ControlDown = 4, AltDown = 8 }
    /// <summary>
    /// The values here count up from 0 in this order. CefSharp's enum begins with Unknown and has
    /// other dispositions among these, so its numbers for the same names differ.
    /// </summary>
    public enum WindowOpenDisposition { CurrentTab, NewForegroundTab, NewPopup, NewWindow }
    public enum PostDataElementType { Empty, Bytes }
    public enum FilterStatus { NeedMoreData, Done, Error }
    public enum CefReturnValue { Cancel, Continue }
    public enum CefFocusSource { FocusSourceNavigation, FocusSourceSystem }
    public enum CefErrorCode { None = 0, Failed = -2, Aborted = -3, TimedOut = -7, ConnectionRefused = -102, NameNotResolved = -105, UnknownUrlScheme = -302 }

    #endregion Enums

    #region Data

    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
        public bool Secure { get; set; }
        public bool HttpOnly { get; set; }
        public DateTime? Expires { get; set; }
    }

    public class DownloadItem
    {
        public int Id { get; set; }
        public string SuggestedFileName { get; set; }
        public string OriginalUrl { get; set; }
        public string Url { get; set; }
        public long TotalBytes { get; set; }
        public long ReceivedBytes { get; set; }
        public string MimeType { get; set; }
        public string FullPath { get; set; }
        public bool IsValid { get; set; }
        public bool IsInProgress { get; set; }
        public bool IsComplete { get; set; }
        public bool IsCancelled { get; set; }
        public long CurrentSpeed { get; set; }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public object Result { get; set; }
        public string Message { get; set; }
    }

    public class CefCustomScheme
    {
        public string SchemeName { get; set; }
        public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
    }

    public static class CefSharpSettings
    {
        public static bool ConcurrentTaskExecution { get; set; }
    }

    public class BrowserSettings : IBrowserSettings
    {
        public CefState ImageLoading { get; set; }
        public CefState Javascript { get; set; }
    }

    public class WindowInfo : IWindowInfo
    {
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// This stub ignores the parent handle and keeps only the width and height worked out from
        /// the edges. CefSharp's SetAsChild also records the parent window and the left and top
        /// position.
        /// </summary>
        public void SetAsChild(IntPtr parentHandle, int left, int top, int right, int bottom)
        {
            Width = right - left;
            Height = bottom - top;
        }
    }

    public class PostDataElement : IPostDataElement
    {
        public PostDataElementType Type { get; set; }
        public byte[] Bytes { get; set; }
    }

    public class PostData : IPostData
    {
        public IList<IPostDataElement> Elements { get; } = new List<IPostDataElement>();

        public bool AddData(string data, Encoding encoding = null)
        {
            Elements.Add(new PostDataElement { Type = PostDataElementType.Bytes, Bytes = (encoding ?? Encoding.UTF8).GetBytes(data) });
            return true;
        }
    }

    public class Request : IRequest
    {
        public string Url { get; set; }
        public string Method { get; set; } = "GET";
        public NameValueCollection Headers { get; set; } = new NameValueCollection();
        public IPostData PostData { get; set; }
    }

    public class Response : IResponse
    {
        public int StatusCode { get; set; }
        public string MimeType { get; set; }
        public NameValueCollection ResponseHeaders { get; set; } = new NameValueCollection();
    }

    /// <summary>A resource served from memory, as a scheme handler factory hands it back.</summary>
    public class ResourceHandler : IResourceHandler
    {
        public Stream Stream { get; set; }
        public string MimeType { get; set; }

        public static ResourceHandler FromByteArray(byte[] data, string mimeType)
        {
            return new ResourceHandler { Stream = new MemoryStream(data), MimeType = mimeType };
        }
    }

    #endregion Data

    #region Event arguments

    public class TitleChangedEventArgs : EventArgs
    {
        public string Title { get; }
        public TitleChangedEventArgs(string title) { Title = title; }
    }

    public class AddressChangedEventArgs : EventArgs
    {
        public IBrowser Browser { get; }
        public string Address { get; }
        public AddressChangedEventArgs(IBrowser browser, string address) { Browser = browser; Address = address; }
    }

    public class StatusMessageEventArgs : EventArgs
    {
        public string Value { get; }
        public StatusMessageEventArgs(string value) { Value = value; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public string Message { get; }
        public string Source { get; }
        public ConsoleMessageEventArgs(string message, string source) { Message = message; Source = source; }
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public IBrowser Browser { get; }
        public IFrame Frame { get; }
        public string Url { get; }
        public FrameLoadStartEventArgs(IBrowser browser, IFrame frame, string url) { Browser = browser; Frame = frame; Url = url; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public IBrowser Browser { get; }
        public IFrame Frame { get; }
        public string Url { get; }
        public int HttpStatusCode { get; }
        public FrameLoadEndEventArgs(IBrowser browser, IFrame frame, string url, int httpStatusCode) { Browser = browser; Frame = frame; Url = url; HttpStatusCode = httpStatusCode; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public IBrowser Browser { get; }
        public IFrame Frame { get; }
        public CefErrorCode ErrorCode { get; }
        public string ErrorText { get; }
        public string FailedUrl { get; }
        public LoadErrorEventArgs(IBrowser browser, IFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
            Browser = browser; Frame = frame; ErrorCode = errorCode; ErrorText = errorText; FailedUrl = failedUrl;
        }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public IBrowser Browser { get; }
        public bool CanGoBack { get; }
        public bool IsLoading { get; }
        public LoadingStateChangedEventArgs(IBrowser browser, bool canGoBack, bool isLoading) { Browser = browser; CanGoBack = canGoBack; IsLoading = isLoading; }
    }

    public class IsBrowserInitializedChangedEventArgs : EventArgs
    {
        public bool IsBrowserInitialized { get; }
        public IsBrowserInitializedChangedEventArgs(bool isBrowserInitialized) { IsBrowserInitialized = isBrowserInitialized; }
    }

    #endregion Event arguments

    #region Interfaces

    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
        bool IsLoading { get; }
        bool IsPopup { get; }
        bool IsDisposed { get; }
        IFrame MainFrame { get; }
        void CloseBrowser(bool forceClose);
    }

    public interface IFrame
    {
        bool IsMain { get; }
        string Url { get; }
        IRequest CreateRequest(bool initializePostData = true);
        void LoadRequest(IRequest request);
        void LoadStringForUrl(string html, string url);
    }

    public interface IRequest
    {
        string Url { get; set; }
        string Method { get; set; }
        NameValueCollection Headers { get; set; }
        IPostData PostData { get; }
    }

    public interface IPostData
    {
        IList<IPostDataElement> Elements { get; }
        bool AddData(string data, Encoding encoding = null);
    }

    public interface IPostDataElement
    {
        PostDataElementType Type { get; }
        byte[] Bytes { get; }
    }

    public interface IResponse
    {
        int StatusCode { get; }
        string MimeType { get; }
        NameValueCollection ResponseHeaders { get; }
    }

    public interface IBrowserSettings
    {
        CefState ImageLoading { get; set; }
        CefState Javascript { get; set; }
    }

    public interface IWindowInfo
    {
        int Width { get; set; }
        int Height { get; set; }
        void SetAsChild(IntPtr parentHandle, int left, int top, int right, int bottom);
    }

    public interface IPopupFeatures
    {
    }

    public interface IAuthCallback : IDisposable
    {
        void Continue(string username, string password);
        void Cancel();
    }

    public interface IBeforeDownloadCallback : IDisposable
    {
        bool IsDisposed { get; }
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadItemCallback
    {
        void Cancel();
    }

    public interface IResponseFilter
    {
        bool InitFilter();
        FilterStatus Filter(Stream dataIn, out long dataInRead, Stream dataOut, out long dataOutWritten);
    }

    public interface IResourceHandler
    {
    }

    public interface ISchemeHandlerFactory
    {
        IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request);
    }

    public interface IMenuModel
    {
        int Count { get; }
        bool Clear();
    }

    public interface IJavascriptObjectRepository
    {
        void Register(string name, object objectToBind, bool isAsync = false);
    }

    public interface ICookieManager
    {
        Task<bool> SetCookieAsync(string url, Cookie cookie);
        Task<List<Cookie>> VisitUrlCookiesAsync(string url, bool includeHttpOnly);
        Task<int> DeleteCookiesAsync(string url = null, string name = null);
    }

    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
        void OnAfterCreated(IWebBrowser browserControl, IBrowser browser);
        bool DoClose(IWebBrowser browserControl, IBrowser browser);
        void OnBeforeClose(IWebBrowser browserControl, IBrowser browser);
    }

    public interface IDisplayHandler
    {
        void OnAddressChanged(IWebBrowser browserControl, AddressChangedEventArgs addressChangedArgs);
        void OnTitleChanged(IWebBrowser browserControl, TitleChangedEventArgs titleChangedArgs);
        void OnFaviconUrlChange(IWebBrowser browserControl, IBrowser browser, IList<string> urls);
        bool OnConsoleMessage(IWebBrowser browserControl, ConsoleMessageEventArgs consoleMessageArgs);
    }

    public interface IRequestHandler
    {
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
        bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback);
        CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);
        IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response);
    }

    public interface IKeyboardHandler
    {
        bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
        bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
    }

    public interface IDownloadHandler
    {
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }

    public interface ILoadHandler
    {
        void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs);
        void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs);
        void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs);
        void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs);
    }

    public interface IFindHandler
    {
        void OnFindResult(IWebBrowser chromiumWebBrowser, IBrowser browser, int identifier, int count, Rect selectionRect, int activeMatchOrdinal, bool finalUpdate);
    }

    public interface IFocusHandler
    {
        void OnTakeFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, bool next);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IMenuModel model);
    }

    #endregion Interfaces
}
