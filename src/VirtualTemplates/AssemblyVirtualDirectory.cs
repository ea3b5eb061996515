/*
 * Represents one folder of the resource tree built by AssemblyVirtualTemplate. It holds prebuilt
 * lists of subfolders and files, and Children yields the subfolders first and then the files.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Hosting;

namespace VirtualTemplates
{
    internal class AssemblyVirtualDirectory : VirtualDirectory
    {
        private readonly IEnumerable<AssemblyVirtualDirectory> directories;
        private readonly IEnumerable<AssemblyVirtualFile> files;

        public AssemblyVirtualDirectory(
            IEnumerable<AssemblyVirtualDirectory> directories,
            IEnumerable<AssemblyVirtualFile> files,
            string virtualPath)
            : base(virtualPath)
        {
            this.directories = directories;
            this.files = files;
        }

        public override IEnumerable Children
        {
            // Casting both sides to object lets the two typed lists join into one sequence, with
            // directories before files.
            get { return Directories.Cast<object>().Concat(Files.Cast<object>()); }
        }

        public override IEnumerable Directories
        {
            get { return directories; }
        }

        public override IEnumerable Files
        {
            get { return files; }
        }
    }
}
