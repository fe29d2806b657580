/*
 * Tests the example CMS site through the CmsSite fixture, which xUnit creates once and shares
 * across this class's tests. Get sends requests and reads their status and body. Run evaluates a
 * lambda that captures nothing inside the site's application domain and brings back strings, so
 * start-up state is read where the site's start set it up. The first test requests Default.aspx
 * before reading that state, so ASP.NET has started the application. The other tests cover the
 * diagnostics page, search, a page template with its access rules, and resource pages served from
 * embedded assembly bytes.
 */
using System.IO;
using System.Linq;
using EPiServer.StandIn;
using GallaTix.Common;
using GallaTix.Configuration;
using Xunit;

namespace GallaTix.EPiServer.Tests
{
    /// <summary>
    /// example/cms hosted as ASP.NET does, under the CMS stand-in: nothing but the stand-in's
    /// start configures the integration.
    /// </summary>
    public class CmsSiteTests : IClassFixture<CmsSite>
    {
        /// <summary>
        /// The shared fixture that xUnit passes to each test instance.
        /// </summary>
        private readonly CmsSite _site;

        public CmsSiteTests(CmsSite site)
        {
            _site = site;
        }

        /// <summary>
        /// Static, so the lambdas given to Run that call it capture no instance and can cross into
        /// the site's domain. It reads the implementation type that the site's own IoC.Container
        /// registered for T, so it only gives the site's answer when run inside Run.
        /// </summary>
        private static string Implementation<T>()
        {
            return IoC.Container.Kernel.GetHandler(typeof(T)).ComponentModel.Implementation.FullName;
        }

        [Fact]
        public void StartConfiguresTheIntegrationWithItsV7Support()
        {
            // The first request makes ASP.NET start the application, so the start-up messages and
            // initialization flags read below exist.
            _site.Get("Default.aspx");

            // Every fact is computed in the site's domain and returned as a string, so only a
            // serializable string array crosses back.
            var facts = _site.Run(() => new[]
            {
                string.Join("\n", CmsHost.StartupMessages),
                InitializationModule.IsInitialized.ToString(),
                BootStrapper.IsInitialized.ToString(),
                Implementation<EPiServerEventsManager>(),
                Implementation<Extensions.ILoggedInUser>(),
                Implementation<VersionInformation>(),
                IoC.Container.Resolve<VersionInformation>().ToString()
            });

            // The start messages must record the module's Initialize call, and none of them may
            // mention a failure.
            Assert.Contains("Called GallaTix.EPiServer.InitializationModule.Initialize().", facts[0]);
            Assert.DoesNotContain("failed", facts[0]);
            Assert.Equal("True", facts[1]);
            Assert.Equal("True", facts[2]);
            // The events manager must resolve to the v7 support assembly's implementation,
            // compared by full type name.
            Assert.Equal("GallaTix.EPiServer.Support.v7_0.EPiServer7EventsManager", facts[3]);
            Assert.Equal(typeof(EPiServerLoggedInUser).FullName, facts[4]);
            Assert.Equal(typeof(EPiServerVersion).FullName, facts[5]);
            // The version text includes the CMS version read from the loaded DLL, here 7.0.
            Assert.Contains("plugin: EPiServer (EPiServer 7.0,", facts[6]);
        }

        [Fact]
        public void DiagnosticsPageNamesThePluginAndItsV7ServicesToAdministrators()
        {
            // The login query parameter selects the user whose rights the page checks; an
            // administrator sees the plugin and its service table.
            var page = _site.Get("diagnosticspage.gallatix", "login=admin:secret").Text;

            Assert.Contains("<td>GallaTix.EPiServer</td>", page);
            Assert.Contains("<td>VersionInformation</td><td>EPiServerVersion</td>", page);
            Assert.Contains("<td>EPiServerEventsManager</td><td>EPiServer7EventsManager</td>", page);
            // A non-administrator gets a plain refusal text as the page body rather than the
            // table.
            Assert.Equal("You are not authorized to view this page.", _site.Get("diagnosticspage.gallatix", "login=editor:secret").Text);
        }

        [Fact]
        public void SearchPageAnswers()
        {
            var response = _site.Get("Default.aspx", "query=bicycle");

            Assert.Equal(200, response.Status);
            // The pattern requires a first digit from 1 to 9, so "0 hits" fails and the search
            // must find something.
            Assert.Matches("[1-9][0-9]* hits for <strong>bicycle</strong>", response.Text);
        }

        [Fact]
        public void PageTemplateShowsThePageWithItsMetaTags()
        {
            var page = _site.Get("home/electric-bicycles/").Text;

            Assert.Contains("<h1>Electric bicycles</h1>", page);
            // The page's properties come out as meta tags with the EPI. prefixes: ID, description,
            // keywords and categories joined with "; ".
            Assert.Contains("<meta content=\"4\" name=\"EPI.ID\" />", page);
            Assert.Contains("<meta content=\"Electric bicycles with a long range battery.\" name=\"EPI.Description\" />", page);
            Assert.Contains("<meta content=\"electric bicycle, battery\" name=\"EPI.Keywords\" />", page);
            Assert.Contains("<meta content=\"Products; Bicycles\" name=\"EPI.Category\" />", page);

            // The restricted page gives 401 without a login and 403 to an editor, and only the
            // administrator sees its heading.
            Assert.Equal(401, _site.Get("home/administration-notes/").Status);
            Assert.Equal(403, _site.Get("home/administration-notes/", "login=editor:secret").Status);
            Assert.Contains("<h1>Administration notes</h1>", _site.Get("home/administration-notes/", "login=admin:secret").Text);
        }

        [Fact]
        public void StartRegistersTheProviderOfTheResourcePages()
        {
            // The integration's pages are served from its resources under {UIUrl without CMS/}GallaTix_Resource/.
            var ui = _site.Run(() => global::EPiServer.Configuration.Settings.Instance.UIUrl.ToString());
            // With UIUrl "~/cms/CMS/", removing "CMS/" and adding "GallaTix_Resource/" gives the
            // path cms/GallaTix_Resource/ requested below.
            Assert.Equal("~/cms/CMS/", ui);
            const string name = "GallaTix.EPiServer.Support.v7-0.dll";
            byte[] embedded;
            // The expected bytes are the support assembly embedded in the integration's own
            // assembly.
            using (var stream = typeof(InitializeEPiServerSupport).Assembly.GetManifestResourceStream("GallaTix.EPiServer.SupportAssemblies." + name))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                embedded = copy.ToArray();
            }

            var served = _site.Get("cms/GallaTix_Resource/" + name);

            Assert.Equal(200, served.Status);
            // The served body must match the embedded resource byte for byte.
            Assert.Equal(embedded, served.Body);
            // The same file name under another folder gives 404, so the provider answers only
            // under its own prefix.
            Assert.Equal(404, _site.Get("cms/Elsewhere/" + name).Status);
        }
    }
}
