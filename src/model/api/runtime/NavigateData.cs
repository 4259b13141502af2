/*
 * Describes a navigation request (URL, headers, optional body and target frame) as an interface
 * plus a plain mutable class that implements it.
 */
using System.Collections.Specialized;

namespace com.sap.nw.nwbc.model.api.runtime
{
    public interface INavigateData
    {
        string Url { get; set; }
        NameValueCollection Headers { get; }
        /// <summary>
        /// Request body; null means GET.
        /// </summary>
        byte[] PostData { get; set; }
        string TargetFrameName { get; set; }
    }

    public class NavigateData : INavigateData
    {
        public string Url { get; set; }
        /// <summary>
        /// Created with each instance and get-only, so callers add headers to this collection
        /// instead of replacing it, and it is never null.
        /// </summary>
        public NameValueCollection Headers { get; } = new NameValueCollection();
        public byte[] PostData { get; set; }
        public string TargetFrameName { get; set; }
    }
}
