using EPiServer.UI;
using EPiServer;
using GallaTix.Common;
using System.Web;

namespace GallaTix.EPiServer.Shell
{
    public class GallaTixPage : GallaTixPageBase
    {
        protected override void OnPreInit(System.EventArgs e)
        {
            base.OnPreInit(e);

            // Uses the CMS UI framework master page so the admin page matches the edit interface.
            MasterPageFile = UriSupport.ResolveUrlFromUIBySettings("MasterPages/Frameworks/Framework.Master");
        }

        public string AbsoluteUiUrl = VirtualPathUtility.ToAbsolute(SingleAssemblyInitPlugin.AssemblyResourceProvider.UiUrl);

        /// <summary>
        /// Returns the request path up to and including its last slash, e.g.
        /// "/ui/x/GallaTixPage.aspx" gives "/ui/x/".
        /// </summary>
        public string GetGallaTixResourcePath()
        {
            string url = WebUtility.Context.Request.RawUrl.Split('?')[0];
            url = url.Substring(0, url.LastIndexOf("/") + 1);
            return url;
        }
    }
}
