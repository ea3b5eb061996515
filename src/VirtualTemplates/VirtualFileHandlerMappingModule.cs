/*
 * Sends requests whose path ends in one of the subclass's extensions, and which the virtual path
 * provider reports as existing, to one shared VirtualFileHandler. Init hooks this check onto
 * PostResolveRequestCache, so it runs for each request before a handler is executed.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Hosting;

namespace VirtualTemplates
{
    public abstract class VirtualFileHandlerMappingModule : IHttpModule
    {
        readonly string[] extensions;
        static readonly VirtualFileHandler VirtualFileHandler = new VirtualFileHandler();

        protected VirtualFileHandlerMappingModule(params string[] extensions)
        {
            this.extensions = extensions;
        }

        public void Init(HttpApplication application)
        {
            application.PostResolveRequestCache += OnPostResolveRequestCache;
        }

        public void Dispose()
        { // Does nothing.
        }

        /// <summary>
        /// Suffix test ignoring case, so "/a/Page.CSHTML" matches ".cshtml"; with no extensions
        /// given it never matches.
        /// </summary>
        protected virtual bool MapHandlerFor(HttpRequest request)
        {
            return extensions.Any(e => request.CurrentExecutionFilePath
                .EndsWith(e, StringComparison.InvariantCultureIgnoreCase));
        }

        void OnPostResolveRequestCache(object sender, EventArgs e)
        {
            var context = ((HttpApplication)sender).Context;

            // The cheap suffix test runs first, so the provider is queried only for candidate
            // paths.
            if (MapHandlerFor(context.Request) && HostingEnvironment.VirtualPathProvider
                .FileExists(context.Request.CurrentExecutionFilePath))
            {
                new HttpContextWrapper(context).RemapHandler(VirtualFileHandler);
            }
        }
    }
}
