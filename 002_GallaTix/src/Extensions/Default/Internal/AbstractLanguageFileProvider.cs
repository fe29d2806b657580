using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using GallaTix.Configuration;

namespace GallaTix.Extensions.Default.Internal
{
    /// <summary>
    /// The AbstractLanguageFileProvider handles loading of user-defined language files for 
    /// localizing labels. This is done by scanning a directory for files structured as 
    /// "GallaTix.user.{language}.xml".
    /// </summary>
    public abstract class AbstractLanguageFileProvider : ILocalizerLoader, IGallaTixOverridable
    {
        /// <summary>
        /// Prefix part of file names containing user-defined language settings.
        /// </summary>
        private const string FileNamePrefix = "GallaTix.user.";

        /// <summary>
        /// Suffix part of file names containing user-defined language settings.
        /// </summary>
        private const string FileNameSuffix = ".xml";

        /// <summary>
        /// Abstract method to be implemented by subclasses to provide the directory path.
        /// </summary>
        /// <returns>Directory path</returns>
        protected abstract string GetDirectoryPath();

        /// <summary>
        /// Scan a given directory for user-defined language files.
        /// </summary>
        /// <returns>A dictionary mapping from language (two letter ISO language code) 
        /// to language file path.</returns>
        public IDictionary<string, string> GetUserSpecifiedLanguageFiles()
        {
            var language2Xml = new Dictionary<string, string>();
            // A missing directory is not an error; the site then simply has no user-defined
            // language files.
            if (!Directory.Exists(GetDirectoryPath()))
            {
                return new Dictionary<string, string> {};
            }
            // Matches names such as "GallaTix.user.sv.xml", but the key comes from the file
            // content, not from the name.
            var files = Directory.GetFiles(GetDirectoryPath(), FileNamePrefix + "*" + FileNameSuffix);
            foreach (var fileName in files)
            {
                var twoLetterLanguageCode = ExtractTwoLetterLanguageCode(fileName);
                // Two files declaring the same language overwrite each other; the last one
                // returned by GetFiles wins.
                language2Xml[twoLetterLanguageCode] = fileName;
            }
            return language2Xml;
        }

        /// <summary>
        /// Lookup the language code setting contained in a given language file.
        /// </summary>
        /// <param name="fileName">Path to a language file</param>
        /// <returns>Two letter ISO language code used by the language file</returns>
        public static string ExtractTwoLetterLanguageCode(string fileName)
        {
            // A null resolver stops the reader from fetching external DTDs or entities referenced
            // by the file.
            var settings = new XmlReaderSettings { XmlResolver = null };
            using (var reader = XmlReader.Create(fileName, settings))
            {
                var document = XDocument.Load(reader);
                // Lower-cased so keys match the lower-case culture codes used in lookups; a file
                // missing the language element or id attribute throws here.
                return document.Root.Element("language").Attribute("id").Value.ToLower();
            }
        }
    }
}
