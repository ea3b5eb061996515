/*
 * Presents the application's folder and a template folder as one directory, keeping the base
 * folder's virtual path. Folders present on both sides, matched by name ignoring case, are merged
 * recursively, while for files the base side wins on a name clash. Both listings come back sorted
 * by name. Nothing is cached, so each enumeration reads both sides again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Hosting;

namespace VirtualTemplates
{
    internal class MergedVirtualDirectory : VirtualDirectory
    {
        private readonly VirtualDirectory baseDirectory;
        private readonly VirtualDirectory additionalDirectory;

        public MergedVirtualDirectory(VirtualDirectory baseDirectory, VirtualDirectory additionalDirectory)
            : base(baseDirectory.VirtualPath)
        {
            this.baseDirectory = baseDirectory;
            this.additionalDirectory = additionalDirectory;
        }

        public override IEnumerable Children
        {
            get { return Directories.Cast<object>().Concat(Files.Cast<object>()); }
        }

        public override IEnumerable Directories
        {
            get
            {
                // Example: base "Home" and "Shared" with template "shared" and "Admin" give Admin,
                // Home and a merged Shared.
                return MergedDirectories(baseDirectory.Directories.Cast<VirtualDirectory>(),
                    additionalDirectory.Directories.Cast<VirtualDirectory>())
                    .OrderBy(d => d.Name);
            }
        }

        public override IEnumerable Files
        {
            get
            {
                return MergedFiles(baseDirectory.Files.Cast<VirtualFile>(),
                    additionalDirectory.Files.Cast<VirtualFile>())
                    .OrderBy(f => f.Name);
            }
        }

        private static IEnumerable<VirtualDirectory> MergedDirectories(
            IEnumerable<VirtualDirectory> baseDirectories,
            IEnumerable<VirtualDirectory> additionalDirectories)
        {
            var directories = new List<VirtualDirectory>();
            var additional = new List<VirtualDirectory>(additionalDirectories);
            foreach (var baseDir in baseDirectories)
            {
                // SingleOrDefault throws if two template folders share a name when case is
                // ignored.
                var additionalDir = additional.SingleOrDefault(d =>
                    d.Name.Equals(baseDir.Name, StringComparison.InvariantCultureIgnoreCase));
                if (additionalDir == null)
                    directories.Add(baseDir);
                else
                {
                    // Removing the matched folder keeps the AddRange below, which appends the
                    // template-only folders, from adding it a second time.
                    additional.Remove(additionalDir);
                    directories.Add(new MergedVirtualDirectory(baseDir, additionalDir));
                }
            }
            directories.AddRange(additional);
            return directories;
        }

        private static IEnumerable<VirtualFile> MergedFiles(
            IEnumerable<VirtualFile> baseFiles,
            IEnumerable<VirtualFile> additionalFiles)
        {
            // baseFiles is enumerated once for output and again for each template file's name
            // check; for mapped folders, each pass is a fresh disk listing.
            Func<string, bool> fileExists =
                name => baseFiles.Any(f => f.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            foreach (var file in baseFiles)
                yield return file;
            foreach (var file in additionalFiles.Where(f => !fileExists(f.Name)))
                yield return file;
        }
    }
}
