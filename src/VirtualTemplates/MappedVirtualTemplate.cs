/*
 * Exposes a physical folder as a template source. PhysicalPathFor turns every virtual path into a
 * file path under templatePath, and each member checks or wraps that path.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;

namespace VirtualTemplates
{
    public class MappedVirtualTemplate : IVirtualTemplate
    {
        private readonly string templatePath;

        public MappedVirtualTemplate(string templatePath)
        {
            this.templatePath = templatePath;
        }

        public bool FileExists(string virtualPath)
        {
            return File.Exists(PhysicalPathFor(virtualPath));
        }

        public VirtualFile GetFile(string virtualPath)
        {
            if (!FileExists(virtualPath))
                return null;
            return new MappedVirtualFile(new FileInfo(PhysicalPathFor(virtualPath)), virtualPath);
        }

        public bool DirectoryExists(string virtualDir)
        {
            return Directory.Exists(PhysicalPathFor(virtualDir));
        }

        /// <summary>
        /// Does not check existence; VirtualTemplateProvider calls it only after DirectoryExists
        /// has returned true.
        /// </summary>
        public VirtualDirectory GetDirectory(string virtualDir)
        {
            return new MappedVirtualDirectory(new DirectoryInfo(PhysicalPathFor(virtualDir)), virtualDir);
        }

        public CacheDependency GetCacheDependency(string virtualPath,
            IEnumerable virtualPathDependencies,
            DateTime utcStart)
        {
            // Watches only the requested file, not the other dependencies.
            return new CacheDependency(PhysicalPathFor(virtualPath), utcStart);
        }

        public string GetFileHash(string virtualPath, IEnumerable virtualPathDependencies)
        {
            var hash = new HashCode();
            // Each dependency adds its full path and last write time, so editing any listed file
            // changes the result.
            foreach (string dependency in virtualPathDependencies)
            {
                var file = new FileInfo(PhysicalPathFor(dependency));
                hash.Add(file.FullName.GetHashCode());
                hash.Add(file.LastWriteTimeUtc.GetHashCode());
            }
            return hash.ToString();
        }

        private string PhysicalPathFor(string virtualPath)
        {
            // Example: templatePath "C:\Templates" and "~/views/home.cshtml" give
            // "views\home.cshtml", then "C:\Templates\views\home.cshtml" on Windows.
            string relativePath = VirtualPathUtility.MakeRelative("~/", virtualPath).Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(templatePath, relativePath);
        }
    }
}
