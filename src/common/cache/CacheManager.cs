using System.Diagnostics;
using System.IO;

namespace com.sap.nw.nwbc.util.cache
{
    public enum CacheManagerType
    {
        SessionBased
    }

    public static class CacheManagerFactory
    {
        public static CacheManager GetCacheManager(CacheManagerType type) => new CacheManager(type);
    }

    /// <summary>
    /// Gives the folder the browser cache is stored in; SessionBased means one folder per process.
    /// </summary>
    public class CacheManager
    {
        public string PathToStorage { get; }

        internal CacheManager(CacheManagerType type)
        {
            PathToStorage = Path.Combine(Path.GetTempPath(), "ChromiumBrowserCtrl", "Cache", "session-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(PathToStorage);
        }
    }
}
