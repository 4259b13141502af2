/*
 * Tracks which browser controls opened popups, so that an opener whose disposal was requested is
 * disposed only once its last popup is gone. Openers are kept in a dictionary keyed by the
 * opener's id, and each holds the ids of its popups. AddPopup registers openers and popups,
 * MarkOwnerForDisposing flags an opener, and CleanUp accepts either kind of id. CleanUp removes a
 * popup and, when no popups remain, drops the opener or disposes it if it was flagged.
 */
using CefSharp;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util.trace.ambit;
using System.Collections.Generic;
using System.Linq;
namespace com.sap.nw.nwbc.browser.chromium.util
{
    using CefSharp.WinForms;
    public class PopupHandler
    {
        private static PopupHandler _instance;
        public static PopupHandler Instance
        {
            get { return _instance ?? (_instance = new PopupHandler()); }
        }
        /// <summary>
        /// Keyed by opener id; a popup id is found only by scanning each owner's popups.
        /// </summary>
        private readonly Dictionary<int, PopupOwner> _popupOwners = new Dictionary<int, PopupOwner>();
        public bool IsPopupOwner(int id)
        {
            return _popupOwners.ContainsKey(id) && _popupOwners[id].HasPopups;
        }
        public void CleanUp(int id)
        {
            // The id may be an opener's or a popup's, because GetPopupOwner resolves both.
            var owner = GetPopupOwner(id);
            if (owner != null)
            {
                if (owner.IsPopup(id))
                {
                    owner.RemovePopup(id);
                }
                // An opener that was not marked for disposing is only forgotten here, and its
                // browser stays alive.
                if (_popupOwners.ContainsKey(owner.InstanceNo) && !owner.HasPopups)
                {
                    if (owner.Disposing)
                    {
                        Log<Ambits.Chrome>.Verbose("Last popup was disposed and removed from a popup owner => finally dispose also the ");
                        ChromiumWebBrowser.Output($"[{owner.InstanceNo}] Last children popup was disposed and removed => finally dispose the opener control");
                        owner.Browser.Dispose();
                        ChromiumWebBrowser.Output($"[{id}] Disposed the opener instance");
                    }
                    _popupOwners.Remove(owner.InstanceNo);
                }
            }
            else
            {
                ChromiumWebBrowser.Output($"[{id}] Disposed a normal browser instance");
            }
        }
        public PopupOwner GetPopupOwner(int id)
        {
            if (_popupOwners.ContainsKey(id))
            {
                return _popupOwners[id];
            }
            // Linear search; returns null when the id is neither a known opener nor one of its
            // popups.
            return _popupOwners.Values.FirstOrDefault(owner => owner.IsPopup(id));
        }
        /// <summary>
        /// Ids that are not registered openers are ignored, so an opener with no recorded popups is
        /// never flagged.
        /// </summary>
        public void MarkOwnerForDisposing(int id)
        {
            if (_popupOwners.ContainsKey(id))
            {
                _popupOwners[id].Disposing = true;
            }
        }
        public void AddPopup(int idOwner, ChromiumBrowserCtrl browser, int idNewPopup)
        {
            if (_popupOwners.ContainsKey(idOwner))
            {
                // An existing opener keeps its original browser, and the browser argument is used
                // only when a new opener is created.
                _popupOwners[idOwner].Popups.Add(idNewPopup);
                ChromiumWebBrowser.Output($"[{idNewPopup}] Added new child to existing opener");
            }
            else
            {
                var owner = new PopupOwner(browser, idOwner, false);
                owner.Popups.Add(idNewPopup);
                _popupOwners.Add(idOwner, owner);
                ChromiumWebBrowser.Output($"[{idOwner}] Added new opener");
                ChromiumWebBrowser.Output($"[{idNewPopup}] Added new child to new opener");
            }
            Log.Verbose($"Added new Popup [{idNewPopup}] to PopupOwner [{idOwner}]");
        }
    }
}
