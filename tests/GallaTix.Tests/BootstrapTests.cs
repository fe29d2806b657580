/*
 * Tests bootstrapping from site.config in the output directory. Start resets BootStrapper and the
 * static log settings, then initializes with any code overrides; Dispose resets again, so every
 * test begins uninitialized. Test parallelization is disabled because BootStrapper, the IoC
 * containers, GallaTixConfiguration's statics and HttpContext.Current are shared by the whole
 * process. The tests expect site.config to name NeverExpires (with its Label) and
 * ConfiguredVersion, while FixedStatsUrl and EchoCommand are overrides given in code.
 */
using System;
using System.IO;
using System.Linq;
using Castle.Windsor;
using GallaTix.Common;
using GallaTix.Configuration;
using GallaTix.Extensions;
using GallaTix.Extensions.Internal;
using GallaTix.Logging;
using GallaTix.SearchIndexes;
using GallaTix.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GallaTix.Tests
{
    /// <summary>
    /// Expired returns false for any time, so anything cached under it never expires; the settable
    /// Label lets a test see a value that configuration assigned.
    /// </summary>
    public class NeverExpires : IExpiration
    {
        public string Label { get; set; }
        public bool Expired(DateTime? lastCached) { return false; }
    }

    public class ConfiguredVersion : VersionInformation
    {
        /// <summary>
        /// A distinct Plugin value, so a resolved instance is recognisably this override rather
        /// than the default.
        /// </summary>
        public override string Plugin { get { return "configured"; } }
    }

    public class BootstrapTests : IDisposable
    {
        internal static string SiteConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.config");

        /// <summary>
        /// Reset comes first because a second Initialize without it throws, as the first test
        /// shows. Clearing LogFile and LogLevel keeps one test's log settings from carrying into
        /// the next, so the configuration file decides them again.
        /// </summary>
        internal static void Start(params GallaTixServiceOverride[] overrides)
        {
            BootStrapper.Reset();
            GallaTixConfiguration.LogFile = null;
            GallaTixConfiguration.LogLevel = null;
            BootStrapper.Initialize(new WebGallaTixConfiguration(overrides) { ConfigFilePath = SiteConfig });
        }

        /// <summary>
        /// Runs after each test so the next one starts uninitialized.
        /// </summary>
        public void Dispose()
        {
            BootStrapper.Reset();
        }

        [Fact]
        public void SiteConfigurationBootstrapsOneIndexWithItsCommandsAndLog()
        {
            Start();

            // Each search index gets its own container, looked up by the index name "main".
            IWindsorContainer main = IoC.SearchIndexContainer("main");
            Assert.Equal("Main index", main.Resolve<SearchIndex>().DisplayName);
            // Names are sorted so the comparison ignores registration order; exactly these six
            // commands must be registered.
            var commands = main.Resolve<HttpHandlerCommandFactory>()._commands.Select(c => c.GetType().Name).OrderBy(n => n);
            Assert.Equal(new[] { "CachedPageCommand", "ClickTrackingCommand", "DiagnosticsPageCommand", "EmbeddedResourceCommand", "NonCachedJavascriptCommand", "QueryCompletionCommand" }, commands);

            var logger = IoC.Container.Resolve<IGallaTixLogger>();
            logger.Info("written at info " + Guid.NewGuid());
            // The debug line must be missing from the log, so the configured level is above debug
            // while info still gets through.
            logger.Debug("not written at debug");
            var log = File.ReadAllText(LoggingUtility.GetCurrentLogFileName());
            Assert.Contains("[INFO]", log);
            Assert.DoesNotContain("not written at debug", log);

            // Initializing again without a reset throws, and the message says the system is
            // initialized only once.
            var second = Assert.Throws<SystemException>(() => BootStrapper.Initialize(new WebGallaTixConfiguration()));
            Assert.Contains("initialize the system once", second.Message);
        }

        [Fact]
        public void OverridesFromConfigAndCodeReplaceDefaults()
        {
            // The code override replaces IStatsUrlProvider, while VersionInformation and
            // IExpiration are replaced from site.config.
            Start(GallaTixServiceOverride<IGallaTixOverridable>.For<IStatsUrlProvider>().ImplementedBy<FixedStatsUrl>());

            Assert.IsType<ConfiguredVersion>(IoC.Container.Resolve<VersionInformation>());
            var expiration = Assert.IsType<NeverExpires>(IoC.SearchIndexContainer("main").Resolve<IExpiration>());
            Assert.Equal("from config", expiration.Label);
            Assert.IsType<FixedStatsUrl>(IoC.SearchIndexContainer("main").Resolve<IStatsUrlProvider>());
        }

        [Fact]
        public void OverridingAMultiImplementationServiceKeepsTheOthers()
        {
            // Works on the default service list directly, and OverrideDefaultServices changes that
            // list in place.
            var services = new WebGallaTixConfiguration().DefaultServices;
            var before = services.Count(s => s.Service == typeof(IHttpHandlerCommand));

            GallaTixConfiguration.OverrideDefaultServices(services,
                GallaTixServiceOverride<IGallaTixOverridable>.For<IHttpHandlerCommand>().ImplementedBy<EchoCommand>(),
                GallaTixServiceOverride<IGallaTixOverridable>.For<IHttpHandlerCommand>().ImplementedBy<EchoCommand>());

            // Two identical overrides add a single registration and remove none, so with 6
            // commands before there must be 7 after.
            Assert.Equal(before + 1, services.Count(s => s.Service == typeof(IHttpHandlerCommand)));
        }

        [Fact]
        public void ServicesLiveOncePerWebRequestAndAnewOutsideOne()
        {
            Start();
            var main = IoC.SearchIndexContainer("main");
            // Outside a web request each resolve builds a new instance.
            System.Web.HttpContext.Current = null;
            Assert.NotSame(main.Resolve<IExpiration>(), main.Resolve<IExpiration>());

            // Inside a request the same instance is returned. The context is cleared afterwards so
            // later tests run outside a request.
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://localhost/", ""), new System.Web.HttpResponse(new StringWriter()));
            Assert.Same(main.Resolve<IExpiration>(), main.Resolve<IExpiration>());
            System.Web.HttpContext.Current = null;
        }
    }

    public class FixedStatsUrl : IStatsUrlProvider
    {
        public string FetchUrl() { return "http://127.0.0.1/stats"; }
    }

    public class EchoCommand : IHttpHandlerCommand
    {
        /// <summary>
        /// Never claims a command type, so the factory never chooses it.
        /// </summary>
        public bool CanExecuteCommand(CommandTypes commandType) { return false; }
        public HttpCommandResult Execute(CommandData commandData) { return null; }
    }
}
