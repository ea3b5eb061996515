/*
 * Serves one embedded resource as a virtual file, using the resource manager and resource name
 * fixed when AssemblyVirtualTemplate builds it.
 */
using System.IO;
using System.Resources;
using System.Web.Hosting;

namespace VirtualTemplates
{
    internal class AssemblyVirtualFile : VirtualFile
    {
        private readonly ResourceManager resourceManager;
        private readonly string resourceName;

        public AssemblyVirtualFile(ResourceManager resourceManager, string resourceName, string virtualPath)
            : base(virtualPath)
        {
            this.resourceManager = resourceManager;
            this.resourceName = resourceName;
        }

        public override Stream Open()
        {
            // Expects the resource value to be a stream: a missing resource yields null, and any
            // other value type makes the cast throw.
            return (Stream)resourceManager.GetObject(resourceName);
        }
    }
}
