/*
 * Serves virtual files through ASP.NET's internal static file handler, reached by reflection, and
 * adds conditional-GET support from the provider's cache dependency. With no dependency, the
 * request goes straight to the static handler. Otherwise, a request whose If-Modified-Since is not
 * older than the file gets a bodiless 304, and any other request gets max-age and Last-Modified
 * headers.
 */
using System;
using System.Net;
using System.Reflection;
using System.Web;
using System.Web.Hosting;

namespace VirtualTemplates
{
    internal class VirtualFileHandler : IHttpHandler
    {
        private static readonly Action<HttpContext> ProcessRequestInternal;
        private readonly VirtualFileCachePolicy cache = new VirtualFileCachePolicy();

        static VirtualFileHandler()
        {
            var staticFileHandlerType = typeof(HttpContext).Assembly.GetType("System.Web.StaticFileHandler");
            // Creates one instance through its parameterless constructor, public or not, and every
            // request shares it.
            object staticFileHandler = staticFileHandlerType.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(null);
            ProcessRequestInternal = httpContext =>
                staticFileHandlerType.GetMethod("ProcessRequest").Invoke(staticFileHandler, new object[] {httpContext});
        }

        public VirtualFileCachePolicy Cache
        {
            get { return cache; }
        }

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string virtualPath = context.Request.CurrentExecutionFilePath;
            var cacheDependency = HostingEnvironment.VirtualPathProvider
                .GetCacheDependency(virtualPath, new[] { virtualPath }, DateTime.UtcNow);
            // VirtualTemplateProvider returns null when neither the application nor the template
            // has the file.
            if (cacheDependency == null)
            {
                ProcessRequestInternal(context);
                return;
            }

            HttpResponse response = context.Response;
            DateTime lastModified = cacheDependency.UtcLastModified.ToLocalTime();
            // Only the timestamp is needed, so the dependency is released right away.
            cacheDependency.Dispose();
            if (Modified(context.Request, lastModified))
            {
                response.Cache.SetMaxAge(Cache.MaxAge);
                response.Cache.SetLastModified(lastModified);

                ProcessRequestInternal(context);
            }
            else
            {
                response.StatusCode = (int)HttpStatusCode.NotModified;
                response.StatusDescription = "Not Modified";
                response.AddHeader("Content-Length", "0");
            }
        }

        private static bool Modified(HttpRequest httpRequest, DateTime lastModified)
        {
            DateTime ifModifiedSince;
            string header = httpRequest.Headers["If-Modified-Since"];
            // Example: a file changed at 10:00:00.750 and a header of 10:00:00 compare equal after
            // truncation, so the response is 304. A missing or unparsable header always counts as
            // modified.
            return header == null || !DateTime.TryParse(header, out ifModifiedSince) || (ifModifiedSince < ToWholeSeconds(lastModified));
        }

        private static DateTime ToWholeSeconds(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }
    }
}
