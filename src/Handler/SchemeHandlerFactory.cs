using CefSharp;
using System;
using System.IO;
using System.Linq;

namespace com.sap.nw.nwbc.browser.chromium.Handler
{
    /// <summary>
    /// Serves res: URLs from the library's embedded resources, named by the URL's last segment. For
    /// http and https it returns null, so those requests go on to the network unchanged.
    /// </summary>
    public class SchemeHandlerFactory : ISchemeHandlerFactory
    {
        public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
        {
            if (schemeName != "res")
            {
                return null;
            }
            var name = new Uri(request.Url).Segments.Last();
            using (var stream = typeof(SchemeHandlerFactory).Assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    return null;
                }
                var data = new MemoryStream();
                stream.CopyTo(data);
                return ResourceHandler.FromByteArray(data.ToArray(), "text/javascript");
            }
        }
    }
}
