/*
 * Chooses and loads the EPiServer support assembly embedded as a resource in this assembly,
 * matched to the file version of the EPiServer.dll already loaded. The version's major and minor
 * parts select a resource name, falling back to lower minor versions. The resource bytes are
 * loaded as an assembly, and the first type implementing IEPiServerSupportInitialize is
 * instantiated and returned.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace GallaTix.EPiServer
{
    public abstract class InitializeEPiServerSupport
    {
        public abstract void Initialize();

        public static IEPiServerSupportInitialize LoadAssembly()
        {
            FileVersionInfo epiServerVersion = GetEPiServerVersion();
            int major = epiServerVersion.FileMajorPart;
            int minor = epiServerVersion.FileMinorPart;

            return LoadAssembly(major, minor);
        }

        internal static FileVersionInfo GetEPiServerVersion()
        {
            var asm = (from a in AppDomain.CurrentDomain.GetAssemblies() where a.ManifestModule.ScopeName.Equals("EPiServer.dll") select a).FirstOrDefault();

            if (asm == null) { throw new SystemException("the episerver.dll was not found in the app domain"); }

            // An assembly loaded without a file path has an empty Location, so the bare file name
            // is used instead.
            return FileVersionInfo.GetVersionInfo(!string.IsNullOrEmpty(asm.Location) ? asm.Location : "episerver.dll");
        }

        internal static string GetSupportedAssemblyName(string[] names, int major, int minor)
        {
            string templateName = "GallaTix.EPiServer.SupportAssemblies.GallaTix.EPiServer.Support.v{0}-{1}.dll";
            string fileName = string.Format(templateName, major, minor);
            // Only the minor part is lowered. Example: with major 7, minor 5 and only v7-1
            // embedded, it tries 7-5, 7-4, 7-3 and 7-2 and stops at 7-1. If nothing matches down
            // to 0, the v7-0 name is returned anyway.
            while (!names.Contains(fileName) && --minor >= 0)
            {
                fileName = string.Format(templateName, major, minor);
            }
            return fileName;
        }

        public static IEPiServerSupportInitialize LoadAssembly(int major, int minor)
        {
            var names = typeof(InitializeEPiServerSupport).Assembly.GetManifestResourceNames();
            var supportedFileName = GetSupportedAssemblyName(names, major, minor);
            var resourceAssembly = LoadAssembly(supportedFileName);

            // First throws InvalidOperationException if no type implements the interface, and
            // Activator.CreateInstance needs a public parameterless constructor on the chosen
            // type.
            var type = resourceAssembly.GetTypes().First(t => t.GetInterfaces().Contains(typeof(IEPiServerSupportInitialize)));
            return (IEPiServerSupportInitialize)Activator.CreateInstance(type);

        }

        private static Assembly LoadAssembly(string name)
        {
            byte[] assemblyBytes = null;

            using (var manifest = typeof(InitializeEPiServerSupport).Assembly.GetManifestResourceStream(name))
            {
                assemblyBytes = new byte[manifest.Length];
                manifest.Read(assemblyBytes, 0, assemblyBytes.Length);
            }

            var assembly = Assembly.Load(assemblyBytes);

            if (null == assembly)
            {
                throw new ArgumentException("Unable to load assembly: " + name);
            }

            return assembly;
        }
    }
}
