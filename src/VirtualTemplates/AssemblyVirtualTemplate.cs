/*
 * Exposes one assembly's embedded resources as a read-only file tree. The constructor opens the
 * resource set named after the assembly plus ".g" and builds every folder up front into a flat
 * list, while file lookups go straight to the resource manager. ResourceNameFor maps a virtual
 * path to a resource key, prefixed by an optional offset that names a resource subfolder acting as
 * the site root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;

namespace VirtualTemplates
{
    public class AssemblyVirtualTemplate : IVirtualTemplate
    {
        private readonly Assembly templateAssembly;
        /// <summary>
        /// Null, or a key prefix ending in a slash with no leading slash.
        /// </summary>
        private readonly string pathOffset;
        private readonly ResourceManager resourceManager;
        private readonly IList<VirtualDirectory> directories = new List<VirtualDirectory>();

        public AssemblyVirtualTemplate(Assembly templateAssembly, string pathOffset = null)
        {
            this.templateAssembly = templateAssembly;
            if (!String.IsNullOrEmpty(pathOffset))
            {
                // Example: "/Templates" becomes "/Templates/" and then "Templates/".
                this.pathOffset = VirtualPathUtility.AppendTrailingSlash(pathOffset);
                if (this.pathOffset.StartsWith("/"))
                    this.pathOffset = this.pathOffset.Substring(1);
            }
            resourceManager = new ResourceManager(templateAssembly.GetName().Name + ".g", templateAssembly)
            {
                IgnoreCase = true
            };
            // Runs last because building the tree needs both pathOffset and resourceManager.
            InitializeDirectories();
        }

        public bool FileExists(string virtualPath)
        {
            return resourceManager.GetObject(ResourceNameFor(virtualPath)) != null;
        }

        public VirtualFile GetFile(string virtualPath)
        {
            if (!FileExists(virtualPath))
                return null;
            return new AssemblyVirtualFile(resourceManager, ResourceNameFor(virtualPath), virtualPath);
        }

        public bool DirectoryExists(string virtualDir)
        {
            // ToAbsolute lets app-relative forms such as "~/css" match, and case is ignored.
            return directories.Any(d => d.VirtualPath.Equals(
                VirtualPathUtility.ToAbsolute(virtualDir), StringComparison.InvariantCultureIgnoreCase));
        }

        public VirtualDirectory GetDirectory(string virtualDir)
        {
            return directories.FirstOrDefault(d => d.VirtualPath.Equals(
                VirtualPathUtility.ToAbsolute(virtualDir), StringComparison.InvariantCultureIgnoreCase));
        }

        public CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
        {
            // Any change to the assembly file invalidates every path it serves, whichever path was
            // asked for.
            return new CacheDependency(templateAssembly.Location, utcStart);
        }

        public string GetFileHash(string virtualPath, IEnumerable virtualPathDependencies)
        {
            var hash = new HashCode();
            foreach (string dependency in virtualPathDependencies)
            {
                var file = new FileInfo(templateAssembly.Location);
                hash.Add(ResourceNameFor(dependency).GetHashCode());
                hash.Add(file.FullName.GetHashCode());
                hash.Add(file.LastWriteTimeUtc.GetHashCode());
            }
            return hash.ToString();
        }

        private string ResourceNameFor(string virtualPath)
        {
            // Example with offset "Templates/" and the application at the root: "/css/site.css"
            // becomes "Templates/css/site.css"; a null offset adds nothing.
            return pathOffset + VirtualPathUtility.MakeRelative("~/", virtualPath);
        }

        private void InitializeDirectories()
        {
            IEnumerable<string> names = resourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true)
                .Cast<DictionaryEntry>().Select(e => (string)e.Key);
            // Keys outside the offset are dropped and the offset is cut off, leaving keys relative
            // to the site root.
            if (pathOffset != null)
                names = names.Where(n => n.StartsWith(pathOffset, StringComparison.InvariantCultureIgnoreCase))
                    .Select(n => n.Substring(pathOffset.Length));
            InitializeDirectory(names, "/");
        }

        private AssemblyVirtualDirectory InitializeDirectory(IEnumerable<string> names, string virtualDir)
        {
            var subDirs = new List<AssemblyVirtualDirectory>();
            var files = new List<AssemblyVirtualFile>();
            // Groups keys by first segment: "css/site.css", "css/print.css" and "logo.png" give
            // the groups "css" and "logo.png".
            var groups = names.Select(n => new
                {
                    Name = n,
                    Slash = n.IndexOf('/')
                }).GroupBy(a => a.Slash == -1 ? a.Name : a.Name.Substring(0, a.Slash), a => a.Name);
            foreach (var group in groups)
            {
                string virtualName = VirtualPathUtility.AppendTrailingSlash(virtualDir) + group.Key;
                // The group's first key decides. With no slash it is a file; otherwise it is a
                // folder whose keys, stripped of "css/", are built recursively under "/css".
                if (group.First().IndexOf('/') == -1)
                    files.Add(new AssemblyVirtualFile(resourceManager, ResourceNameFor(virtualName), virtualName));
                else
                    subDirs.Add(InitializeDirectory(group.Select(n => n.Substring(group.Key.Length + 1)).ToList(), virtualName));
            }
            var directory = new AssemblyVirtualDirectory(subDirs, files, virtualDir);
            // Every folder at any depth lands here, children before parents, for DirectoryExists
            // and GetDirectory to search.
            directories.Add(directory);
            return directory;
        }
    }
}
