/*
 * Models for Razor templates. The base holds the template helper and reaches its translator
 * through it, and the popular-queries model adds a query list and a search URL. Its static helper
 * fetches those queries from the named search index, built for the translator's culture.
 */
using System.Collections.Generic;
using GallaTix.Factories;
using GallaTix.Extensions;

namespace GallaTix.ViewEngine
{
    public class RazorModelBase
    {
        public ITemplateHelper HtmlHelper { get; set; }
        /// <summary>
        /// Read through HtmlHelper on every access, so it throws if HtmlHelper is still null.
        /// </summary>
        public ILocalizable Translator { get { return HtmlHelper.Translator; } }
    }

    public class PopularQueriesModel : RazorModelBase
    {
        public List<string> Queries { get; set; }
        public string SearchUrl { get; set; }

        public PopularQueriesModel(ITemplateHelper htmlHelper, List<string> queries, string searchUrl)
        {
            HtmlHelper = htmlHelper;
            Queries = queries;
            SearchUrl = searchUrl;
        }

        public static List<string> GetPopularQueries(string language, int numberOfQueries, string searchIndexName, ILocalizable translator)
        {
            var searchIndex = SearchIndexFactory.GetSearchIndex(searchIndexName, translator.CultureInfo);
            var queries = searchIndex.GetPopularQueries(language, numberOfQueries);
            return queries;
        }
    }
}
