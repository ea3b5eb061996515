using System;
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
            var cd = HostingEnvironment.VirtualPathProvider
                .GetCacheDependency(virtualPath, new[] { virtualPath }, DateTime.UtcNow);
            if (cd == null)
            {
                ProcessRequestInternal(context);
                return;
            }

            HttpResponse response = context.Response;
            DateTime d = cd.UtcLastModified.ToLocalTime();
            cd.Dispose();
            if (Modified(context.Request, d))
            {
                response.Cache.SetMaxAge(Cache.MaxAge);
                response.Cache.SetLastModified(d);

                ProcessRequestInternal(context);
            }
            else
            {
                response.StatusCode = 304;
                response.StatusDescription = "Not Modified";
                response.AddHeader("Content-Length", "0");
            }
        }

        private static bool Modified(HttpRequest httpRequest, DateTime lastModified)
        {
            DateTime d;
            string h = httpRequest.Headers["If-Modified-Since"];
            return h == null || !DateTime.TryParse(h, out d) || (d < ToShortDate(lastModified));
        }

        private static DateTime ToShortDate(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }
    }
}
