/*
 * Builds a table of translated terms per language from XML lexicons and answers lookups by key.
 * The constructor loads the embedded resources whose names end in "lang.xml" first, then merges
 * the files named by the loader on top, so a user term replaces a default term with the same path.
 * Each table maps an element path under the gallatix element, such as "/gallatix/search", to that
 * element's text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml;
using GallaTix.Extensions;
using GallaTix.UI;

public class DefaultLocalizer : ILocalizable, IGallaTixOverridable
{
    /// <summary>
    /// Maps a language key to a table of element path → translated text; it is filled once in the
    /// constructor.
    /// </summary>
    private readonly IDictionary<string, IDictionary<string, string>> lexicons;
   
    private CultureInfo _cultureInfo;

    public DefaultLocalizer(ILocalizerLoader loader)
    {
        lexicons = new Dictionary<string, IDictionary<string, string>>();
        LoadLexicons(loader,lexicons);
    }

    public string Get(string key, string language)
    {
        try
        {
            // Both lookups can miss, so one catch covers an unknown language and an unknown key;
            // the key is lowercased before lookup.
            return lexicons[language][key.ToLower()];
        }
        catch (KeyNotFoundException)
        {
            return "No translation found for key '" + key + "' in language '" + language + "'";
        }
    }       

    public string Get(string key)
    {
        // The language is the two-letter code of the CultureInfo property, so that property has to
        // be set before this overload is called.
        return Get(key.ToLower(), CultureInfo.TwoLetterISOLanguageName);
    }

    public CultureInfo CultureInfo
    {
        get
        {
            return _cultureInfo;
        }
        set
        {
            _cultureInfo = value;
        }
    }
    
    private static void LoadLexicons(ILocalizerLoader loader, IDictionary<string, IDictionary<string, string>> lexicons)
    {            
        foreach (var lexicon in GetDefaultLexicons())
        {
            var doc = new XmlDocument();
            // A null resolver stops the parser from fetching external entities or DTDs while
            // loading.
            doc.XmlResolver = null;
            doc.LoadXml(lexicon.Value);
            // Only the first gallatix node under a language element is read, and every path key
            // starts at "/gallatix".
            var gallaTixNode = doc.SelectSingleNode("/languages/language/gallatix");
            var termsInLexicon = new Dictionary<string, string>();
            AddTermsToLexicon(gallaTixNode, "/gallatix", termsInLexicon);
            lexicons[lexicon.Key] = termsInLexicon;
        }
                   
        // Load user specified lexicons
        foreach (var lexicon in loader.GetUserSpecifiedLanguageFiles())
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(lexicon.Value);
            var gallaTixNode = doc.SelectSingleNode("/languages/language/gallatix");
            var termsInLexicon = new Dictionary<string, string>();
            // A language the defaults lack gets a new table; a known language keeps its table and
            // its default terms.
            if (!lexicons.ContainsKey(lexicon.Key))
            {
                lexicons.Add(lexicon.Key, termsInLexicon);
            }
            AddTermsToLexicon(gallaTixNode, "/gallatix", lexicons[lexicon.Key]);
        }
           
        
    }

    private static Dictionary<string, string> GetDefaultLexicons()
    {
        Dictionary<string, string> lexicons = new Dictionary<string, string>();            
        var assembly = Assembly.GetAssembly(typeof(UIAssembly));
        List<string> lexiconFiles = assembly.GetManifestResourceNames().Where(f => f.EndsWith("lang.xml")).ToList();
        // The language key is the two characters at position 30 of the resource name; a second
        // resource giving the same key makes Add throw.
        lexiconFiles.ForEach(f => { using (var reader = new StreamReader(assembly.GetManifestResourceStream(f))) lexicons.Add(f.Substring(30, 2), reader.ReadToEnd()); });
        return lexicons;
    }

    private static void AddTermsToLexicon(XmlNode currentNode, string currentPath, IDictionary<string, string> lexicon)
    {
        foreach (var childNode in currentNode.ChildNodes)
        {
            // A text child stores its value under the element path, e.g.
            // <gallatix><search>Find</search></gallatix> gives "/gallatix/search" → "Find".
            if (((XmlNode)childNode).NodeType == XmlNodeType.Text)
            {
                lexicon[currentPath] = ((XmlNode)childNode).Value;
            }
            else
            {
                // Each nested element adds its name to the path and recurses, so deeper text gets
                // keys like "/gallatix/a/b".
                AddTermsToLexicon(((XmlNode)childNode), currentPath + "/" + ((XmlNode)childNode).Name, lexicon);
            }
        }
    }        
    
}
