/*
 * Supplies version information for the EPiServer plugin: the plugin name, and a text combining the
 * GallaTix.EPiServer assembly version, the major and minor file version of the loaded
 * EPiServer.dll and the .NET runtime version.
 */
using GallaTix.Configuration;
using GallaTix.Extensions.Internal;
using System.Diagnostics;

namespace GallaTix.EPiServer
{
    public class EPiServerVersion : VersionInformation
    {
        public override string Plugin
        {
            get { return "EPiServer"; }
        }

        public override string ToString()
        {
            FileVersionInfo versionInfo = InitializeEPiServerSupport.GetEPiServerVersion();

            return string.Format("GallaTix .NET integration {0} - plugin: EPiServer (EPiServer {1}.{2}, .Net {3})",
                AssemblyVersions["GallaTix.EPiServer"],
                versionInfo.FileMajorPart,
                versionInfo.FileMinorPart,
                System.Environment.Version);
        }
    }
}
