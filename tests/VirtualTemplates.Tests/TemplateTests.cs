/*
 * Checks, against the shared example site, how the mapped-folder template and the assembly
 * template merge into the site's virtual paths. Requests show that pages and static files from
 * both are served, even under paths in another letter case, and that List.aspx lists site and
 * template entries together. Code run in the site's domain through Run queries the
 * VirtualPathProvider directly: walking directories, checking existence, detecting changes through
 * hashes and cache dependencies, and building an AssemblyVirtualTemplate with a path offset.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web.Hosting;
using Xunit;

namespace VirtualTemplates.Tests
{
    [Collection("Example site")]
    public class TemplateTests
    {
        private readonly ExampleSite exampleSite;
        private readonly SiteHost site;

        public TemplateTests(ExampleSite exampleSite)
        {
            this.exampleSite = exampleSite;
            site = exampleSite.Host;
        }

        /// <summary>
        /// Pages are executed, so the expected text has Request.Path filled in; the last case
        /// reaches the same embedded file as the one before it through a path in other letter case.
        /// </summary>
        [Theory]
        [InlineData("/Mapped.aspx", "<p>Page of the mapped template at /Mapped.aspx</p>\n")]
        [InlineData("/Assembly.aspx", "<p>Page of the assembly template at /Assembly.aspx</p>\n")]
        [InlineData("/content/MappedContent.aspx", "<p>Subfolder page of the mapped template at /content/MappedContent.aspx</p>\n")]
        [InlineData("/lib/AssemblyLib.aspx", "<p>Subfolder page of the assembly template at /lib/AssemblyLib.aspx</p>\n")]
        [InlineData("/lib/assembly-lib.css", "/* lib/assembly-lib.css */\n")]
        [InlineData("/LIB/Assembly-Lib.CSS", "/* lib/assembly-lib.css */\n")]
        public void TemplateFileIsServed(string path, string text)
        {
            Answer answer = site.Get(path);

            Assert.Equal(200, answer.Status);
            Assert.Equal(text, answer.Body);
        }

        /// <summary>
        /// The root mixes site files such as Global.asax with template files such as Mapped.aspx,
        /// and subfolders list entries from both sources.
        /// </summary>
        [Theory]
        [InlineData("~/", "/App_Code /bin /content /lib /Assembly.aspx /assembly.css /assembly.js /Global.asax /List.aspx "
            + "/Mapped.aspx /mapped.css /mapped.txt /web.config")]
        [InlineData("~/content", "/content/MappedContent.aspx /content/mapped-content.css /content/shared.css")]
        [InlineData("~/lib", "/lib/AssemblyLib.aspx /lib/assembly-lib.css")]
        public void ListingMergesSiteAndTemplates(string dir, string entries)
        {
            Answer answer = site.Get("/List.aspx?dir=" + dir);

            // Replacing "~/" with "/" and newlines with spaces turns the printed listing into the
            // single compared line.
            Assert.Equal(entries, answer.Body.Replace("~/", "/").Trim().Replace("\n", " "));
        }

        [Fact]
        public void ListedDirectoriesReachTheirFiles()
        {
            string[] answer = site.Run(dir =>
            {
                var provider = HostingEnvironment.VirtualPathProvider;
                // Directories are taken from the root listing itself, so each listed
                // VirtualDirectory must enumerate and open its own files.
                var directories = provider.GetDirectory(dir).Directories.Cast<VirtualDirectory>().ToList();
                // Concatenates the raw text of every file in the named directory in ordinal name
                // order, so "MappedContent.aspx" comes before "mapped-content.css" because 'M'
                // sorts before 'm'.
                Func<string, string> read = name => string.Concat(directories.Single(d => d.Name == name).Files
                    .Cast<VirtualFile>().OrderBy(f => f.Name, StringComparer.Ordinal)
                    .Select(f => new StreamReader(f.Open()).ReadToEnd()));
                return new[]
                {
                    read("content"), read("lib"), provider.DirectoryExists("~/lib").ToString(),
                    provider.DirectoryExists("~/nowhere").ToString()
                };
            }, "~/");

            // Raw file text, so the page directive and the <%= %> block appear unrendered; content
            // joins two mapped-template files with the site's own shared.css.
            Assert.Equal(new[]
            {
                "<%@ Page Language=\"C#\" %><p>Subfolder page of the mapped template at <%= Request.Path %></p>\n"
                + "/* content/mapped-content.css */\n/* site's own shared.css */\n",
                "<%@ Page Language=\"C#\" %><p>Subfolder page of the assembly template at <%= Request.Path %></p>\n"
                + "/* lib/assembly-lib.css */\n",
                "True", "False"
            }, answer);
        }

        [Fact]
        public void PathOffsetServesItsFilesAtTheRoot()
        {
            string[] answer = site.Run(offset =>
            {
                // The template assembly is found because every built assembly was copied into the
                // site's bin.
                Assembly assembly = Assembly.Load("AssemblyTemplate");
                // With offset "lib", the embedded lib/assembly-lib.css answers at
                // ~/assembly-lib.css; without it, the same path is not found, as the expected
                // "False" shows.
                VirtualFile file = new AssemblyVirtualTemplate(assembly, offset).GetFile("~/assembly-lib.css");
                return new[]
                {
                    new StreamReader(file.Open()).ReadToEnd(),
                    new AssemblyVirtualTemplate(assembly).FileExists("~/assembly-lib.css").ToString()
                };
            }, "lib");

            Assert.Equal(new[] { "/* lib/assembly-lib.css */\n", "False" }, answer);
        }

        [Fact]
        public void MappedTemplateFileChangeIsDetected()
        {
            bool[] answer = site.Run(file =>
            {
                var provider = HostingEnvironment.VirtualPathProvider;
                var paths = new[] { "~/mapped.css" };
                // Hash and dependency are taken before the file is rewritten with its own content;
                // the loop then polls up to fifty times, 100 ms apart, for the dependency to
                // report the change.
                string hash = provider.GetFileHash(paths[0], paths);
                var dependency = provider.GetCacheDependency(paths[0], paths, DateTime.UtcNow);
                Thread.Sleep(100);
                File.WriteAllText(file, File.ReadAllText(file));
                for (int i = 0; i < 50 && !dependency.HasChanged; i++)
                    Thread.Sleep(100);
                return new[] { hash != provider.GetFileHash(paths[0], paths), dependency.HasChanged };
            }, Path.Combine(exampleSite.MappedTemplate, "mapped.css"));

            Assert.Equal(new[] { true, true }, answer);
        }

        [Fact]
        public void AssemblyTemplateAnswersForItsFilesOnly()
        {
            bool[] answer = site.Run(path =>
            {
                var provider = HostingEnvironment.VirtualPathProvider;
                Func<string, string[]> paths = p => new[] { p };
                // Dependency and hash must be non-null for a file of the assembly template and
                // null for a path that no source provides.
                return new[]
                {
                    provider.GetCacheDependency(path, paths(path), DateTime.UtcNow) != null,
                    provider.GetFileHash(path, paths(path)) != null,
                    provider.GetCacheDependency("~/nowhere.css", paths("~/nowhere.css"), DateTime.UtcNow) == null,
                    provider.GetFileHash("~/nowhere.css", paths("~/nowhere.css")) == null
                };
            }, "~/assembly.css");

            Assert.Equal(new[] { true, true, true, true }, answer);
        }
    }
}
