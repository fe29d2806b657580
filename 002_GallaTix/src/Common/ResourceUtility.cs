/*
 * Opens an assembly's embedded manifest resources by exact name, rewound to the start. One
 * overload reports a missing resource through its return value, and the other throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GallaTix.Common
{
    internal static class ResourceUtility
    {
        internal static bool GetResourceStream(Assembly assembly, string resourceName, out Stream stream)
        {
            stream = null;
            var resources = assembly.GetManifestResourceNames().ToList();
            // The lookup is an exact, case-sensitive match against the manifest names; on a miss
            // the stream stays null.
            if (!resources.Contains(resourceName))
            {
                return false;
            }

            stream = assembly.GetManifestResourceStream(resourceName);
            stream.Seek(0, SeekOrigin.Begin);
            return true;
        }

        internal static Stream GetResourceStream(Assembly assembly, string resourceName)
        {
            Stream stream = null;
            var resources = assembly.GetManifestResourceNames().ToList();
            // Unlike the overload above, a missing resource throws here instead of returning
            // false.
            if (!resources.Contains(resourceName))
            {
                throw new Exception("config file stream not found");
            }

            stream = assembly.GetManifestResourceStream(resourceName);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }
    }
}
