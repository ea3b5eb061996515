/*
 * Wraps a physical folder as a virtual directory whose listings are read from disk on every
 * enumeration, so they show current contents.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Web;

namespace VirtualTemplates
{
    internal class MappedVirtualDirectory : VirtualDirectory
    {
        private readonly DirectoryInfo directoryInfo;

        public MappedVirtualDirectory(DirectoryInfo directoryInfo, string virtualPath)
            : base(virtualPath)
        {
            this.directoryInfo = directoryInfo;
        }

        public override IEnumerable Children
        {
            get { return Directories.Cast<object>().Concat(Files.Cast<object>()); }
        }

        public override IEnumerable Directories
        {
            get
            {
                // Each child's virtual path is this folder's path with a trailing slash plus the
                // child's name; for example, "/views" and "Home" give "/views/Home".
                return directoryInfo.GetDirectories()
                    .Select(d => new MappedVirtualDirectory(d, VirtualPathUtility.AppendTrailingSlash(VirtualPath) + d.Name));
            }
        }

        public override IEnumerable Files
        {
            get
            {
                return directoryInfo.GetFiles()
                    .Select(f => new MappedVirtualFile(f, VirtualPathUtility.AppendTrailingSlash(VirtualPath) + f.Name));
            }
        }
    }
}
