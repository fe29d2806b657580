// Stand-in for the CMS (a plain one that lets the integration run), not the real product.
// ClientResources gives the <link> tag of a named client resource: a style sheet
// {UI root}/Shell/ClientResources/{name}.css, where the UI root is appSettings "EPiServer:UIUrl"
// (default "~/cms/CMS/") without its last "CMS/" segment.
using System;
using System.Configuration;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

namespace EPiServer.Framework.Web.Mvc.Html
{
    public static class ClientResourceExtensions
    {
        public static IHtmlString ClientResources(this Page page, string name)
        {
            string ui = ConfigurationManager.AppSettings["EPiServer:UIUrl"];
            if (string.IsNullOrEmpty(ui)) ui = "~/cms/CMS/";
            if (!ui.EndsWith("/")) ui += "/";
            if (ui.EndsWith("/CMS/", StringComparison.OrdinalIgnoreCase)) ui = ui.Substring(0, ui.Length - 4);
            string href = ui + "Shell/ClientResources/" + name + ".css";
            if (href.StartsWith("~"))
                href = HostingEnvironment.IsHosted ? VirtualPathUtility.ToAbsolute(href) : href.Substring(1);
            return new HtmlString(string.Format("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" />\n", HttpUtility.HtmlAttributeEncode(href)));
        }
    }
}
