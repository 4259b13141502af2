// Stand-in for Chromium's browser and main frame (Chromium cannot run on these machines): loads
// pages over HTTP with the framework's client through the control's handlers, writes downloads,
// runs the response filter, keeps the history and counts find matches. It renders nothing.
// Written from the callers here.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using CefSharp.Structs;
using CefSharp.WinForms;

namespace CefSharp
{
    internal class Browser : IBrowser
    {
        #region Members

        private static int _downloadId;
        private readonly Frame _frame;
        private readonly List<string> _history = new List<string>();
        // Raised by every navigation and by Stop: a load that sees another number was taken over.
        private int _navigation;
        private string _findText;
        private int _findActive;

        #endregion Members

        internal Browser(ChromiumWebBrowser host, bool isPopup)
        {
            Host = host;
            IsPopup = isPopup;
            _frame = new Frame(this);
            Document = new Document(this, "", "");
        }

        #region Properties

        internal ChromiumWebBrowser Host { get; }
        internal Document Document { get; private set; }
        internal bool CanGoBack => _history.Count > 1;
        public bool IsLoading { get; private set; }
        public bool IsPopup { get; }
        public bool IsDisposed { get; private set; }
        public IFrame MainFrame => _frame;

        #endregion Properties

        #region Life span

        /// <summary>Unless forced, the life span handler's DoClose decides; true keeps the browser.</summary>
        public void CloseBrowser(bool forceClose)
        {
            if (IsDisposed)
            {
                return;
            }
            var handler = Host.LifeSpanHandler;
            if (!forceClose && handler != null && handler.DoClose(Host, this))
            {
                return;
            }
            handler?.OnBeforeClose(Host, this);
            Close();
        }

        internal void Close()
        {
            IsDisposed = true;
            _navigation++;
        }

        #endregion Life span

        #region Navigation

        internal void Reload()
        {
            if (_frame.Url != "")
            {
                Navigate(new Request { Url = _frame.Url }, false);
            }
        }

        internal void GoBack()
        {
            if (CanGoBack)
            {
                _history.RemoveAt(_history.Count - 1);
                Navigate(new Request { Url = _history.Last() }, false);
            }
        }

        internal void Stop()
        {
            _navigation++;
            if (IsLoading)
            {
                SetLoading(false);
            }
        }

        internal void Navigate(IRequest request, bool addToHistory)
        {
            if (IsDisposed || string.IsNullOrEmpty(request.Url))
            {
                return;
            }
            int navigation = ++_navigation;
            if (Host.RequestHandler?.OnBeforeBrowse(Host, this, _frame, request, false, false) == true || navigation != _navigation)
            {
                return;
            }
            SetLoading(true);
            Host.LoadHandler?.OnFrameLoadStart(Host, new FrameLoadStartEventArgs(this, _frame, request.Url));
            Reply reply;
            try
            {
                reply = Fetch(request);
            }
            catch (LoadFailure failure)
            {
                if (navigation == _navigation)
                {
                    Host.LoadHandler?.OnLoadError(Host, new LoadErrorEventArgs(this, _frame, failure.Code, failure.Message, request.Url));
                    SetLoading(false);
                }
                return;
            }
            if (navigation != _navigation)
            {
                return;
            }
            // Here only an attachment Content-Disposition leads to a download; Chromium also
            // downloads responses whose MIME type it cannot display.
            if ((reply.Headers["Content-Disposition"] ?? "").StartsWith("attachment", StringComparison.OrdinalIgnoreCase))
            {
                Download(request.Url, reply);
                SetLoading(false);
                return;
            }
            Commit(reply.Url, ApplyResponseFilter(request, reply), addToHistory);
            if (navigation != _navigation)
            {
                return;
            }
            IsLoading = false;
            Host.LoadHandler?.OnFrameLoadEnd(Host, new FrameLoadEndEventArgs(this, _frame, reply.Url, reply.Status));
            SetLoading(false);
        }

        /// <summary>Makes the HTML the frame's document: address, title, icons, then its scripts.</summary>
        internal void Commit(string url, string html, bool addToHistory)
        {
            _frame.Url = url;
            if (addToHistory)
            {
                _history.Add(url);
            }
            Host.SetAddress(url);
            Document = new Document(this, url, html);
            Host.DisplayHandler?.OnTitleChanged(Host, new TitleChangedEventArgs(Document.Title));
            Host.DisplayHandler?.OnFaviconUrlChange(Host, this, Document.Icons);
            if (Host.BrowserSettings.Javascript != CefState.Disabled)
            {
                Document.RunScripts();
            }
        }

