// Stand-in for the CMS (a plain one that lets the integration run), not the real product.
// Serves the CMS's framework master page (Framework.Master beside this file, embedded) where
// UriSupport.ResolveUrlFromUIBySettings puts it: MasterPages/Frameworks/Framework.Master under the UI URL.
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;

namespace EPiServer.StandIn;

public class MasterPageProvider : VirtualPathProvider
{
    static bool IsMasterPage(string virtualPath) => string.Equals(VirtualPathUtility.ToAbsolute(virtualPath),
        UriSupport.ResolveUrlFromUIBySettings("MasterPages/Frameworks/Framework.Master"), StringComparison.OrdinalIgnoreCase);

    public override bool FileExists(string virtualPath) => IsMasterPage(virtualPath) || base.FileExists(virtualPath);

    public override VirtualFile GetFile(string virtualPath) => IsMasterPage(virtualPath) ? new MasterPageFile(virtualPath) : base.GetFile(virtualPath);

    public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart) =>
        IsMasterPage(virtualPath) ? null : base.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart);

    class MasterPageFile : VirtualFile
    {
        public MasterPageFile(string virtualPath) : base(virtualPath) { }

        public override Stream Open() => typeof(MasterPageProvider).Assembly.GetManifestResourceStream("EPiServer.StandIn.Framework.Master");
    }
}
