/*
 * Offers IVirtualTemplate as an abstract base class. All six members are abstract, so a subclass
 * must supply each one and inherits no shared behavior.
 */
using System;
using System.Collections;
using System.Web.Caching;
using System.Web.Hosting;

namespace VirtualTemplates
{
    internal abstract class VirtualTemplateContract : IVirtualTemplate
    {
        public abstract bool FileExists(string virtualPath);

        public abstract VirtualFile GetFile(string virtualPath);

        public abstract bool DirectoryExists(string virtualDir);

        public abstract VirtualDirectory GetDirectory(string virtualDir);

        public abstract CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart);

        public abstract string GetFileHash(string virtualPath, IEnumerable virtualPathDependencies);
    }
}