        private void SetLoading(bool isLoading)
        {
            IsLoading = isLoading;
            Host.LoadHandler?.OnLoadingStateChange(Host, new LoadingStateChangedEventArgs(this, CanGoBack, isLoading));
        }

        #endregion Navigation

        #region Requests

        /// <summary>Fetches a page or a resource: built-in pages, registered scheme handlers, then the network.</summary>
        internal Reply Fetch(IRequest request)
        {
            if (!Uri.TryCreate(request.Url, UriKind.Absolute, out var uri))
            {
                throw new LoadFailure(CefErrorCode.Failed, "ERR_INVALID_URL");
            }
            // Every about: and chrome-devtools: URL gives an empty page here, whereas Chromium
            // serves its own built-in pages for these schemes.
            if (uri.Scheme == "about" || uri.Scheme == "chrome-devtools")
            {
                return new Reply { Url = request.Url, Status = 200, MimeType = "text/html" };
            }
            if (Host.RequestHandler?.OnBeforeResourceLoad(Host, this, _frame, request) == CefReturnValue.Cancel)
            {
                throw new LoadFailure(CefErrorCode.Aborted, "ERR_ABORTED");
            }
            var factory = Cef.Settings?.CefCustomSchemes.FirstOrDefault(s => s.SchemeName == uri.Scheme)?.SchemeHandlerFactory;
            if (factory?.Create(this, _frame, uri.Scheme, request) is ResourceHandler resource)
            {
                var body = new MemoryStream();
                resource.Stream.CopyTo(body);
                return new Reply { Url = request.Url, Status = 200, MimeType = resource.MimeType, Body = body.ToArray() };
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                throw new LoadFailure(CefErrorCode.UnknownUrlScheme, "ERR_UNKNOWN_URL_SCHEME");
            }
            return Send(request, uri, null);
        }

