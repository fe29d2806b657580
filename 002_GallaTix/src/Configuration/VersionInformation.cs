using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Castle.Core.Internal;
using GallaTix.Extensions;

namespace GallaTix.Configuration
{
	/// <summary>
	/// Reports versions of loaded GallaTix assemblies. As an IGlobalService it is filtered out of
	/// per-index registration.
	/// </summary>
	public abstract class VersionInformation : IGlobalService, IGallaTixOverridable
	{
		public abstract string Plugin { get; }

		public Dictionary<string, string> AssemblyVersions
		{
			get 
			{
				var dict = new Dictionary<string, string>();
				var assemblies = AppDomain.CurrentDomain.GetAssemblies();
				// Dynamic assemblies with no file location are skipped because a file version
				// cannot be read without one. Two loaded assemblies with the same name would make
				// Add throw.
				assemblies.Where(y => y.GetName().Name.StartsWith("GallaTix") && !string.IsNullOrEmpty(y.Location)).ToList().ForEach(x => dict.Add(x.GetName().Name, FileVersionInfo.GetVersionInfo(x.Location).FileVersion));
				return dict;
			}
		}

	}
}
