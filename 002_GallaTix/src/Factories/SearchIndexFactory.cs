/*
 * Builds a ready-to-use SearchIndex for a named index and culture. The static entry point resolves
 * the factory implementation from the root container, so a registered override can replace it. The
 * implementation then resolves the index from that index's own child container and sets it up.
 */
using System.Globalization;
using System.Threading;
using GallaTix.Common;
using GallaTix.Configuration;
using GallaTix.Extensions;
using GallaTix.SearchIndexes;

namespace GallaTix.Factories
{
    public static class SearchIndexFactory
    {
        public static SearchIndex GetSearchIndex(string searchIndexName)
        {
            // Uses the thread's formatting culture (CurrentCulture), not the UI culture.
            return GetSearchIndex(searchIndexName, Thread.CurrentThread.CurrentCulture);
        }

        public static SearchIndex GetSearchIndex(string searchIndexName, CultureInfo cultureInfo)
        {
            return IoC.Container.Resolve<SearchIndexFactoryImplementation>().GetSearchIndex(searchIndexName, cultureInfo);
        }
    }

    public class SearchIndexFactoryImplementation : IGlobalService, IGallaTixOverridable
    {
        /// <summary>
        /// The index from its own container, with its culture and the search context of that
        /// culture's language.
        /// </summary>
        public virtual SearchIndex GetSearchIndex(string searchIndexName, CultureInfo cultureInfo)
        {
            // An unknown index name throws KeyNotFoundException from IoC.SearchIndexContainer
            // before anything is resolved.
            var searchIndex = IoC.SearchIndexContainer(searchIndexName).Resolve<SearchIndex>();
            searchIndex.CultureInfo = cultureInfo;
            searchIndex.SearchContext = SearchContextFactory.Get(searchIndexName, cultureInfo.TwoLetterISOLanguageName);
            // Initialize is called last, after CultureInfo and SearchContext have been set.
            searchIndex.Initialize();
            return searchIndex;
        }
    }
}
