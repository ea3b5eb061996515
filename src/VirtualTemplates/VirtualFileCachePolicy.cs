/*
 * Holds the max-age sent on virtual file responses, one day by default.
 */
using System;

namespace VirtualTemplates
{
    public class VirtualFileCachePolicy
    {
        public VirtualFileCachePolicy()
        {
            MaxAge = TimeSpan.FromDays(1);
        }

        public TimeSpan MaxAge { get; set; }
    }
}
