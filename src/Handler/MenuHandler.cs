using CefSharp;

namespace com.sap.nw.nwbc.browser.chromium.Handler
{
    public class MenuHandler : IContextMenuHandler
    {
        private bool _contextMenuHandling = true;

        /// <summary>
        /// False suppresses the page's context menu until handling is started again.
        /// </summary>
        public void StartContextMenuHandling(bool start)
        {
            _contextMenuHandling = start;
        }

        public void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IMenuModel model)
        {
            // An empty model shows no menu.
            if (!_contextMenuHandling)
            {
                model.Clear();
            }
        }
    }
}
