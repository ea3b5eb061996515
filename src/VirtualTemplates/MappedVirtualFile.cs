/*
 * Serves one physical file as a virtual file for MappedVirtualTemplate and MappedVirtualDirectory.
 */
using System.IO;
using System.Web.Hosting;

namespace VirtualTemplates
{
    internal class MappedVirtualFile : VirtualFile
    {
        private readonly FileInfo fileInfo;

        public MappedVirtualFile(FileInfo fileInfo, string virtualPath)
            : base(virtualPath)
        {
            this.fileInfo = fileInfo;
        }

        public override Stream Open()
        {
            // Opens the file read-only and lets other readers share it; the caller owns and
            // disposes the stream.
            return File.Open(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
