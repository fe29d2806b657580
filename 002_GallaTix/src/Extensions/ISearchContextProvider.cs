using GallaTix.Domain;

namespace GallaTix.Extensions
{
    /// <summary>
    /// The SearchContext returned here is the type that ISearchResultProvider and the translator's
    /// search methods take.
    /// </summary>
    public interface ISearchContextProvider : IGallaTixOverridable
    {
        /// <summary>
        /// Fetches all the metadata available, in an object that can 
        /// be used while constructing the UI for the search engine
        /// </summary>
        /// <param name="uiLanguage">The language for which to fetch UI metadata from the service</param>
        /// <returns></returns>
        SearchContext Fetch(string uiLanguage);
    }
}
