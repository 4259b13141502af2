// Stand-in for a Chromium document (Chromium cannot run on these machines): reads the title,
// icon links, scripts and text of the page's HTML and runs its scripts in a Jint engine whose
// global object is window, with console.log, location.href, window.open, window.close and the
// registered JavaScript objects. It renders nothing. Written from the callers here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using CefSharp.WinForms;
using Jint;

namespace CefSharp
{
    /// <summary>
    /// Stands in for the DOM with regular expressions over the raw HTML, with no element tree.
    /// Scripts see only the globals set here, and assigning location.href navigates nowhere.
    /// onkeydown gets a plain object with four fields rather than a KeyboardEvent.
    /// </summary>
    internal class Document
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex TitleTag = new Regex("<title[^>]*>(.*?)</title>", Options);
        private static readonly Regex LinkTag = new Regex("<link\\b[^>]*>", Options);
        private static readonly Regex ScriptTag = new Regex("<script\\b([^>]*)>(.*?)</script>", Options);
        private static readonly Regex Hidden = new Regex("<head\\b.*?</head>|<title\\b.*?</title>|<script\\b.*?</script>|<style\\b.*?</style>", Options);

        private readonly Browser _browser;
        private readonly string _url;
        private readonly string _html;
        private readonly Engine _engine = new Engine();

        internal Document(Browser browser, string url, string html)
        {
            _browser = browser;
            _url = url;
            _html = html;
            var title = TitleTag.Match(html);
            Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : url;
            Icons = LinkTag.Matches(html).Cast<Match>()
                .Where(link => (Attribute(link.Value, "rel") ?? "").Split(' ').Contains("icon", StringComparer.OrdinalIgnoreCase))
                .Select(link => Resolve(Attribute(link.Value, "href"))).Where(href => href != null).ToList();
            var text = Regex.Replace(Hidden.Replace(html, " "), "<[^>]*>", " ");
            // All whitespace, line breaks included, collapses to single spaces, unlike Chromium's
            // frame text, which keeps line breaks.
            Text = Regex.Replace(WebUtility.HtmlDecode(text), "\\s+", " ").Trim();

            _engine.SetValue("__log", new Action<string>(Log));
            _engine.SetValue("__open", new Action<string>(target => browser.OpenPopup(target == "" ? "" : Resolve(target) ?? target)));
            _engine.SetValue("close", new Action(() => browser.CloseBrowser(false)));
            _engine.SetValue("__href", url);
            _engine.Execute("var window = this; var location = { href: __href };"
                + "var console = { log: function () { __log(Array.prototype.join.call(arguments, ' ')); } };"
                + "function open(url) { __open(url == null ? '' : String(url)); return null; }");
            foreach (var entry in ((JavascriptObjectRepository)browser.Host.JavascriptObjectRepository).Objects)
            {
                _engine.SetValue(entry.Key, entry.Value);
            }
        }

        internal string Title { get; }
        internal List<string> Icons { get; }
        /// <summary>The page's text without markup, scripts, styles or head.</summary>
        internal string Text { get; }

        /// <summary>Runs the inline scripts and the script src files in document order.</summary>
        internal void RunScripts()
        {
            foreach (Match script in ScriptTag.Matches(_html))
            {
                var src = Attribute(script.Groups[1].Value, "src");
                var code = src == null ? script.Groups[2].Value : Load(Resolve(src));
                var result = code == null ? null : Evaluate(code);
                if (result?.Success == false)
                {
                    Log(result.Message);
                }
            }
        }

        internal JavascriptResponse Evaluate(string script)
        {
            lock (_engine)
            {
                try
                {
                    return new JavascriptResponse { Success = true, Result = _engine.Evaluate(script).ToObject() };
                }
                catch (Exception e)
                {
                    return new JavascriptResponse { Success = false, Message = e.Message };
                }
            }
        }

        /// <summary>The page gets a key the handlers left: its onkeydown function, if it has one.</summary>
        internal void KeyDown(int keyCode, bool control, bool alt, bool shift)
        {
            Evaluate($"typeof onkeydown === 'function' && onkeydown({{ keyCode: {keyCode}, ctrlKey: {Js(control)}, altKey: {Js(alt)}, shiftKey: {Js(shift)} }})");
        }

        private static string Js(bool value) => value ? "true" : "false";

        private string Load(string url)
        {
            try
            {
                var reply = url == null ? null : _browser.Fetch(new Request { Url = url });
                // The body is decoded as UTF-8 whatever charset the reply names, unlike Chromium.
                return reply?.Status == 200 ? Encoding.UTF8.GetString(reply.Body) : null;
            }
            catch (LoadFailure failure)
            {
                Log(url + ": " + failure.Message);
                return null;
            }
        }

        private void Log(string message)
        {
            var host = _browser.Host;
            if (host.DisplayHandler?.OnConsoleMessage(host, new ConsoleMessageEventArgs(message, _url)) != true)
            {
                ChromiumWebBrowser.Output("console: " + message);
            }
        }

        private string Resolve(string href)
        {
            return href != null && Uri.TryCreate(_url, UriKind.Absolute, out var page) && Uri.TryCreate(page, WebUtility.HtmlDecode(href), out var absolute)
                ? absolute.AbsoluteUri : null;
        }

        private static string Attribute(string tag, string name)
        {
            var match = Regex.Match(tag, "\\b" + name + "\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]+))", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value + match.Groups[2].Value + match.Groups[3].Value : null;
        }
    }
}