        private Reply Send(IRequest request, Uri uri, string authorization)
        {
            var http = (HttpWebRequest)WebRequest.Create(uri);
            http.Method = request.Method;
            http.Timeout = 30000;
            // A fixed short user agent; Chromium's default also names the platform and engine.
            http.UserAgent = "Mozilla/5.0 Chrome/" + Cef.ChromiumVersion;
            // The cookie manager's container sends its cookies and keeps the Set-Cookie headers.
            http.CookieContainer = CookieManager.Global.Container(uri);
            if (Cef.Settings?.CefCommandLineArgs.ContainsKey("ignore-certificate-errors") == true)
            {
                http.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }
            foreach (string key in request.Headers)
            {
                var value = request.Headers[key];
                switch (key.ToLowerInvariant())
                {
                    case "content-type": http.ContentType = value; break;
                    case "accept": http.Accept = value; break;
                    case "referer": http.Referer = value; break;
                    case "user-agent": http.UserAgent = value; break;
                    // The container sends the cookies; the framework sets the rest itself.
                    case "cookie": case "host": case "content-length": case "connection": break;
                    default: http.Headers[key] = value; break;
                }
            }
            if (authorization != null)
            {
                http.Headers[HttpRequestHeader.Authorization] = authorization;
            }
            var body = request.PostData?.Elements.Where(e => e.Type == PostDataElementType.Bytes).SelectMany(e => e.Bytes).ToArray() ?? new byte[0];
            if (body.Length > 0 || http.Method == "POST")
            {
                http.ContentLength = body.Length;
                using (var stream = http.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            var reply = Receive(http);
            var challenge = reply.Headers["WWW-Authenticate"] ?? "";
            // Only a Basic challenge reaches GetAuthCredentials here, and only once per request;
            // CEF also asks for other schemes and for proxy authentication.
            if (reply.Status == 401 && authorization == null && challenge.StartsWith("Basic", StringComparison.OrdinalIgnoreCase) && Host.RequestHandler != null)
            {
                var realm = Regex.Match(challenge, "realm=\"([^\"]*)\"").Groups[1].Value;
                using (var callback = new AuthCallback())
                {
                    if (Host.RequestHandler.GetAuthCredentials(Host, this, _frame, false, uri.Host, uri.Port, realm, "basic", callback) && callback.User != null)
                    {
                        return Send(request, uri, "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(callback.User + ":" + callback.Password)));
                    }
                }
            }
            return reply;
        }

        private static Reply Receive(HttpWebRequest http)
        {
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)http.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse errorResponse)
            {
                // An HTTP error status is still a page to show.
                response = errorResponse;
            }
            catch (WebException e)
            {
                var code = e.Status == WebExceptionStatus.NameResolutionFailure ? CefErrorCode.NameNotResolved
                    : e.Status == WebExceptionStatus.ConnectFailure ? CefErrorCode.ConnectionRefused
                    : e.Status == WebExceptionStatus.Timeout ? CefErrorCode.TimedOut : CefErrorCode.Failed;
                throw new LoadFailure(code, e.Message);
            }
            using (response)
            using (var stream = response.GetResponseStream())
            {
                var body = new MemoryStream();
                stream?.CopyTo(body);
                return new Reply
                {
                    Url = response.ResponseUri.AbsoluteUri,
                    Status = (int)response.StatusCode,
                    MimeType = (response.ContentType ?? "").Split(';')[0].Trim(),
                    Headers = new NameValueCollection(response.Headers),
                    Body = body.ToArray()
                };
            }
        }

        /// <summary>Runs the page through the request handler's filter, with an output buffer smaller than the page.</summary>
        private string ApplyResponseFilter(IRequest request, Reply reply)
        {
            var response = new Response { StatusCode = reply.Status, MimeType = reply.MimeType, ResponseHeaders = reply.Headers };
            var filter = Host.RequestHandler?.GetResourceResponseFilter(Host, this, _frame, request, response);
            if (filter == null || !filter.InitFilter())
            {
                return Encoding.UTF8.GetString(reply.Body);
            }
            var output = new MemoryStream();
            var buffer = new byte[Math.Max(1, reply.Body.Length / 2)];
            int offset = 0;
            FilterStatus status;
            long written;
            do
            {
                var dataIn = offset < reply.Body.Length ? new MemoryStream(reply.Body, offset, reply.Body.Length - offset) : null;
                status = filter.Filter(dataIn, out long read, new MemoryStream(buffer, true), out written);
                offset += (int)read;
                output.Write(buffer, 0, (int)written);
            }
            while (status == FilterStatus.NeedMoreData && (offset < reply.Body.Length || written > 0));
            (filter as IDisposable)?.Dispose();
            return Encoding.UTF8.GetString(output.ToArray());
        }

        /// <summary>Writes an attachment in a few chunks to the path the download handler continues with.</summary>
        private void Download(string url, Reply reply)
        {
            var handler = Host.DownloadHandler;
            if (handler == null)
            {
                return;
            }
            var name = Regex.Match(reply.Headers["Content-Disposition"], "filename=\"?([^\";]+)\"?").Groups[1].Value;
            var item = new DownloadItem
            {
                Id = Interlocked.Increment(ref _downloadId),
                Url = reply.Url,
                OriginalUrl = url,
                SuggestedFileName = name != "" ? name : Path.GetFileName(new Uri(url).LocalPath),
                MimeType = reply.MimeType,
                TotalBytes = reply.Body.Length,
                IsValid = true
            };
            var beforeDownload = new BeforeDownloadCallback();
            handler.OnBeforeDownload(Host, this, item, beforeDownload);
            if (beforeDownload.Path == null)
            {
                return;
            }
            item.FullPath = beforeDownload.Path.Replace('\\', Path.DirectorySeparatorChar);
            item.IsInProgress = true;
            Directory.CreateDirectory(Path.GetDirectoryName(item.FullPath));
            var callback = new DownloadItemCallback();
            using (var file = File.Create(item.FullPath))
            {
                // The whole body is already in memory and is written in at most four chunks, each
                // reported as the speed; CEF streams a download from the network as it arrives.
                int chunk = Math.Max(1, (reply.Body.Length + 3) / 4);
                for (int offset = 0; offset < reply.Body.Length && !callback.Cancelled; offset += chunk)
                {
                    int count = Math.Min(chunk, reply.Body.Length - offset);
                    file.Write(reply.Body, offset, count);
                    item.ReceivedBytes += count;
                    item.CurrentSpeed = count;
                    handler.OnDownloadUpdated(Host, this, item, callback);
                }
            }
            item.IsInProgress = false;
            item.CurrentSpeed = 0;
            if (callback.Cancelled)
            {
                File.Delete(item.FullPath);
                item.IsCancelled = true;
            }
            else
            {
                item.IsComplete = true;
            }
            handler.OnDownloadUpdated(Host, this, item, callback);
        }

        #endregion Requests

        #region Popups and find

        /// <summary>window.open: the life span handler may cancel or hand back the browser to load the URL in.</summary>
        internal void OpenPopup(string url)
        {
            var windowInfo = new WindowInfo { Width = 800, Height = 600 };
            var settings = new BrowserSettings();
            bool noJavascriptAccess = false;
            IWebBrowser newBrowser = null;
            // The target frame name is always empty, the user gesture always true and the popup
            // features null here, while CEF passes those of the actual window.open call.
            if (Host.LifeSpanHandler?.OnBeforePopup(Host, this, _frame, url, "", WindowOpenDisposition.NewPopup, true, null, windowInfo, settings, ref noJavascriptAccess, out newBrowser) == true)
            {
                return;
            }
            if (!(newBrowser is ChromiumWebBrowser popup))
            {
                popup = new ChromiumWebBrowser("") { Dock = DockStyle.Fill };
                popup.SetAsPopup();
                popup.BrowserSettings.ImageLoading = settings.ImageLoading;
                popup.BrowserSettings.Javascript = settings.Javascript;
                var form = new Form { Width = windowInfo.Width, Height = windowInfo.Height };
                form.Controls.Add(popup);
                form.Show();
            }
            popup.Load(url);
        }

        /// <summary>Counts the matches in the document text and moves the active one; the rect is in characters of that text.</summary>
        internal void Find(int identifier, string text, bool forward, bool matchCase)
        {
            var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var positions = new List<int>();
            for (int i = text.Length > 0 ? Document.Text.IndexOf(text, comparison) : -1; i >= 0; i = Document.Text.IndexOf(text, i + text.Length, comparison))
            {
                positions.Add(i);
            }
            if (text != _findText)
            {
                _findText = text;
                _findActive = 0;
            }
            int count = positions.Count;
            _findActive = count == 0 ? 0 : forward ? _findActive % count + 1 : _findActive <= 1 ? count : _findActive - 1;
            var rect = count == 0 ? new Rect() : new Rect(positions[_findActive - 1], 0, text.Length, 1);
            // Reports every result as final in a single call, with the rect in characters; CEF can
            // send interim results before the final one and gives the rect in view coordinates.
            Host.FindHandler?.OnFindResult(Host, this, identifier, count, rect, _findActive, true);
        }

        internal void StopFinding()
        {
            _findText = null;
            _findActive = 0;
        }

        #endregion Popups and find
    }

