using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Hosting;
using GallaTix.Common;
using GallaTix.Configuration;
using GallaTix.Extensions.Internal;

namespace GallaTix.Extensions.Default.Internal
{
	public class WebApplicationLocalizerLoader : AbstractLanguageFileProvider
	{
		/// <summary>
		/// Falls back to a default section both when the "gallatix" section is absent and when
		/// reading it throws a configuration error.
		/// </summary>
		private GallaTixConfigurationSection GetGallaTixConfiguration()
		{
			try
			{
                return ConfigurationManager.GetSection("gallatix") as GallaTixConfigurationSection ?? new GallaTixConfigurationSection();
			}
			catch (ConfigurationErrorsException)
			{
			    return new GallaTixConfigurationSection();
			}
		}

        /// <summary>
        /// Builds "&lt;application root&gt;/&lt;InstallationRelativeUrl&gt;/localization" with the system's
        /// directory separator; outside a hosted site the application root is the base directory.
        /// </summary>
        protected override string GetDirectoryPath()
        {
            string mapPath = HostingEnvironment.MapPath("~") ?? AppDomain.CurrentDomain.BaseDirectory;
            string localizationFolderPath = Path.Combine(mapPath, GetGallaTixConfiguration().InstallationRelativeUrl.Replace('/', Path.DirectorySeparatorChar), "localization");
            return localizationFolderPath;
        }
	}
}
