/*
 * Reads the "gallatix" configuration section, either from the running application's configuration
 * or from a named config file. It exposes the search index and component collections plus the
 * install path, auto-configure and logging settings. Each property reads its raw value through the
 * base indexer, so an attribute left out of the file yields its declared default. Both Get
 * overloads return a fresh section instead of null when the file has no "gallatix" section.
 */
using System;
using System.Configuration;
using IO = System.IO;
using GallaTix.Common;
using GallaTix.Logging;

namespace GallaTix.Configuration
{
    public class GallaTixConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("searchIndices")]
        public SearchIndexConfigurationCollection SearchIndices
        {
            get{ return base["searchIndices"] as SearchIndexConfigurationCollection; }
        }

        [ConfigurationProperty("components")]
        public ComponentsConfigurationCollection Components
        {
            get{ return base["components"] as ComponentsConfigurationCollection; }
        }

        [ConfigurationProperty("installationRelativeUrl", DefaultValue = "gallatix", IsRequired = false)]
        internal string InstallationRelativeUrl
        {
            get { return base["installationRelativeUrl"] as string; }
        }

        /// <summary>
        /// The stored value is turned back into text and parsed, so the default true reads as true
        /// when the attribute is absent.
        /// </summary>
        [ConfigurationProperty("autoConfigure", DefaultValue = true, IsRequired = false)]
        public bool AutoConfigure
        {
            get { return bool.Parse(base["autoConfigure"].ToString()); }
        }

        /// <summary>
        /// Throws a plain Exception naming the path when no file exists there, before any
        /// configuration parsing is tried.
        /// </summary>
        internal static GallaTixConfigurationSection Get(String path)
        {
            try
            {
                if (!IO.File.Exists(path))
                    throw new Exception(String.Format("File {0} not found!", path));

                var map = new ExeConfigurationFileMap()
                {
                    ExeConfigFilename = path
                };
                // The file is opened as if it were an executable's configuration, which lets it
                // sit at any path on disk.
                return (ConfigurationManager
                    .OpenMappedExeConfiguration(map,
                    ConfigurationUserLevel.None).GetSection("gallatix") as GallaTixConfigurationSection) ?? new GallaTixConfigurationSection();
            }
            catch (ConfigurationErrorsException ex)
            {
                throw ex;
            }
        }

        public static GallaTixConfigurationSection Get()
        {
            try
            {
                // Reads from the application's own configuration file rather than a mapped one.
                return ConfigurationManager.GetSection("gallatix") as GallaTixConfigurationSection ?? new GallaTixConfigurationSection();
            }
            catch (ConfigurationErrorsException ex)
            {
                throw ex;
            }
        }

        [ConfigurationProperty("logLevel", DefaultValue = LogLevel.Off, IsRequired = false)]
        public LogLevel LogLevel
        {
            // Parses the string form of the stored value into LogLevel; when logLevel is absent
            // the declared default Off is parsed.
            get { return EnumHelper.Parse<LogLevel>(base["logLevel"].ToString()); }
        }

        [ConfigurationProperty("logFile", DefaultValue = "gallatix.log", IsRequired = false)]
        public string LogFile
        {
            get { return base["logFile"].ToString(); }
        }
    }
}