    internal class Frame : IFrame
    {
        private readonly Browser _browser;

        internal Frame(Browser browser)
        {
            _browser = browser;
        }

        /// <summary>
        /// Always true, since this stub has one frame per browser; in CEF, child frames report
        /// false.
        /// </summary>
        public bool IsMain => true;
        public string Url { get; internal set; } = "";

        public IRequest CreateRequest(bool initializePostData = true) => new Request { PostData = initializePostData ? new PostData() : null };

        public void LoadRequest(IRequest request) => _browser.Navigate(request, true);

        public void LoadStringForUrl(string html, string url) => _browser.Commit(url, html, true);
    }

    internal class Reply
    {
        public string Url;
        public int Status;
        public string MimeType;
        public NameValueCollection Headers = new NameValueCollection();
        public byte[] Body = new byte[0];
    }

    internal class LoadFailure : Exception
    {
        public CefErrorCode Code { get; }

        public LoadFailure(CefErrorCode code, string message) : base(message)
        {
            Code = code;
        }
    }

    internal class AuthCallback : IAuthCallback
    {
        public string User { get; private set; }
        public string Password { get; private set; }

        public void Continue(string username, string password)
        {
            User = username;
            Password = password;
        }

        public void Cancel() => User = null;

        public void Dispose() => Password = null;
    }

    internal class BeforeDownloadCallback : IBeforeDownloadCallback
    {
        public string Path { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Continue(string downloadPath, bool showDialog) => Path = downloadPath;

        public void Dispose() => IsDisposed = true;
    }

    internal class DownloadItemCallback : IDownloadItemCallback
    {
        public bool Cancelled { get; private set; }

        public void Cancel() => Cancelled = true;
    }
}
