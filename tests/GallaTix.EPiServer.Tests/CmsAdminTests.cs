/*
 * Checks the integration's admin pages through a shared CmsSite fixture. Run executes code in the
 * site and returns its result, and Get requests a path with a query string and yields the
 * response. The tests cover the shell menu item's URL, the links on the main admin page, the
 * statistics loader's iframe, the diagnostics page shown only to administrators, log entries
 * filtered by index name, and compiling the tree tab and file information markup to their
 * code-behind types.
 */
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using GallaTix.Common;
using GallaTix.EPiServer.Shell;
using Xunit;

namespace GallaTix.EPiServer.Tests
{
    /// <summary>
    /// The integration's admin pages in example/cms, served from GallaTix.EPiServer's resources
    /// under {UIUrl without CMS/}GallaTix_Resource/ (here /cms/GallaTix_Resource/).
    /// </summary>
    public class CmsAdminTests : IClassFixture<CmsSite>
    {
        /// <summary>
        /// Relative path, without a leading slash, used for requests; the links in the pages carry
        /// it with a leading slash, as the asserts show.
        /// </summary>
        private const string Resources = "cms/GallaTix_Resource/";
        private readonly CmsSite _site;

        public CmsAdminTests(CmsSite site)
        {
            _site = site;
        }

        [Fact]
        public void MenuItemOpensTheGallaTixPage()
        {
            // The shell must expose exactly one menu item; Single throws if there are none or
            // several, and the test fails.
            var url = _site.Run(() => new GallaTixShell().GetMenuItems().Single().Url);

            Assert.Equal("/" + Resources + "GallaTixPage.aspx", url);
        }

        [Fact]
        public void GallaTixPageLinksTheIndexStatisticsDiagnosticsAndLogs()
        {
            // The query's login value is how these tests request a page as a signed-in user.
            var page = _site.Get(Resources + "GallaTixPage.aspx", "login=admin:secret").Text;

            Assert.Contains(">CMS example site</a>", page);
            // The stats URL appears percent-encoded in lower-case hex (%3a, %2f), and its port is
            // taken from the fixture's search server.
            Assert.Contains(string.Format("href=\"/{0}GallaTixStatsLoader.aspx?url=http%3a%2f%2f127.0.0.1%3a{1}%2fstats", Resources, _site.SearchPort), page);
            Assert.Contains("href=\"/" + Resources + "GallaTixDiagnosticsLoader.aspx?sn=main\"", page);
            Assert.Contains("href=\"/" + Resources + "GallaTixLogsLoader.aspx?sn=main\"", page);
        }

        [Fact]
        public void StatsLoaderShowsTheStatisticsPageOfItsUrl()
        {
            // The url parameter is decoded into the iframe source, query included; a javascript:
            // URL yields no iframe at all.
            Assert.Contains("<iframe src=\"http://127.0.0.1:8741/stats?lang=en\"", _site.Get(Resources + "GallaTixStatsLoader.aspx", "url=http%3a%2f%2f127.0.0.1%3a8741%2fstats%3flang%3den").Text);
            Assert.DoesNotContain("<iframe", _site.Get(Resources + "GallaTixStatsLoader.aspx", "url=javascript:alert(1)").Text);
        }

        [Fact]
        public void DiagnosticsLoaderShowsTheIndexWithTheCmsStyleSheetsToAdministratorsOnly()
        {
            var page = _site.Get(Resources + "GallaTixDiagnosticsLoader.aspx", "sn=main&login=admin:secret").Text;

            Assert.Contains("<title>GallaTix Diagnostics</title>", page);
            // The style sheet must sit inside the head, so the search is limited to the text
            // before </head>.
            Assert.Contains("href=\"/cms/Shell/ClientResources/ShellCore.css\"", page.Substring(0, page.IndexOf("</head>")));
            Assert.Contains("<caption>main</caption>", page);
            // Without a login the loader answers only the refusal text, which is compared after
            // trimming.
            Assert.Equal("You are not authorized to view this page.", _site.Get(Resources + "GallaTixDiagnosticsLoader.aspx", "sn=main").Text.Trim());
        }

        [Fact]
        public void LogsLoaderShowsTheLogEntriesThatNameTheIndex()
        {
            // A first request gets the site running before entries are logged through Run.
            _site.Get("Default.aspx");
            _site.Run(() =>
            {
                Logger.Instance.Info("Entry of the index main");
                Logger.Instance.Info("Entry of another index");
                // Run needs a result, so the lambda returns a dummy 0.
                return 0;
            });

            var page = _site.Get(Resources + "GallaTixLogsLoader.aspx", "sn=main").Text;

            // The quotes around the site name come out HTML-encoded as &#39;.
            Assert.Contains("Logs for &#39;CMS example site&#39;:", page);
            // The logger column may hold any GallaTix-prefixed name, hence the regex.
            Assert.Matches("<td>INFO</td><td>GallaTix[.A-Za-z0-9]*</td><td><pre>Entry of the index main</pre></td>", page);
            Assert.DoesNotContain("Entry of another index", page);
        }

        [Fact]
        public void TreeTabAndLegacyFileInformationPageCompileFromTheirMarkup()
        {
            // The page compiler maps paths through the current request.
            var bases = _site.Run(() =>
            {
                // A request built from empty paths and a null writer gives BuildManager a current
                // HttpContext. It is set inside Run so that it applies in the site.
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", TextWriter.Null));
                return new[]
                {
                    BuildManager.GetCompiledType("~/GallaTix_Resource/GallaTixTreeTab.ascx").BaseType.FullName,
                    BuildManager.GetCompiledType("~/GallaTix/FileInformation.aspx").BaseType.FullName
                };
            });

            // Each compiled markup type derives from its code-behind class, so the base type names
            // identify them.
            Assert.Equal(new[] { typeof(GallaTixTreeTab).FullName, typeof(FileInformation).FullName }, bases);
        }
    }
}
