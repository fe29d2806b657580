/*
 * Flags that choose what a search context fetches. Age, category, document type and language
 * facets are on by default, while best bets and skipping zero-hit facets are off.
 */
namespace GallaTix.Extensions.Internal
{
	public class SearchContextConfiguration : IGallaTixOverridable
	{
		public SearchContextConfiguration()
		{
			FetchAgeFacets = true;
			FetchBestBets = false;
			FetchCategoriesFacets = true;
			FetchDocumentTypeFacets = true;
			FetchLanguageFacets = true;
			IgnoreFacetsWithZeroHits = false;
		}

		internal bool FetchLanguageFacets { get; set; }
		
		internal bool FetchDocumentTypeFacets { get; set; }

		internal bool FetchCategoriesFacets { get; set; }

		internal bool FetchAgeFacets { get; set; }

		internal bool IgnoreFacetsWithZeroHits { get; set; }

		internal bool FetchBestBets { get; set; }
	}
}
