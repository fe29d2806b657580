/*
 * Runs the search index client against a real SearchServer process and checks searches, facets,
 * spelling, clicks, completion, popular queries, cached pages, notifications and the statistics
 * link. StandInSearchServer is the xUnit class fixture. It picks a free loopback port, launches
 * the server under mono on that port and waits until it answers. Each test instance then calls
 * Bootstrap, which resets the core and initializes it with the "live" index pointing at that port.
 * One test rebuilds the bootstrap itself, with StaleContextProvider swapped in for the context
 * provider.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using GallaTix.Common;
using GallaTix.Configuration;
using GallaTix.Domain;
using GallaTix.Extensions;
using GallaTix.Extensions.Internal;
using GallaTix.Factories;
using GallaTix.SearchIndexes;
using Xunit;
using WebUtility = GallaTix.Common.WebUtility;

namespace GallaTix.Tests
{
    /// <summary>
    /// Starts the stand-in search server on a free local port for the tests of a class.
    /// </summary>
    public class StandInSearchServer : IDisposable
    {
        /// <summary>
        /// Handle to the launched server process; Dispose kills it if it is still running.
        /// </summary>
        private readonly Process _process;

        public StandInSearchServer()
        {
            Port = FreePort();
            // The path climbs four folders from the test output directory to the stubs folder, so
            // it resolves only in the repository's folder layout.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/SearchServer/bin/Debug/SearchServer.exe");
            // The port is chosen before launch and passed after the quoted path, so Url and the
            // server agree on it.
            _process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", Path.GetFullPath(exe), Port))
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is redirected, so it must be read and dropped; an unread pipe can
            // fill up and stall the child process.
            _process.OutputDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            // Polls up to 100 times at 100 ms, so startup waits at most about ten seconds; if the
            // server still does not answer, the constructor returns anyway and the tests fail on
            // their first call.
            for (var i = 0; i < 100 && !Answers(); i++)
                System.Threading.Thread.Sleep(100);
        }

        public int Port { get; private set; }

        public string Url { get { return string.Format("http://127.0.0.1:{0}/", Port); } }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port. The listener is stopped at once,
        /// which leaves the number free for the caller to bind.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Any HTTP answer from /stats counts. A WebException that carries a response means the
        /// server is up but returned an error status; one without a response means nothing is
        /// listening yet.
        /// </summary>
        private bool Answers()
        {
            try { using (new WebClient().OpenRead(Url + "stats")) return true; }
            catch (WebException e) { return e.Response != null; }
        }

        /// <summary>
        /// Bootstraps the core with one index, "live", on this server, outside any web request,
        /// and the indices of the site configuration (by default site.config).
        /// </summary>
        public void Bootstrap(string configFilePath = null)
        {
            WebUtility.Context = new HttpContextWrapper(new HttpContext(new HttpRequest("", "http://localhost/search", ""), new HttpResponse(new StringWriter())));
            // Reset clears the earlier bootstrap, because xUnit builds a new test class instance,
            // and so calls this again, for every test while the fixture lives on.
            BootStrapper.Reset();
            var configuration = new WebGallaTixConfiguration { ConfigFilePath = configFilePath ?? BootstrapTests.SiteConfig };
            // The URL is this fixture's, so every lookup of "live" reaches the process started
            // above.
            configuration.RegisterSearchIndex(new GallaTixSearchIndexConfiguration("live", "Live", Url, "default", "default", "search"));
            BootStrapper.Initialize(configuration);
        }

        public void Dispose()
        {
            // Runs once after all tests of the class; resetting first leaves no bootstrap aimed at
            // a server that is about to be killed.
            BootStrapper.Reset();
            WebUtility.Context = null;
            if (!_process.HasExited)
                _process.Kill();
        }
    }

    public class SearchIndexTests : IClassFixture<StandInSearchServer>
    {
        private readonly StandInSearchServer _server;
        private static readonly CultureInfo English = new CultureInfo("en-US");

        public SearchIndexTests(StandInSearchServer server)
        {
            _server = server;
            server.Bootstrap();
        }

        /// <summary>
        /// Takes the first result of the response; First throws if there is none, which fails the
        /// test at this point.
        /// </summary>
        private static SearchResult Search(string query, SearchRequest request = null)
        {
            var index = SearchIndexFactory.GetSearchIndex("live", English);
            return index.Search("search", query, request ?? new SearchRequest()).Results.First();
        }

        [Fact]
        public void SearchGivesHitsFacetsPagesAndSorting()
        {
            // With one hit per page the page count equals the hit count, e.g. 3 hits give 3 pages,
            // and page 2 exists only if there are at least two hits.
            var result = Search("bicycles", new SearchRequest { NumberOfHitsPerPage = 1, PageNumber = 2 });

            Assert.True(result.TotalNumberOfHits >= 2);
            Assert.Equal(result.TotalNumberOfHits, result.TotalNumberOfPaginationPages);
            Assert.Equal(2, result.PaginationNumber);
            // Image hits are left out, so exactly one non-image hit must fill the page.
            Assert.Single(result.Hits.Where(h => h.FileFormat != FileFormatTypes.Image));
            Assert.Contains(result.Facets, f => f.Type == FacetTypes.Category && f.Values.Any(v => v.NumberOfHits > 0));

            var byDate = Search("bicycles", new SearchRequest { SortOrders = new List<SortOrder> { new SortOrder("date", SortDirection.Ascending) } });
            // Date.Value throws for a hit without a date, so every non-image hit must be dated for
            // the order check.
            var dates = byDate.Hits.Where(h => h.FileFormat != FileFormatTypes.Image).Select(h => h.Date.Value).ToList();
            Assert.Equal(dates.OrderBy(d => d), dates);
        }

        [Fact]
        public void FacetValueFiltersTheHits()
        {
            var all = Search("bicycles");
            // The chosen value matches some hits but not all, so filtering by it must shrink the
            // total to exactly its count.
            var pdf = all.Facets.First(f => f.Type == FacetTypes.FileFormat).Values.First(v => v.NumberOfHits > 0 && v.NumberOfHits < all.TotalNumberOfHits);

            var filtered = Search("bicycles", new SearchRequest { FacetValues = new List<FacetValue> { pdf } });

            Assert.Equal(pdf.NumberOfHits, filtered.TotalNumberOfHits);
        }

        [Fact]
        public void MisspeltQueryGetsASuggestion()
        {
            var index = SearchIndexFactory.GetSearchIndex("live", English);
            var response = index.Search("search", "bicycels", new SearchRequest());

            Assert.Contains(response.SpellingSuggestions, s => s.Text.Contains("bicycles"));
        }

        [Fact]
        public void ClickCompletionAndTopQueriesReachTheServer()
        {
            var hit = Search("warranty").Hits.First();
            var container = IoC.SearchIndexContainer("live");
            // Position 1 and the response id tie the click to the search just made; Valid tells
            // whether the server accepted it.
            var click = container.Resolve<IClickRegistrator>().RegisterClick(hit.SourceLink, 1, hit.Result.ResponseId, new Session("test").SessionId);
            Assert.True(click.Valid);

            Assert.Contains("warranty", container.Resolve<IAutoCompleteProvider>().AutoComplete("warr", "en-US"));
            // The list is cut to five, so "warranty" must rank among the top five queries,
            // counting the search at the start of this test.
            Assert.Contains("warranty", SearchIndexFactory.GetSearchIndex("live", English).GetPopularQueries("en", 5));
        }

        [Fact]
        public void CachedPageMarksTheQueryWords()
        {
            var hit = Search("factory").Hits.First();
            var page = SearchIndexFactory.GetSearchIndex("live", English).GetCachedPage(hit.SourceLink, 1, "factory", hit.Result.ResponseId, "search");

            Assert.True(page.IsValid);
            // The cached copy must carry the highlighting class and the body token, plus a
            // thumbnail with a MIME type.
            Assert.Contains("kwic0", page.Page);
            Assert.Contains("{KWIC-BODY}", page.Page);
            Assert.NotNull(page.Thumbnail.MimeType);
        }

        [Fact]
        public void NotifiedPageIsFoundByItsNewWords()
        {
            var port = StandInSearchServer.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            // The callback is registered once, so only the first request is served: the server's
            // fetch after Notify gets a page holding a word that no other page has.
            listener.BeginGetContext(ar =>
            {
                var context = listener.EndGetContext(ar);
                var body = Encoding.UTF8.GetBytes("<html><head><title>Tandem news</title></head><body>Our new zeppelinish tandem.</body></html>");
                context.Response.ContentType = "text/html";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);

            try
            {
                // Notify has the server fetch and index this URL; the hit check then shows the new
                // word came from that page.
                var notified = IoC.SearchIndexContainer("live").Resolve<INotificationProvider>().Notify(new Uri(string.Format("http://127.0.0.1:{0}/tandem/", port)));
                Assert.True(notified);
                Assert.Contains(Search("zeppelinish").Hits, h => h.SourceLink.Contains("/tandem/"));
            }
            finally
            {
                // Closing it in finally releases the port even when an assertion fails.
                listener.Close();
            }
        }

        [Fact]
        public void StatisticsUrlPointsAtTheServersPage()
        {
            // The cast requires the "live" index to implement IStatsUrl; otherwise the test fails
            // with InvalidCastException.
            var url = ((IStatsUrl)SearchIndexFactory.GetSearchIndex("live", English)).Url;
            Assert.StartsWith(_server.Url + "stats", url);
        }

        [Fact]
        public void ContextOlderThanTheIndexIsRefreshedOnceAndTheSearchAnswers()
        {
            // Replaces the constructor's bootstrap with one that resolves ISearchContextProvider
            // to StaleContextProvider, so every fetched context looks a day older than the index.
            BootStrapper.Reset();
            var configuration = new WebGallaTixConfiguration(GallaTixServiceOverride<IGallaTixOverridable>.For<ISearchContextProvider>().ImplementedBy<StaleContextProvider>()) { ConfigFilePath = BootstrapTests.SiteConfig };
            configuration.RegisterSearchIndex(new GallaTixSearchIndexConfiguration("live", "Live", _server.Url, "default", "default", "search"));
            BootStrapper.Initialize(configuration);

            // The search runs on another thread with a 30-second wait, so a search that never
            // returns fails the test instead of blocking the run.
            var search = System.Threading.Tasks.Task.Run(() => Search("bicycles"));

            Assert.True(search.Wait(TimeSpan.FromSeconds(30)));
            Assert.True(search.Result.TotalNumberOfHits > 0);
        }

        [Fact]
        public void UnknownIndexAndMissingServerFail()
        {
            Assert.Throws<KeyNotFoundException>(() => SearchIndexFactory.GetSearchIndex("nosuchindex", English));
            // ThrowsAny accepts any exception type, so the search on the site configuration's
            // "main" index passes as long as it fails in any way.
            Assert.ThrowsAny<Exception>(() => SearchIndexFactory.GetSearchIndex("main", English).Search("search", "bicycles", new SearchRequest()));
        }
    }

    /// <summary>
    /// The server's context, dated a day before the index it describes.
    /// </summary>
    public class StaleContextProvider : ISearchContextProvider
    {
        /// <summary>
        /// The default provider does the fetching; this class only shifts the date of its result.
        /// </summary>
        private readonly ISearchContextProvider _provider;

        public StaleContextProvider(IGallaTixTranslator translator, IGallaTixWebService webService, IGallaTixWebService keyWebService, SearchContextConfiguration configuration)
        {
            // The container supplies these arguments; they pass to DefaultSearchContextProvider
            // unchanged.
            _provider = new Extensions.Default.DefaultSearchContextProvider(translator, webService, keyWebService, configuration);
        }

        public SearchContext Fetch(string uiLanguage)
        {
            var context = _provider.Fetch(uiLanguage);
            // For example, a context dated noon on one day reads as noon the day before.
            context.LastUpdated = context.LastUpdated.AddDays(-1);
            return context;
        }
    }
}
