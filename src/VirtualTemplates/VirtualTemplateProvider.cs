/*
 * Layers a template source behind the previously registered VirtualPathProvider, which the base
 * calls reach. The application's own files take priority and the template only fills gaps.
 * Directories are the exception: MergedVirtualDirectory merges them so listings show both sides.
 */
using System;
using System.Collections;
using System.Web.Caching;
using System.Web.Hosting;

namespace VirtualTemplates
{
    public class VirtualTemplateProvider : VirtualPathProvider
    {
        private readonly IVirtualTemplate virtualTemplate;

        public VirtualTemplateProvider(IVirtualTemplate virtualTemplate)
        {
            this.virtualTemplate = virtualTemplate;
        }

        public override bool FileExists(string virtualPath)
        {
            return base.FileExists(virtualPath) || virtualTemplate.FileExists(virtualPath);
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            // Checking the base first keeps a real file from being shadowed by a template file at
            // the same path.
            if (!base.FileExists(virtualPath))
                return virtualTemplate.GetFile(virtualPath);
            return base.GetFile(virtualPath);
        }

        public override bool DirectoryExists(string virtualDir)
        {
            return base.DirectoryExists(virtualDir) || virtualTemplate.DirectoryExists(virtualDir);
        }

        public override VirtualDirectory GetDirectory(string virtualDir)
        {
            var fileDirectory = base.GetDirectory(virtualDir);
            // Without a template folder, the base result passes through unmerged.
            if (!virtualTemplate.DirectoryExists(virtualDir))
                return fileDirectory;
            return new MergedVirtualDirectory(fileDirectory, virtualTemplate.GetDirectory(virtualDir));
        }

        public override CacheDependency GetCacheDependency(string virtualPath,
            IEnumerable virtualPathDependencies,
            DateTime utcStart)
        {
            if (base.FileExists(virtualPath))
                return base.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart);
            // Null means neither side has the file; VirtualFileHandler then serves it without
            // cache headers.
            if (!virtualTemplate.FileExists(virtualPath))
                return null;
            return virtualTemplate.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart);
        }

        public override string GetFileHash(string virtualPath, IEnumerable virtualPathDependencies)
        {
            // The hash comes from the same side that serves the file, so a template hash never
            // stands for an application file.
            if (base.FileExists(virtualPath))
                return base.GetFileHash(virtualPath, virtualPathDependencies);
            if (!virtualTemplate.FileExists(virtualPath))
                return null;
            return virtualTemplate.GetFileHash(virtualPath, virtualPathDependencies);
        }
    }
}
