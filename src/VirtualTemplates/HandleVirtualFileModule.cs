/*
 * Routes requests for missing physical files to the shared VirtualFileHandler when the path ends
 * in a registered extension and the active VirtualPathProvider reports the file. FileExtensions
 * starts empty, so nothing is remapped until the host adds extensions such as ".css". Cache
 * exposes the handler's policy so its max-age can be set once for all responses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;

namespace VirtualTemplates
{
    public class HandleVirtualFileModule : IHttpModule
    {
        private static readonly VirtualFileHandler VirtualFileHandler;
        private static ISet<string> fileExtensions;

        static HandleVirtualFileModule()
        {
            VirtualFileHandler = new VirtualFileHandler();
        }

        public static VirtualFileCachePolicy Cache
        {
            get { return VirtualFileHandler.Cache; }
        }

        public static ISet<string> FileExtensions
        {
            get { return fileExtensions ?? (fileExtensions = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)); }
        }

        public void Init(HttpApplication application)
        {
            application.PostResolveRequestCache += OnPostResolveRequestCache;
        }

        public void Dispose()
        {
        }

        private static void OnPostResolveRequestCache(Object sender, EventArgs e)
        {
            HttpContext httpContext = ((HttpApplication)sender).Context;
            if (ShouldRemapFor(httpContext.Request))
                new HttpContextWrapper(httpContext).RemapHandler(VirtualFileHandler);
        }

        private static bool ShouldRemapFor(HttpRequest httpRequest)
        {
            string virtualPath = httpRequest.CurrentExecutionFilePath;
            // Checks run in order: the physical file, then the extension list, then the provider
            // lookup, which may consult the template source.
            return !File.Exists(httpRequest.PhysicalPath) &&
                   FileExtensions.Any(e => virtualPath.EndsWith(e, StringComparison.InvariantCultureIgnoreCase)) &&
                   HostingEnvironment.VirtualPathProvider.FileExists(virtualPath);
        }
    }
}
