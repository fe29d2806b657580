/*
 * Walks the example search page's steps inside a made-up web request against the shared search
 * server. The URL parser reads the query, the "live" index searches, and the result goes into a
 * SearchData that each control renders to a string. Open sets up the request and the SearchData,
 * and Render feeds one control. Dispose clears both current-context holders, so no request carries
 * over into the next test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using GallaTix.Factories;
using GallaTix.UI;
using GallaTix.UI.WebControls;
using Xunit;
using WebUtility = GallaTix.Common.WebUtility;

namespace GallaTix.Tests
{
    /// <summary>
    /// The example search page's path (example/web/Default.aspx) inside a web request, against the
    /// search server stand-in: the index, the URL parser, the search, the five controls and the
    /// HTML helper.
    /// </summary>
    public class SearchPageTests : IClassFixture<StandInSearchServer>, IDisposable
    {
        private static readonly CultureInfo English = new CultureInfo("en-US");

        public SearchPageTests(StandInSearchServer server)
        {
            // Re-bootstraps for every test, while the fixture's server lives for the whole class.
            server.Bootstrap();
        }

        public void Dispose()
        {
            HttpContext.Current = null;
            WebUtility.Context = null;
        }

        /// <summary>
        /// Starts a request for the URL and does what the page does before it renders.
        /// </summary>
        private static SearchData Open(string pathAndQuery)
        {
            // HttpRequest takes the query string apart from the URL, so it is split off here;
            // without a question mark it is empty.
            var parts = pathAndQuery.Split('?');
            WebUtility.Context = new HttpContextWrapper(new HttpContext(new HttpRequest("", "http://localhost" + pathAndQuery, parts.Length > 1 ? parts[1] : ""), new HttpResponse(new StringWriter())));

            var index = SearchIndexFactory.GetSearchIndex("live", English);
            var query = new UrlParameterParser(index.SearchContext).UserQuery;
            // CreateRequest reads the page, hit count, sort and facet parameters of the request
            // set up above.
            var response = index.Search("search", query, UrlParameterParser.CreateRequest(index.SearchContext));
            return new SearchData
            {
                HtmlHelper = HtmlHelperFactory.Get<XHtmlHelpers>("live", English),
                Query = query,
                SearchResult = response.Results.FirstOrDefault(),
                NumberOfVisiblePaginatorPages = 10
            };
        }

        private static string Render(GallaTixWebControlBase control, SearchData data)
        {
            // Every control reads its input from SearchData, so it must be set before
            // RenderControl writes the markup.
            control.SearchData = data;
            var html = new StringWriter();
            control.RenderControl(new HtmlTextWriter(html));
            return html.ToString();
        }

        [Fact]
        public void QueryGivesHitsHeaderPagesAndSortLinks()
        {
            // nh=2 puts two hits on a page, so more than four hits means at least three pages.
            var data = Open("/Default.aspx?query=bicycle&nh=2&so=date_Descending");
            var result = data.SearchResult;
            Assert.True(result.TotalNumberOfHits > 4);

            Assert.Contains("value=\"bicycle\"", Render(new SearchBox(), data));
            Assert.Contains(result.TotalNumberOfHits + " hits for <strong>bicycle</strong>", Render(new SearchResultMessage(), data));

            var hits = Render(new SearchResults(), data);
            // Splitting on the link class gives one more piece than there are links, so more than
            // two pieces means at least two hit links.
            Assert.True(hits.Split(new[] { "class=\"ess-hitLink\"" }, StringSplitOptions.None).Length > 2);
            Assert.Contains("href=\"http://www.example.com/", hits);

            var pages = Render(new Pagination(), data);
            // No pn in the URL makes page 1 active, shown without a link. Other pages keep every
            // parameter and add pn, with & written as &amp;.
            Assert.Contains("<li class=\"ess-active\">1</li>", pages);
            Assert.Contains("href=\"/Default.aspx?query=bicycle&amp;nh=2&amp;so=date_Descending&amp;pn=2\"", pages);

            var sorting = Render(new SortOrders(), data);
            // Sort links replace so with another option and keep query and nh.
            Assert.Contains("href=\"/Default.aspx?query=bicycle&amp;nh=2&amp;so=relevance_Descending\"", sorting);
            Assert.Contains("href=\"/Default.aspx?query=bicycle&amp;nh=2&amp;so=date_Ascending\"", sorting);

            // The helper's parts of the page: facet links keep the query, popular hits link to hits.
            Assert.Contains("href=\"/Default.aspx?query=bicycle&amp;nh=2&amp;so=date_Descending&amp;fv=", data.HtmlHelper.ResultFacetList(result));
            Assert.Contains("href=\"http://www.example.com/", data.HtmlHelper.PopularHits("bicycle", 3));
            Assert.Contains("<time datetime=\"", HtmlHelperFactory.Get<Html5Helpers>("live", English).Result(result));
        }

        [Fact]
        public void WithoutQueryThePageShowsTheBoxOnly()
        {
            var data = Open("/Default.aspx");
            // With no query parameter no result is set, and the four result controls render
            // nothing.
            Assert.Null(data.SearchResult);

            Assert.Contains("name=\"query\"", Render(new SearchBox(), data));
            Assert.Equal("", Render(new SearchResultMessage(), data) + Render(new SearchResults(), data) + Render(new Pagination(), data) + Render(new SortOrders(), data));
        }

        [Fact]
        public void SearchBoxRegistersAutoCompleteByItsOwnProperty()
        {
            var data = Open("/Default.aspx?query=bicycle");
            var page = new Page();
            // The box is added to a Page first, because script registration goes through the
            // page's ClientScript.
            var box = new LoadedSearchBox { EnableAutoComplete = true, SearchData = data };
            page.Controls.Add(box);

            box.Load();

            Assert.True(page.ClientScript.IsClientScriptBlockRegistered(typeof(LoadedSearchBox), "autocomplete"));
        }

        [Fact]
        public void EachWebServiceClientServesOneCallerWithinARequest()
        {
            // DefaultSearchContextProvider calls its two clients from two threads at once; one
            // client shared by both fails on the site's first request.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/Default.aspx", ""), new HttpResponse(new StringWriter()));
            // HttpContext.Current is set above, so both resolves below fall within one request.
            var index = Common.IoC.SearchIndexContainer("live");

            // Two resolves within the same request must give two different instances.
            Assert.NotSame(index.Resolve<Extensions.IGallaTixWebService>(), index.Resolve<Extensions.IGallaTixWebService>());
        }

        private class LoadedSearchBox : SearchBox
        {
            /// <summary>
            /// OnLoad is protected, so this subclass exposes it to run the load step a page would
            /// run.
            /// </summary>
            public void Load() { OnLoad(EventArgs.Empty); }
        }
    }
}
