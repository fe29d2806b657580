/*
 * Checks, without any server, the URL rules the search page rests on. A fixed SearchContext, with
 * facet values 3 and 7 and two sort orders, is what the parser checks input against. Parse builds
 * a SearchRequest under a given name and has UrlParameterParser fill it from a query string. The
 * builder test feeds a built URL back through Parse to show that the two agree.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using GallaTix.Domain;
using GallaTix.UI;
using Xunit;
using WebUtility = GallaTix.Common.WebUtility;

namespace GallaTix.Tests
{
    /// <summary>
    /// The URL rules a search page rests on: what UrlParameterParser reads from the query string,
    /// and that UrlBuilder's links change one parameter and keep the others.
    /// </summary>
    public class UrlParserTests : IDisposable
    {
        /// <summary>
        /// Known facet ids are 3 and 7; known sort orders are relevance and date, both descending.
        /// </summary>
        private readonly SearchContext _context;

        public UrlParserTests()
        {
            // SearchRequest reads the current request (referrer, address) when it is made.
            WebUtility.Context = new HttpContextWrapper(new HttpContext(new HttpRequest("", "http://localhost/search", ""), new HttpResponse(new StringWriter())));
            _context = new SearchContext
            {
                Facets = new List<Facet> { new Facet(new[] { new FacetValue { Id = 3, Text = "Products" }, new FacetValue { Id = 7, Text = "News" } }) },
                SortOrders = new[] { new SortOrder("relevance", SortDirection.Descending), new SortOrder("date", SortDirection.Descending) }
            };
        }

        public void Dispose()
        {
            WebUtility.Context = null;
            HttpContext.Current = null;
        }

        /// <summary>
        /// An empty name reads unprefixed parameters; a name such as "news" reads the parameters
        /// that carry it as a prefix.
        /// </summary>
        private SearchRequest Parse(string queryString, string requestName = "")
        {
            var request = new SearchRequest(requestName);
            new UrlParameterParser(_context, HttpUtility.ParseQueryString(queryString)).UpdateRequest(request);
            return request;
        }

        [Fact]
        public void ParserReadsQueryFacetValuesPageHitsAndSortOrders()
        {
            // %2c decodes to a comma, so fv holds four ids and so holds two sort orders, each a
            // field and a direction joined by an underscore.
            var parameters = HttpUtility.ParseQueryString("query=electric+bicycle&fv=3%2c7%2cx%2c99&pn=2&nh=5&so=date_Ascending%2crelevance_Descending");
            Assert.Equal("electric bicycle", new UrlParameterParser(_context, parameters).UserQuery);

            var request = Parse("query=electric+bicycle&fv=3%2c7%2cx%2c99&pn=2&nh=5&so=date_Ascending%2crelevance_Descending");
            // Ids that are no numbers or that the context does not know are left out.
            Assert.Equal(new[] { 3, 7 }, request.FacetValues.Select(v => v.Id));
            Assert.Equal(2, request.PageNumber);
            Assert.Equal(5, request.NumberOfHitsPerPage);
            // Sort orders keep the URL's order, date before relevance.
            Assert.Equal(new[] { "date Ascending", "relevance Descending" }, request.SortOrders.Select(s => s.Field + " " + s.SortDirection));

            // Without parameters, and with numbers or sort orders that do not parse, the request
            // keeps its defaults.
            Assert.Equal("", new UrlParameterParser(_context, new NameValueCollection()).UserQuery);
            // "two" and the empty nh and so do not parse. In the third case "date" has no
            // direction and "Sideways" is none, so no sort order is taken.
            foreach (var defaults in new[] { Parse(""), Parse("pn=two&nh=&so="), Parse("so=date%2cdate_Sideways") })
            {
                Assert.Empty(defaults.FacetValues);
                Assert.Equal(1, defaults.PageNumber);
                Assert.Equal(10, defaults.NumberOfHitsPerPage);
                // The default is one sort order, relevance descending.
                Assert.Equal("relevance Descending", defaults.SortOrders.Single().Field + " " + defaults.SortOrders.Single().SortDirection);
            }
        }

        [Fact]
        public void PrefixedParametersBelongToTheRequestOfThatName()
        {
            // pn=4 has no prefix, so it belongs to the unnamed request; newspn, newsfv and newsso
            // belong to "news".
            const string url = "query=bicycle&pn=4&newspn=2&newsfv=7&newsso=date_Descending";

            var news = Parse(url, "news");
            Assert.Equal(2, news.PageNumber);
            Assert.Equal(7, news.FacetValues.Single().Id);
            Assert.Equal("date", news.SortOrders.Single().Field);

            var unnamed = Parse(url);
            Assert.Equal(4, unnamed.PageNumber);
            // The news facet and sort do not carry over into the unnamed request.
            Assert.Empty(unnamed.FacetValues);
            Assert.Equal("relevance", unnamed.SortOrders.Single().Field);
        }

        [Fact]
        public void BuilderChangesOneParameterAndKeepsTheOthers()
        {
            const string page = "/Default.aspx?query=electric+bicycle&so=date_Descending&fv=3&pn=3";

            var next = new UrlBuilder(page, "");
            // SetPrefixParam replaces pn where it stands, so the parameter order is unchanged.
            next.SetPrefixParam("pn", "4");
            Assert.Equal("/Default.aspx?query=electric+bicycle&so=date_Descending&fv=3&pn=4", next.ToString());

            // ResetPagination drops pn, so a new sort starts on the first page.
            var sorted = new UrlBuilder(page, "").ResetPagination();
            sorted.SetPrefixParam("so", "relevance_Ascending");
            Assert.Equal("/Default.aspx?query=electric+bicycle&so=relevance_Ascending&fv=3", sorted.ToString());

            var moreFacets = new UrlBuilder(page, "").ResetPagination();
            moreFacets.AddPrefixParam("fv", "7");
            // Adding 7 twice leaves one 7, appended to the existing list as 3%2c7.
            moreFacets.AddPrefixParam("fv", "7");
            Assert.Equal("/Default.aspx?query=electric+bicycle&so=date_Descending&fv=3%2c7", moreFacets.ToString());
            // Removing id 3 leaves only 7 in fv.
            moreFacets.RemoveFacetValueFromUrl(new FacetValue { Id = 3 });
            Assert.Equal("/Default.aspx?query=electric+bicycle&so=date_Descending&fv=7", moreFacets.ToString());

            // A named request's parameters carry its name, so the other request's stay as they are.
            var news = new UrlBuilder(page, "news");
            // With the name "news" the key becomes newspn and is appended, while the unnamed pn=3
            // stays.
            news.SetPrefixParam("pn", "2");
            Assert.Equal(page + "&newspn=2", news.ToString());

            // What the builder writes, the parser reads back.
            var request = Parse(moreFacets.ToString().Split('?')[1]);
            Assert.Equal(7, request.FacetValues.Single().Id);
            Assert.Equal("date Descending", request.SortOrders.Single().Field + " " + request.SortOrders.Single().SortDirection);
            // ResetPagination dropped pn, so the parser falls back to page 1.
            Assert.Equal(1, request.PageNumber);
        }
    }
}
