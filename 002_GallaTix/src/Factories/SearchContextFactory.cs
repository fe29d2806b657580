/*
 * Caches search contexts in a search index container's SearchContexts, keyed "name-language", for
 * example "products-sv". Get returns the cached entry and refetches it from the provider when it
 * has expired. Set stores an entry directly. InvalidateSearchContexts expires the contexts held in
 * the main container.
 */
using GallaTix.Common;
using GallaTix.Domain;
using GallaTix.Extensions.Internal;

namespace GallaTix.Factories
{
	using Extensions;

	internal static class SearchContextFactory
	{
		public static SearchContext Get(string name, string uiLanguage)
		{
			var container =  IoC.SearchIndexContainer(name);
			var searchContexts = container.Resolve<SearchContexts>();
			var searchContextProvider = container.Resolve<ISearchContextProvider>();
			var configuration = container.Resolve<GallaTixSearchIndexConfiguration>();
			
			return Create(searchContexts, searchContextProvider, configuration, uiLanguage);
		}

		internal static void Set(string name, string uiLanguage, SearchContext searchContext)
		{
			var searchContexts = IoC.SearchIndexContainer(name).Resolve<SearchContexts>();
			searchContexts.Add(string.Format("{0}-{1}", name, uiLanguage), searchContext);
		}

		private static SearchContext Create(SearchContexts searchContexts, ISearchContextProvider searchContextProvider, GallaTixSearchIndexConfiguration configuration, string uiLanguage)
		{
			// The key uses configuration.Name, while Set uses its name argument. They address the
			// same entry only when both names are equal.
			var cacheKey = string.Format("{0}-{1}", configuration.Name, uiLanguage);
			if (searchContexts[cacheKey].Expired)
			{
				// Replaces the expired entry under the same key, and the indexer below then reads
				// it back.
				searchContexts.Add(cacheKey, searchContextProvider.Fetch(uiLanguage));
			}
			return searchContexts[cacheKey];
		}

		internal static void InvalidateSearchContexts()
		{
			var searchContexts = IoC.Container.Resolve<SearchContexts>();
			searchContexts.Expire();
		}
	}
}
