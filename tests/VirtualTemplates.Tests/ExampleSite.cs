/*
 * Sets up an in-process ASP.NET host over a throwaway copy of the example site, so tests can send
 * requests and run code inside the site's application domain. ExampleSite builds the copy once and
 * is shared by every test class in the "Example site" xunit collection. SiteHost is created in the
 * site's domain and reached by remoting. Each Get becomes a Request whose overrides feed in the
 * path, query and If-Modified-Since, and collect status, headers and body into a serializable
 * Answer that travels back. Dispose deletes the whole temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace VirtualTemplates.Tests
{
    // The example site, copied with its mapped template into a new folder, the built assemblies in its bin,
    // and run in Mono's ASP.NET runtime in-process.
    public class ExampleSite : IDisposable
    {
        /// <summary>
        /// A random name under the temp folder gives each fixture instance its own copy, which
        /// Dispose deletes recursively.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ExampleSite()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string example = baseDir;
            // Walks up from the test output folder, one parent at a time, to the first ancestor
            // that contains example/Site.
            while (!Directory.Exists(Path.Combine(example, "example", "Site")))
                example = Path.GetDirectoryName(example.TrimEnd(Path.DirectorySeparatorChar));
            Copy(Path.Combine(example, "example", "Site"), Path.Combine(root, "Site"));
            // The mapped template is placed beside the site, not inside it, at the path
            // MappedTemplate exposes so tests can reach its files.
            Copy(Path.Combine(example, "example", "MappedTemplate"), MappedTemplate);
            Directory.CreateDirectory(Path.Combine(root, "Site", "bin"));
            // Every built assembly goes into the site's bin, including the one defining SiteHost,
            // which the new domain must be able to load; overwriting replaces any file of the same
            // name the site already ships in bin.
            foreach (string dll in Directory.GetFiles(baseDir, "*.dll"))
                File.Copy(dll, Path.Combine(root, "Site", "bin", Path.GetFileName(dll)), true);
            // Creates a new application domain rooted at the copied site and instantiates SiteHost
            // there; the cast works on the returned proxy because SiteHost derives from
            // MarshalByRefObject.
            Host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", Path.Combine(root, "Site"));
            Host.Get("/List.aspx"); // the first request runs Global.asax's Application_Start
        }

        public SiteHost Host { get; private set; }

        public string MappedTemplate
        {
            get { return Path.Combine(root, "MappedTemplate"); }
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Copies a folder tree recursively; File.Copy without overwrite throws on an existing
        /// target, which a fresh random root avoids.
        /// </summary>
        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }

    /// <summary>
    /// xunit creates ExampleSite once for all classes marked [Collection("Example site")], disposes
    /// it after them, and runs tests of one collection one at a time.
    /// </summary>
    [CollectionDefinition("Example site")]
    public class ExampleSiteCollection : ICollectionFixture<ExampleSite>
    {
    }

    /// <summary>
    /// Serializable so it is copied by value across the domain boundary back to the tests; header
    /// names compare case-insensitively.
    /// </summary>
    [Serializable]
    public class Answer
    {
        public int Status;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body;
    }

    // Lives in the site's application domain: runs requests through the whole pipeline, and code given by the tests.
    public class SiteHost : MarshalByRefObject
    {
        /// <summary>
        /// Splits at '?' and uses only the first two pieces: "/List.aspx?dir=~/lib" gives path
        /// "/List.aspx" and query "dir=~/lib"; with no '?', the query is empty.
        /// </summary>
        public Answer Get(string path, string ifModifiedSince = null)
        {
            string[] parts = path.Split('?');
            var request = new Request(parts[0], parts.Length > 1 ? parts[1] : "", ifModifiedSince);
            HttpRuntime.ProcessRequest(request);
            // Decodes the bytes collected through both SendResponse overrides as UTF-8 into the
            // Answer.
            request.Answer.Body = Encoding.UTF8.GetString(request.Body.ToArray());
            return request.Answer;
        }

        /// <summary>
        /// Invokes the delegate in the site's domain with arg and returns its result, after
        /// installing a bare HttpContext.
        /// </summary>
        public TResult Run<TArg, TResult>(Func<TArg, TResult> code, TArg arg)
        {
            // Outside a request, Mono's own VirtualDirectory of the site lists nothing.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", TextWriter.Null));
            return code(arg);
        }

        /// <summary>
        /// Returning null gives the remote object an unlimited lease, so its proxy stays usable
        /// however long the tests sharing the fixture take.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Reports the full rooted path as file and URI path with empty path info, and records
        /// whatever the runtime sends back instead of writing it out.
        /// </summary>
        private class Request : SimpleWorkerRequest
        {
            private readonly string path;
            private readonly string ifModifiedSince;

            /// <summary>
            /// The base gets the page without its leading slash, "List.aspx" for "/List.aspx",
            /// while the overrides below return the path as given.
            /// </summary>
            public Request(string path, string query, string ifModifiedSince)
                : base(path.Substring(1), query, TextWriter.Null)
            {
                this.path = path;
                this.ifModifiedSince = ifModifiedSince;
            }

            public readonly Answer Answer = new Answer();
            public readonly MemoryStream Body = new MemoryStream();

            public override string GetFilePath()
            {
                return path;
            }

            public override string GetUriPath()
            {
                return path;
            }

            public override string GetPathInfo()
            {
                return "";
            }

            /// <summary>
            /// Only If-Modified-Since is supplied, null when the test passed none; every other
            /// known header comes from the base.
            /// </summary>
            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderIfModifiedSince ? ifModifiedSince : base.GetKnownRequestHeader(index);
            }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                Answer.Status = statusCode;
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                Answer.Headers[GetKnownResponseHeaderName(index)] = value;
            }

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                Body.Write(data, 0, length);
            }

            /// <summary>
            /// Reads the whole file and writes just the requested range, with offset and length
            /// cast to int.
            /// </summary>
            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                byte[] data = File.ReadAllBytes(filename);
                Body.Write(data, (int)offset, (int)length);
            }
        }
    }
}
