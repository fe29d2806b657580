/*
 * Drives the handler's commands in process against the search server run by the
 * StandInSearchServer fixture. HandlerRequest plays the web server's side of a single GET and
 * captures status, headers and body. Get builds an HttpContext on it, parses the URL with
 * UrlParser, runs the parsed command through the index's HttpHandlerCommandFactory, and flushes;
 * GetFromHandler sends the same request through FactoryHandler to exercise its error answer. The
 * constructor bootstraps from commands.config and sets the thread cultures to en-US, and Dispose
 * restores them and clears WebUtility.Context, which every request sets. The rule tests check URL
 * parsing and the lexicon's keys without a server round trip.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using GallaTix.Common;
using GallaTix.Domain;
using GallaTix.Extensions.Default.Internal;
using GallaTix.Factories;
using GallaTix.UI;
using Xunit;
using WebUtility = GallaTix.Common.WebUtility;

namespace GallaTix.Tests
{
    /// <summary>
    /// A GET of a handler URL as the web server hands it to ASP.NET, with what the response sends
    /// back: status, headers and body.
    /// </summary>
    internal class HandlerRequest : HttpWorkerRequest
    {
        /// <summary>
        /// A fixed host is prepended so Uri can split the given path and query.
        /// </summary>
        private readonly Uri _url;
        /// <summary>
        /// Value handed back for the If-Modified-Since header; null means the request carries none.
        /// </summary>
        private readonly string _ifModifiedSince;
        /// <summary>
        /// Collects whatever the response sends, across any number of writes.
        /// </summary>
        private readonly MemoryStream _body = new MemoryStream();

        public HandlerRequest(string pathAndQuery, string ifModifiedSince = null)
        {
            _url = new Uri("http://localhost" + pathAndQuery);
            _ifModifiedSince = ifModifiedSince;
        }

        public int Status { get; private set; }
        public NameValueCollection Headers { get; } = new NameValueCollection();
        /// <summary>
        /// Returns a fresh copy of the bytes written so far on each read.
        /// </summary>
        public byte[] Body { get { return _body.ToArray(); } }
        public string Text { get { return Encoding.UTF8.GetString(Body); } }

        public override string GetUriPath() { return _url.AbsolutePath; }
        /// <summary>
        /// Uri.Query keeps its leading "?", but ASP.NET expects the query string without it.
        /// </summary>
        public override string GetQueryString() { return _url.Query.TrimStart('?'); }
        public override string GetRawUrl() { return _url.PathAndQuery; }
        public override string GetFilePath() { return _url.AbsolutePath; }
        public override string GetAppPath() { return "/"; }
        /// <summary>
        /// The application maps to the test's base directory, so anything resolved relative to the
        /// application is looked up there.
        /// </summary>
        public override string GetAppPathTranslated() { return AppDomain.CurrentDomain.BaseDirectory; }
        public override string GetHttpVerbName() { return "GET"; }
        // HTTP/1.0, so the body comes back whole rather than in chunks.
        public override string GetHttpVersion() { return "HTTP/1.0"; }
        public override string GetRemoteAddress() { return "127.0.0.1"; }
        public override int GetRemotePort() { return 50000; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override int GetLocalPort() { return 80; }
        public override string GetServerName() { return "localhost"; }
        /// <summary>
        /// Only If-Modified-Since is answered; every other known header reads as absent.
        /// </summary>
        public override string GetKnownRequestHeader(int index) { return index == HeaderIfModifiedSince ? _ifModifiedSince : null; }
        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
        /// <summary>
        /// Stored under the header's name, such as Content-Type or Last-Modified, which the tests
        /// read by name.
        /// </summary>
        public override void SendKnownResponseHeader(int index, string value) { Headers[GetKnownResponseHeaderName(index)] = value; }
        public override void SendUnknownResponseHeader(string name, string value) { Headers[name] = value; }
        public override void SendResponseFromMemory(byte[] data, int length) { _body.Write(data, 0, length); }
        /// <summary>
        /// Sending a file is unsupported here, so a command that tried it would fail the test
        /// rather than return an empty body.
        /// </summary>
        public override void SendResponseFromFile(string filename, long offset, long length) { throw new NotSupportedException(); }
        public override void SendResponseFromFile(IntPtr handle, long offset, long length) { throw new NotSupportedException(); }
        /// <summary>
        /// Nothing to do: each write already went to the body.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest() { }
    }

    /// <summary>
    /// The handler's six commands (*.gallatix) against the search server stand-in, each driven as
    /// FactoryHandler drives it, and the rules they rest on: the two URL forms, resource ids and
    /// the lexicon.
    /// </summary>
    public class CommandTests : IClassFixture<StandInSearchServer>, IDisposable
    {
        private static readonly CultureInfo English = new CultureInfo("en-US");
        /// <summary>
        /// One session id for all click, cached-page and settings requests.
        /// </summary>
        private static readonly string Visitor = new Session("visitor").SessionId;
        private readonly StandInSearchServer _server;
        /// <summary>
        /// The thread cultures are captured before the constructor replaces them, so Dispose can
        /// restore them.
        /// </summary>
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;

        public CommandTests(StandInSearchServer server)
        {
            _server = server;
            // xUnit makes a new instance per test, so each test bootstraps again against the
            // shared server.
            server.Bootstrap(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "commands.config"));
            // As the example site's <globalization culture="en-US" uiCulture="en-US"/> does.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = English;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
            // Cleared so a later test cannot see this test's last request context.
            WebUtility.Context = null;
        }

        /// <summary>
        /// FactoryHandler's path: the URL parser, then the command factory of the URL's index
        /// (without sn the fixture's only index, "live"); the response is sent at the end.
        /// </summary>
        private static HandlerRequest Get(string pathAndQuery, string ifModifiedSince = null)
        {
            var request = new HandlerRequest(pathAndQuery, ifModifiedSince);
            var context = new HttpContextWrapper(new HttpContext(request));
            // Set before parsing so code that reads WebUtility.Context sees this request.
            WebUtility.Context = context;

            var data = UrlParser.Create(context.Request.Url, context).Parse();
            // A URL without sn parses to a null index name, and "live" is used instead.
            IoC.SearchIndexContainer(data.SearchIndexName ?? "live").Resolve<HttpHandlerCommandFactory>().Execute(context, data);
            // The response is buffered until this flush, so without it Status, Headers and Body
            // would stay empty.
            context.Response.Flush();
            return request;
        }

        /// <summary>
        /// The same request through FactoryHandler itself, which answers errors with a 500.
        /// </summary>
        private static HandlerRequest GetFromHandler(string pathAndQuery)
        {
            var request = new HandlerRequest(pathAndQuery);
            var context = new HttpContext(request);
            WebUtility.Context = new HttpContextWrapper(context);

            // FactoryHandler does the parsing and execution itself and turns an exception into a
            // 500 answer.
            new FactoryHandler().ProcessRequest(context);
            context.Response.Flush();
            return request;
        }

        private static SearchHit FirstHit(string query)
        {
            // A real hit supplies the SourceLink and ResponseId that the click and cached-page
            // URLs must carry.
            return SearchIndexFactory.GetSearchIndex("live", English).Search("search", query, new SearchRequest()).Results.First().Hits.First();
        }

        // Commands

        [Fact]
        public void ScriptAndStyleBundlesJoinTheFilesAndMinify()
        {
            // {0} is filled with the min flag; fid lists the script ids, separated by an encoded
            // comma (%2c).
            const string scripts = "/embeddedresources.gallatix/js?sn=live&fid=jquery%2cautocomplete%2cclickregistration%2cgallatix&min={0}&vs=1.0.0.0";
            var plain = Get(string.Format(scripts, "False"));
            Assert.Equal(200, plain.Status);
            Assert.StartsWith("text/javascript", plain.Headers["Content-Type"]);
            Assert.NotNull(plain.Headers["Last-Modified"]);
            foreach (var part in new[] { "jQuery JavaScript Library", "ui.autoComplete =", "ui.registerClick =", "function start()" })
                Assert.Contains(part, plain.Text);

            var minified = Get(string.Format(scripts, "True")).Text;
            // Minifying must shrink the bundle below 70 percent: if the plain text is 100,000
            // characters, the minified one must be under 70,000.
            Assert.True(minified.Length < plain.Text.Length * 0.7);
            Assert.DoesNotContain("// Completes the search box", minified);
            // Comments go, but the URL strings the scripts use must survive minification.
            Assert.Contains("clicktracking.gallatix/", minified);

            var styles = Get("/embeddedresources.gallatix/css?sn=live&fid=gallatix%2cautocomplete&min=True&vs=1.0.0.0");
            Assert.StartsWith("text/css", styles.Headers["Content-Type"]);
            Assert.Contains("input.ess-searchbox{", styles.Text);
            Assert.Contains(".ess-autocomplete", styles.Text);

            var logo = Get("/embeddedresources.gallatix/image?f=logo.png");
            Assert.StartsWith("image/png", logo.Headers["Content-Type"]);
            // The image's leading bytes arrive unchanged, so it is sent as binary, not text.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, logo.Body.Take(4));
        }

        [Fact]
        public void UnchangedResourceGivesNotModified()
        {
            const string url = "/embeddedresources.gallatix/css?sn=live&fid=showcache&min=False";
            // The first response's Last-Modified is sent back as If-Modified-Since, as a browser's
            // cache would.
            var lastModified = Get(url).Headers["Last-Modified"];

            var cached = Get(url, lastModified);
            // An unchanged resource gives 304 and no body.
            Assert.Equal(304, cached.Status);
            Assert.Empty(cached.Body);

            // The header is parsed with the invariant culture, moved back one day and written
            // again as an RFC 1123 date ("R"). A cache copy older than the resource must get the
            // full 200 answer.
            var older = DateTime.Parse(lastModified, CultureInfo.InvariantCulture).AddDays(-1).ToUniversalTime().ToString("R");
            Assert.Equal(200, Get(url, older).Status);
        }

        [Fact]
        public void CompletionIsTheServersJson()
        {
            var reply = Get("/autocomplete.gallatix?sn=live&sl=en-US&q=warr&limit=10&timestamp=1");

            Assert.StartsWith("application/json", reply.Headers["Content-Type"]);
            Assert.Contains("\"warranty\"", reply.Text);
            Assert.StartsWith("[", reply.Text);
        }

        [Fact]
        public void HitClickReachesTheServer()
        {
            var hit = FirstHit("warranty");
            Func<int> clicks = () =>
            {
                // Counts Hit clicks for this hit's URL from the server's stats page, or 0 if it
                // has no row yet, so the test can compare before and after.
                var stats = new WebClient().DownloadString(_server.Url + "stats");
                var row = Regex.Match(stats, "<tr><td>" + Regex.Escape(hit.SourceLink) + "</td><td>Hit</td><td>(\\d+)</td>");
                return row.Success ? int.Parse(row.Groups[1].Value) : 0;
            };
            var before = clicks();

            // Argument order matters: {0} is the encoded hit URL, {1} the response id and {2} the
            // session id.
            var reply = Get(string.Format("/clicktracking.gallatix/hit?sn=live&hu={0}&si={2}&rid={1}&pisr=1", HttpUtility.UrlEncode(hit.SourceLink), hit.Result.ResponseId, Visitor));

            Assert.Equal("Hit: True", reply.Text);
            // Exactly one click is added by the request.
            Assert.Equal(before + 1, clicks());
        }

        [Fact]
        public void CachedPageMarksTheQueryWordsUnderTheNote()
        {
            var hit = FirstHit("factory");
            var page = Get(string.Format("/cachedpage.gallatix?query=factory&ohn=1&hu={0}&sn=live&si={2}&rid={1}", HttpUtility.UrlEncode(hit.SourceLink), hit.Result.ResponseId, Visitor)).Text;

            Assert.Contains("<span class=\"kwic\">factory</span>", page);
            Assert.Contains("words that match <strong>factory</strong> were marked.", page);
            Assert.Contains("href=\"javascript:GallaTixShowHideNote();\" id=\"GallaTixNoteToggle\">Hide info</a>", page);
            Assert.Contains("SIPN_showInfoString = 'Show info'", page);
            Assert.Contains("GallaTixInit();", page);
            // No KWIC placeholder may stay unfilled, and no lexicon key may be missing from the
            // page.
            Assert.DoesNotContain("{KWIC-", page);
            Assert.DoesNotContain("No translation found", page);

            // The script the page links defines what the note's links call.
            var script = Regex.Match(page, "<script language=\"javascript\" src=\"([^\"]+)\"").Groups[1].Value;
            // The src attribute is HTML-encoded in the page, so it is decoded before being
            // requested.
            var showcache = Get(HttpUtility.HtmlDecode(script)).Text;
            foreach (var function in new[] { "GallaTixInit", "GallaTixShowHideNote", "GallaTixGoToNext", "GallaTixGoToPrev" })
                Assert.Contains("function " + function + "(", showcache);
        }

        [Fact]
        public void SettingsScriptNamesIndexSessionAndSelectors()
        {
            var settings = Get("/noncachedjavascript.gallatix/gallatix?sn=live&bxs=input.ess-searchbox&bts=input.ess-searchbutton&sl=en-US&si=" + Visitor).Text;

            // The whole settings script is compared, so any change in field order or quoting fails
            // the test.
            Assert.Equal("var gallaTix = {searchIndexName: 'live',sessionId: '" + Visitor + "',rootPath:'/',sl:'en-US',autoCompleteSearchBoxJSSelector:'input.ess-searchbox',searchButtonJSSelector:'input.ess-searchbutton'};", settings);
            // The sessionid method writes the session id into the page's si field.
            Assert.Equal("document.getElementById('si').value=gallaTix.sessionId;", Get("/noncachedjavascript.gallatix/sessionid?sn=live&sl=en-US").Text);

            // A selector with quotes stays inside its string.
            Assert.Contains("autoCompleteSearchBoxJSSelector:'input[name=\\u0027query\\u0027]',", Get("/noncachedjavascript.gallatix/gallatix?sn=live&bxs=input%5bname%3d%27query%27%5d&bts=input.ess-searchbutton&sl=en-US").Text);
        }

        [Fact]
        public void DiagnosticsPageListsVersionsServicesAndTheIndex()
        {
            // Without sn the page still renders, and it lists the "live" index.
            var reply = Get("/diagnosticspage.gallatix");
            var page = reply.Text;

            Assert.StartsWith("text/html", reply.Headers["Content-Type"]);
            Assert.Contains("<td>GallaTix</td><td>1.0.0.0</td>", page);
            Assert.Contains("<td>ISearchResultProvider</td><td>DefaultSearchResultProvider</td>", page);
            Assert.Contains("<caption>live</caption>", page);
            // The page links the index to the search server's own URL.
            Assert.Contains("<a href=\"" + _server.Url + "\">", page);
            // The server's own answer to the version query.
            Assert.Contains("GallaTix search server (stand-in)", page);
        }

        // Rules

        [Fact]
        public void RestfulAndLegacyUrlsGiveTheSameCommand()
        {
            // Only parses, without running a command, so both URL forms can be compared field by
            // field.
            Func<string, CommandData> parse = url =>
            {
                var context = new HttpContextWrapper(new HttpContext(new HandlerRequest(url)));
                return UrlParser.Create(context.Request.Url, context).Parse();
            };

            // The path form names the command and click type in the path, while the legacy
            // h.gallatix form carries the same choice as numbers in sht and crts. Both must parse
            // alike.
            foreach (var click in new[] { parse("/app/clicktracking.gallatix/BestBet?sn=live&hu=http%3a%2f%2fsite%2fa&si=s&rid=42&pisr=3"), parse("/app/h.gallatix?sht=4&crts=1&sn=live&hu=http%3a%2f%2fsite%2fa&si=s&rid=42&pisr=3") })
            {
                Assert.Equal(CommandTypes.ClickRegistration, click.CommandType);
                Assert.Equal(ClickRegistrationTypes.BestBet, click.ClickRegistrationType);
                // hu comes back URL-decoded, and rid and pisr come back as the integers 42 and 3.
                Assert.Equal(new object[] { "live", "http://site/a", "s", 42, 3 }, new object[] { click.SearchIndexName, click.HitUrl, click.SessionId, click.ResponseId, click.PositionInSearchResult });
            }
            // The encoded comma in fid is decoded, and min=True becomes the boolean true.
            foreach (var styles in new[] { parse("/embeddedresources.gallatix/css?fid=gallatix%2cshowcache&min=True"), parse("/h.gallatix?sht=1&fid=gallatix%2cshowcache&min=True") })
                Assert.Equal(new object[] { CommandTypes.EmbeddedResource, EmbeddedResourceTypes.css, "gallatix,showcache", true }, new object[] { styles.CommandType, styles.EmbeddedResourceTypes, styles.FileIds, styles.Minified });

            Assert.Equal(EmbeddedResourceTypes.js, parse("/h.gallatix?sht=2&fid=gallatix").EmbeddedResourceTypes);
            Assert.Equal(EmbeddedResourceTypes.image, parse("/h.gallatix?sht=5&f=logo.png").EmbeddedResourceTypes);
            Assert.Equal("sessionid", parse("/noncachedjavascript.gallatix/sessionid?sn=live").NonCachedJsMethodName);
            // The query parameter is read even when its name is written Q, because ASP.NET's
            // QueryString ignores case in names.
            Assert.Equal("ca", parse("/autocomplete.gallatix?Q=ca").Query);
            Assert.Equal(CommandTypes.CachedPage, parse("/cachedpage.gallatix?query=cars").CommandType);
            Assert.Equal(CommandTypes.Diagnostics, parse("/h.gallatix?sht=8").CommandType);
            // A legacy URL without sht names no command, and parsing throws.
            Assert.ThrowsAny<Exception>(() => parse("/h.gallatix?fid=gallatix"));
        }

        [Fact]
        public void UrlWithoutIndexNameUsesTheFirstIndex()
        {
            // Through FactoryHandler, a URL without sn gets the first index, here "live".
            Assert.Contains("searchIndexName: 'live'", GetFromHandler("/noncachedjavascript.gallatix/gallatix?sl=en-US").Text);
        }

        [Fact]
        public void MissingResourceIdFailsTheRequest()
        {
            // One unknown id in the fid list fails the whole bundle with a 500 whose body is just
            // an HTML comment.
            var unknown = GetFromHandler("/embeddedresources.gallatix/js?sn=live&fid=gallatix%2cnosuchscript&min=False");
            Assert.Equal(500, unknown.Status);
            Assert.Equal("<!--Exception: the request could not be processed.-->", unknown.Text);

            // An unknown image instead returns an empty body without an error.
            Assert.Empty(Get("/embeddedresources.gallatix/image?f=nosuchimage.png").Body);
        }

        [Fact]
        public void LexiconHoldsEveryKeyTheCodeAsksFor()
        {
            var lexicon = new DefaultLocalizer(new WebApplicationLocalizerLoader());
            // Keys the code passes whole, then those it builds from a prefix.
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../002_GallaTix/src");
            // The pattern takes quoted keys that start with /gallatix/, use lowercase letters and
            // slashes, end in a letter and are followed by a comma or closing parenthesis, so they
            // are call arguments. "/gallatix/search/spellheader" is taken, but "/gallatix/kwic/"
            // is not, since it ends in a slash; such prefixes are completed by the lists that
            // follow.
            var keys = Directory.GetFiles(source, "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "\"(/gallatix/[a-z/]+[a-z])\"\\s*[,)]").Cast<Match>().Select(m => m.Groups[1].Value))
                .Concat(new[] { "relevance", "date" }.Select(f => "/gallatix/search/sortorder" + f))
                .Concat(Enum.GetNames(typeof(AgeGroupingTypes)).Select(a => "/gallatix/form/ages/" + a))
                .Concat(Enum.GetNames(typeof(SearchQueryType)).Select(t => "/gallatix/kwic/" + t))
                .Concat(new[] { "html", "text", "pdf", "word", "excel", "powerpoint", "rtf", "image" }.Select(t => "/gallatix/overview/fileformats/" + t))
                .Concat(new[] { "en", "sv" }.Select(l => "/gallatix/overview/languages/" + l))
                .Distinct().ToList();

            // A floor on the key count, so a scan that finds nothing cannot pass the next check
            // vacuously.
            Assert.True(keys.Count > 40);
            Assert.DoesNotContain(keys, k => lexicon.Get(k, "en").StartsWith("No translation found"));
            // Lookup ignores the key's case: the mixed-case key still finds "Hide info".
            Assert.Equal("Hide info", lexicon.Get("/GallaTix/Kwic/HideInfo", "en"));
            // A missing key gives a message naming the key and the language rather than an
            // exception.
            Assert.Equal("No translation found for key '/gallatix/kwic/nosuchkey' in language 'en'", lexicon.Get("/gallatix/kwic/nosuchkey", "en"));
            // An unknown language gets the missing-key message too.
            Assert.StartsWith("No translation found", lexicon.Get("/gallatix/kwic/hideinfo", "xx"));
        }

        [Fact]
        public void SiteLanguageFileOverridesABuiltInText()
        {
            // GallaTix.user.en.xml, copied to <base directory>/gallatix/localization.
            var lexicon = new DefaultLocalizer(new WebApplicationLocalizerLoader()) { CultureInfo = English };

            // With CultureInfo set to English, the one-argument Get answers from the site's file,
            // whose text replaces the built-in one.
            Assert.Equal("Searched most often", lexicon.Get("/gallatix/search/topqueries"));
            Assert.Equal("Did you mean", lexicon.Get("/gallatix/search/spellheader"));
        }
    }
}
