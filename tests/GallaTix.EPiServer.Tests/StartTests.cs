/*
 * Checks, without hosting a site, that InitializeEPiServerSupport.LoadAssembly gives each CMS
 * major and minor version its own support assembly with its own services, and that
 * EPiServerVersion reports the version of the referenced CMS DLL; test parallelization is turned
 * off for the assembly.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GallaTix.EPiServer.Tests
{
    public class StartTests
    {
        [Fact]
        public void EachVersionLoadsItsOwnSupportAssembly()
        {
            var v5 = InitializeEPiServerSupport.LoadAssembly(5, 0);
            var v7 = InitializeEPiServerSupport.LoadAssembly(7, 0);

            Assert.Equal("GallaTix.EPiServer.Support.v5-0", v5.GetType().Assembly.GetName().Name);
            // The v5 support offers exactly one service, the version helper, while the v7 support
            // also supplies the events manager.
            Assert.Equal(new[] { "IEPiServerVersionHelper" }, v5.GetServices().Select(s => s.Service.Name));
            Assert.Equal("GallaTix.EPiServer.Support.v7-0", v7.GetType().Assembly.GetName().Name);
            Assert.Contains(v7.GetServices(), s => s.Service == typeof(EPiServerEventsManager));
        }

        [Fact]
        public void VersionTextNamesTheCmsVersionOfEPiServerDll()
        {
            var file = FileVersionInfo.GetVersionInfo(typeof(global::EPiServer.DataFactory).Assembly.Location);

            var version = new EPiServerVersion();

            Assert.Equal("EPiServer", version.Plugin);
            // The referenced DLL must be version 7, so the text checked next reads "EPiServer
            // 7.x,".
            Assert.Equal(7, file.FileMajorPart);
            Assert.Contains(string.Format("plugin: EPiServer (EPiServer {0}.{1},", file.FileMajorPart, file.FileMinorPart), version.ToString());
        }
    }
}
