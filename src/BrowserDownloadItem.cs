namespace com.sap.nw.nwbc.browser
{
    /// <summary>
    /// A download as the host sees it; the host may change it before it is copied back.
    /// </summary>
    public class BrowserDownloadItem
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        public string Url { get; set; }
        public long TotalBytes { get; set; }
        public long ReceivedBytes { get; set; }
        public string MimeType { get; set; }
        public string FullPath { get; set; }
        public bool IsComplete { get; set; }
        public bool IsCancelled { get; set; }
        public long CurrentSpeed { get; set; }
    }
}
