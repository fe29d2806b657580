/*
 * Builds an HTML link tag that loads the default theme's system stylesheet, resolving its
 * app-relative path against the given page.
 */
using System.Text;
using System.Web.UI;
using GallaTix.Extensions;

namespace GallaTix.EPiServer.Support {
    /// <inheritdoc />
    internal class EPiServerVersion5Helper : IEPiServerVersionHelper, IGallaTixOverridable {
        public string CreateEPiServerCssLinks(Page page)
        {
            var sb = new StringBuilder();
            // ResolveUrl turns the ~ path into a URL the browser can use from this page.
            sb.Append(string.Format("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\">", page.ResolveUrl("~/App_Themes/Default/styles/system.css")));
            return sb.ToString();
        }

    }
}
