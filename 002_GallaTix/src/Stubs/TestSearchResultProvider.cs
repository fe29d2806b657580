/*
 * Builds a fixed, fake search response for tests instead of querying an index. Fetch fills one
 * SearchResult from small helper methods: they echo the user query, read paging values from the
 * SearchRequest, and read facets and sort orders from SearchContext. It then generates 2 image
 * hits and 15 ordinary hits with repeatable lorem-ipsum text, cuts out the requested page, and
 * passes the finished response to the injected authorize filter. SearchContext must be set before
 * Fetch, and the request needs PageNumber and NumberOfHitsPerPage, since several helpers read
 * their Value.
 */
namespace GallaTix.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using GallaTix.Domain;
    using GallaTix.Domain.WebService;
    using GallaTix.Extensions;
    using SearchResponse = GallaTix.Domain.SearchResponse;
    using QueryRefinement = GallaTix.Domain.QueryRefinement;

    /// <summary>
    /// Search result provider for unit and integration tests.
    /// Mimics a search result with data.
    /// </summary>
    public class TestSearchResultProvider : ISearchResultProvider, IGallaTixOverridable
    {
        /// <summary>
        /// Fetch returns whatever this filter returns for the response it built.
        /// </summary>
        private readonly IAuthorizeFilter authorizeFilter;

        public TestSearchResultProvider(IAuthorizeFilter authorizeFilter)
        {
            this.authorizeFilter = authorizeFilter;
        }

        /// <summary>
        /// Read by Fetch through GetFoundInFacets, GetSortOrders and BuildHits, so if it is null
        /// Fetch throws NullReferenceException.
        /// </summary>
        public SearchContext SearchContext { get; set; }

        /// <summary>
        /// Searches som static data for the provided query.
        /// </summary>
        /// <param name="userQuery">An user query <see cref="string"/>.</param>
        /// <param name="request">A <see cref="SearchRequest"/>.</param>
        /// <param name="cultureInfo">A <see cref="CultureInfo"/> to perform the search with.</param>
        /// <returns>A <see cref="SearchResponse"/>.</returns>
        public SearchResponse Fetch(string userQuery, SearchRequest request, CultureInfo cultureInfo)
        {
            // The session id is a fixed value, so every fake response carries the same one.
            var retVal = new SearchResponse { SessionId = "123" };
            // Several of these helpers call Value on the request's nullable PageNumber or
            // NumberOfHitsPerPage, so a request missing either throws InvalidOperationException
            // here.
            var searchResult = new SearchResult
                {
                    BestBets = this.GetBestBets(request), 
                    Facets = this.GetFoundInFacets(request), 
                    Message = this.GetLocalizedUserInterfaceMessage(request, userQuery), 
                    NumberOfHitsPerPage = this.GetNumberOfHitsPerPaginationPage(request), 
                    PaginationFirstHitNumber = this.GetPaginationFirstHitNumber(request), 
                    PaginationNumber = this.GetPaginationNumber(request), 
                    SortOrders = this.GetSortOrders(request), 
                    TotalNumberOfHits = this.GetTotalNumberOfHits(request), 
                    TotalNumberOfPaginationPages = this.GetTotalNumberOfPaginationPages(request)
                };

            retVal.QueryRefinements = this.GetQueryRefinements(request, userQuery);
            retVal.UserQuery = this.GetSentQuerySanitized(userQuery);
            retVal.SentQueryUnderstood = this.GetSentQueryUnderstood(request);
            retVal.SpellingSuggestions = this.GetSpellingSuggestions(request, userQuery);
            // The response takes its index name from the request name, while the result below is
            // always labeled fakeIndex.
            retVal.SearchIndexName = request.Name;
            searchResult.SearchIndexName = "fakeIndex";
            searchResult.RequestName = request.Name;
            // Response is set before GetHits, so SearchHit.Create receives a result already linked
            // to its response.
            searchResult.Response = retVal;
            searchResult.Hits = this.GetHits(request, userQuery, searchResult);
            retVal.Results = new NamedList<SearchResult> { searchResult };
            searchResult.Response = retVal;
            return this.authorizeFilter.Filter(retVal);
        }

        private int GetTotalNumberOfPaginationPages(SearchRequest request)
        {
            // Rounds up, so 17 hits at 10 per page gives 2 pages, and 17 at 17 per page gives 1.
            // A null NumberOfHitsPerPage gives 1; zero throws DivideByZeroException.
            return ((17 + request.NumberOfHitsPerPage - 1) / request.NumberOfHitsPerPage).GetValueOrDefault(1);
        }

        private int GetTotalNumberOfHits(SearchRequest request)
        {
            // Fixed at 17, matching the 2 image hits plus 15 ordinary hits that GetHits builds.
            return 17;
        }

        /// <summary>
        /// Returns three suggestions made by appending 'a', 'b' and 'c' to the query; for 'car' the
        /// texts are 'cara', 'carb' and 'carc', and Html wraps each in a p element.
        /// </summary>
        private IEnumerable<SpellingSuggestion> GetSpellingSuggestions(SearchRequest request, string userQuery)
        {
            var retVal = new List<SpellingSuggestion>();
            for (var i = 0; i < 3; i++)
            {
                var abcd = "abcd";
                var spellingSuggestion = new SpellingSuggestion
                    {
                        AutoCorrect = false, 
                        Html = string.Format("<p>{0}{1}</p>", userQuery, abcd[i]), 
                        Text = string.Format("{0}{1}", userQuery, abcd[i])
                    };
                retVal.Add(spellingSuggestion);
            }

            return retVal;
        }

        private IEnumerable<SortOrder> GetSortOrders(SearchRequest request)
        {
            // Echoes the context's configured sort orders and ignores the request.
            return this.SearchContext.SortOrders;
        }

        private bool GetSentQueryUnderstood(SearchRequest request)
        {
            return true;
        }

        private string GetSentQuerySanitized(string userQuery)
        {
            return userQuery;
        }

        /// <summary>
        /// Returns four refinements that keep the original query; for 'car' the terms run from
        /// 'Term 1 for car' to 'Term 4 for car'.
        /// </summary>
        private IEnumerable<QueryRefinement> GetQueryRefinements(SearchRequest request, string userQuery)
        {
            var retVal = new List<QueryRefinement>();
            for (var i = 0; i < 4; i++)
            {
                var queryRefinement = new QueryRefinement { Query = userQuery, Term = string.Format("Term {0} for ", i + 1) + userQuery };
                retVal.Add(queryRefinement);
            }

            return retVal;
        }

        private int GetPaginationNumber(SearchRequest request)
        {
            return request.PageNumber.Value;
        }

        /// <summary>
        /// Page 2 at 10 hits per page gives (2 - 1) * 10 + 1 = 11; a null in either value makes the
        /// lifted arithmetic null, and Value throws.
        /// </summary>
        private int GetPaginationFirstHitNumber(SearchRequest request)
        {
            return (((request.PageNumber - 1) * request.NumberOfHitsPerPage) + 1).Value;
        }

        private int GetNumberOfHitsPerPaginationPage(SearchRequest request)
        {
            return request.NumberOfHitsPerPage.Value;
        }

        private string GetLocalizedUserInterfaceMessage(SearchRequest request, string userQuery)
        {
            return "This is a localized user interface message for query " + userQuery;
        }

        /// <summary>
        /// Builds 2 image hits and 15 ordinary hits, numbers them 0 to 16 with the image hits
        /// first, converts them with SearchHit.Create and returns only the slice for the requested
        /// page.
        /// </summary>
        private IEnumerable<SearchHit> GetHits(SearchRequest request, string userQuery, SearchResult searchResult)
        {
            // hitNr continues across both loops and overwrites the 1-based numbers BuildHits
            // assigned, so the two lists share one running sequence.
            var hitNr = 0;
            var imageHits = this.BuildImageHits(2, request, userQuery);
            foreach (var hit in imageHits)
            {
                hit.hitNr = hitNr;
                hitNr++;
            }

            var hits = this.BuildHits(15, request, userQuery);
            foreach (var hit in hits)
            {
                hit.hitNr = hitNr;
                hitNr++;
            }

            var searchHits = SearchHit.Create(hits, imageHits, this.SearchContext, searchResult);

            // The paging values here are nullable ints; if PageNumber or NumberOfHitsPerPage is
            // null, the bounds become null, the loop condition is false and an empty list is
            // returned.
            var noOfHitsOnAllPages = searchHits.Count;
            var noOfPages = noOfHitsOnAllPages / request.NumberOfHitsPerPage + 1;
            var pageNumber = request.PageNumber;
            // A page number past the last page is pulled back to the last page; with 17 hits and
            // 10 per page, noOfPages is 17 / 10 + 1 = 2, so page 5 shows page 2.
            if (pageNumber > noOfPages)
            {
                pageNumber = noOfPages;
            }
            var noOfHitsStartIndex = (pageNumber - 1) * request.NumberOfHitsPerPage;
            // The end index is exclusive and capped at the hit count: with 17 hits, page 2 starts
            // at 10, would end at 20, is capped to 17, and yields 7 hits.
            var noOfHitsToTake = noOfHitsStartIndex + request.NumberOfHitsPerPage;
            if (noOfHitsToTake > noOfHitsOnAllPages)
            {
                noOfHitsToTake = noOfHitsOnAllPages;
            }
            var list = new List<SearchHit>();
            for (var i = 0; i < noOfHitsToTake - noOfHitsStartIndex; i++)
            {
                list.Add(searchHits[(i + noOfHitsStartIndex).Value]);
            }
            return list;
        }

        /// <summary>
        /// Generates noOfHits ordinary hits numbered from 1 and cycles the category and file-format
        /// ids taken from the context's facets. Hit i gets categories[i % count] and doctypes[i %
        /// count], so with three category values hit 1 gets the second and hit 3 the first. With no
        /// Category or no FileFormat facet values, the modulo by zero throws DivideByZeroException.
        /// </summary>
        private Domain.WebService.Hit[] BuildHits(int noOfHits, SearchRequest request, string userQuery)
        {
            var retVal = new List<Domain.WebService.Hit>(noOfHits);

            var categories = new List<int>();
            var doctypes = new List<int>();

            foreach (var facet in this.SearchContext.Facets)
            {
                if (facet.Type == FacetTypes.Category)
                {
                    foreach (var facetValue in facet.Values)
                    {
                        categories.Add(facetValue.InternalID);
                    }
                }

                if (facet.Type == FacetTypes.FileFormat)
                {
                    foreach (var facetValue in facet.Values)
                    {
                        doctypes.Add(facetValue.InternalID);
                    }
                }
            }

            var noOfCategories = categories.Count;
            var noOfDoctypes = doctypes.Count;

            // Rank falls and size grows with i: hit 1 has rank 29 and size 123, and hit 15 has
            // rank 15 and size 1845.
            for (var i = 1; i <= noOfHits; i++)
            {
                var metaAttr = new MetaAttr { name = "metaAttrName", value = "metaAttrValue" };
                var hit = new Domain.WebService.Hit
                    {
                        attachments = new Attachments(), 
                        categoryIds = new[] { categories[i % noOfCategories] }, 
                        contextLink = string.Format("contextLink-{0}", i), 
                        dcIdentifier = string.Empty, 
                        description = this.GenerateDolorIpsumHitDescription(i, request, userQuery), 
                        doctypeId = doctypes[i % noOfDoctypes], 
                        hitNr = i, 
                        inFrame = false, 
                        langId = 1, 
                        matchesQuery = true, 
                        matchesQuerySpecified = true, 
                        metaAttributes = new[] { metaAttr }, 
                        metaDescription = string.Format("metadescription-{0}", i), 
                        modDate = new DateTime(2011, 3, 16), 
                        pageId = i, 
                        rank = 30 - i, 
                        size = 123 * i, 
                        sourceLink = "http://link.se", 
                        sourceLinkHighlighted = "http://<strong>link</strong>.se", 
                        specialText = "special text for this hit", 
                        teaserImageUrl = "http://teaser.se", 
                        title = this.GenerateHitTitle(i, request, userQuery)
                    };
                retVal.Add(hit);
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// Returns 50 words of lorem ipsum, starting at word index i * 7 and wrapping around the
        /// text. It capitalizes the first word and replaces exactly one word with the query in
        /// strong tags. The output depends only on i and the query, so GenerateHitTitle can
        /// regenerate it. For i = 1 it starts at index 7 and replaces output position 7 * 17 % 50 =
        /// 19, the twentieth word; the text ends with a trailing space.
        /// </summary>
        private string GenerateDolorIpsumHitDescription(int i, SearchRequest request, string userQuery)
        {
            const string loremIpsum = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Praesent ornare eros eget mauris tristique et iaculis libero aliquet. Sed laoreet vehicula ipsum, quis hendrerit mauris lacinia et. Proin vulputate, felis quis sagittis fermentum, augue mi bibendum ante, vitae pellentesque magna tellus vel sapien. Etiam nec eros id erat lobortis placerat. Suspendisse potenti. Morbi ligula purus, suscipit vel lobortis in, facilisis ut mi. Aliquam velit neque, pulvinar eget varius eu, pharetra eget turpis. Cras consequat volutpat sem ut congue. Pellentesque sodales consectetur lectus, sed tristique elit fringilla in. Aenean id nulla dolor, congue imperdiet mauris. Suspendisse venenatis, dui sit amet pellentesque facilisis, enim arcu rutrum sem, quis consequat est leo vel risus. Nulla semper dui non libero fringilla vel imperdiet nisl vulputate. Ut sodales nulla sit amet odio feugiat tincidunt. Nullam a justo a enim pretium euismod. Cras id quam eu tortor sagittis gravida vel a arcu. In nunc sem, mollis id interdum ut, commodo id quam. Nulla et tempus sem.";
            const int NumberOfWords = 50;
            var start = i * 7;
            var splitOnSpace = new[] { ' ' };
            var words = loremIpsum.Split(splitOnSpace);
            var noOfWords = words.Count();
            var highLightWordOn = start * 17 % NumberOfWords;
            highLightWordOn %= noOfWords;
            var retVal = string.Empty;
            var noOfWordsLeft = NumberOfWords;
            while (noOfWordsLeft > 0)
            {
                var word = words[start % noOfWords];
                if (retVal == string.Empty && word != string.Empty)
                {
                    // Capitalization happens before the highlight check, so if the first word is
                    // the highlighted one, the query replaces it unchanged.
                    word = char.ToUpper(word[0]) + word.Substring(1);
                }

                if (highLightWordOn == 0)
                {
                    word = "<strong>" + userQuery + "</strong>";
                }

                // The countdown passes zero once and then stays negative, so only one word is
                // replaced.
                highLightWordOn--;

                retVal += word + " ";
                noOfWordsLeft--;
                start++;
            }

            return retVal;
        }

        /// <summary>
        /// Regenerates the same description for i and keeps its first 5 + i % 3 words, so titles
        /// are 5, 6 or 7 words long; i = 1 gives 6.
        /// </summary>
        private string GenerateHitTitle(int i, SearchRequest request, string userQuery)
        {
            var description = this.GenerateDolorIpsumHitDescription(i, request, userQuery);
            var wordEndsOn = ' ';
            var words = description.Split(new[] { wordEndsOn });
            var retVal = string.Empty;
            for (int noOfTitleWords = 5 + (i % 3), j = 0; j < noOfTitleWords; j++)
            {
                retVal += words[j] + " ";
            }

            return retVal;
        }

        /// <summary>
        /// Makes ordinary hits and then sets doctype id 20, a teaser image url and a title prefix,
        /// so image hits share the generated text of ordinary hits with the same i.
        /// </summary>
        private Domain.WebService.Hit[] BuildImageHits(int noOfHits, SearchRequest request, string userQuery)
        {
            var hits = this.BuildHits(noOfHits, request, userQuery);
            foreach (var hit in hits)
            {
                hit.doctypeId = 20;
                hit.teaserImageUrl = "http://url.com/image.jpg";
                hit.title = "Image hit. " + hit.title;
            }

            return hits.ToArray();
        }

        /// <summary>
        /// Returns a new list holding facets taken from the context's facets, in their original
        /// order.
        /// </summary>
        private IEnumerable<Facet> GetFoundInFacets(SearchRequest request)
        {
            var retVal = new List<Facet>();
            var i = 0;
            foreach (var foundInFacet in this.SearchContext.Facets)
            {
                if (i % 2 == 0)
                {
                    retVal.Add(foundInFacet);
                }
            }

            return retVal;
        }

        /// <summary>
        /// A single fixed best bet in English, independent of the request.
        /// </summary>
        private IEnumerable<BestBet> GetBestBets(SearchRequest request)
        {
            return new List<BestBet> { new BestBet(0, "BestBetTitle", "BestBetDescription", true, "en", new Uri("http://BestBetUrl")) };
        }
    }
}
