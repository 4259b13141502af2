/*
 * Pairs a ChromiumBrowserCtrl and its instance number with a mutable Disposing flag and a list of
 * popup instance numbers.
 */
using System.Collections.Generic;

namespace com.sap.nw.nwbc.browser.chromium.util
{
    /// <summary>
    /// An opener control and the instance numbers of its popups.
    /// </summary>
    public class PopupOwner
    {
        public PopupOwner(ChromiumBrowserCtrl browser, int instanceNo, bool disposing)
        {
            Browser = browser;
            InstanceNo = instanceNo;
            Disposing = disposing;
        }

        public ChromiumBrowserCtrl Browser { get; }
        public int InstanceNo { get; }
        public bool Disposing { get; set; }
        /// <summary>
        /// A List, so duplicates are allowed: an id added twice stays in IsPopup until RemovePopup
        /// has been called twice, since Remove drops only the first occurrence.
        /// </summary>
        public List<int> Popups { get; } = new List<int>();
        public bool HasPopups => Popups.Count > 0;

        public bool IsPopup(int id) => Popups.Contains(id);

        public void RemovePopup(int id) => Popups.Remove(id);
    }
}
