using System;

namespace GallaTix.Configuration
{
	internal class NoPluginVersion : VersionInformation
	{
		public override string Plugin
		{
			get { return string.Empty; }
		}

		public override string ToString()
		{
			// Throws KeyNotFoundException if no assembly named exactly GallaTix with a file
			// location is loaded.
			return string.Format("GallaTix .NET integration {0} - plugin: none (.Net {1})", AssemblyVersions["GallaTix"], Environment.Version);
		}

	}
}
