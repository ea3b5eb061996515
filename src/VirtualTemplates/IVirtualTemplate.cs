/*
 * Describes a source of template files and folders that VirtualTemplateProvider consults after the
 * application's own files, mirroring the members a VirtualPathProvider overrides.
 */
using System.Collections;
using System.Web.Caching;
using System.Web.Hosting;

namespace VirtualTemplates
{
    public interface IVirtualTemplate
    {
        bool FileExists(string virtualPath);
        VirtualFile GetFile(string virtualPath);
        bool DirectoryExists(string virtualDir);
        VirtualDirectory GetDirectory(string virtualDir);
        CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, System.DateTime utcStart);
        string GetFileHash(string virtualPath, IEnumerable virtualPathDependencies);
    }
}
