/*
 * Page base class that reads the search index name from the "sn" query value and renders EPiServer
 * CMS stylesheet links.
 */
using System;
using System.Globalization;
using System.Web.UI;
using GallaTix.Common;
using GallaTix.Extensions;
using GallaTix.Factories;
using GallaTix.UI;

namespace GallaTix.EPiServer.Shell
{
    public class GallaTixDiagnosticsLoader : Page
    {
        public HtmlHelper _helper = HtmlHelperFactory.Get() as HtmlHelper;

        private string _searchIndexName;

        protected override void OnLoad(EventArgs e)
        {
            _searchIndexName = Request.QueryString["sn"];
        }

        protected string RenderStylesheet(Page page)
        {
            // Depends on OnLoad having stored the index name. The "sl" value picks the culture and
            // defaults to en-US; an unknown culture name throws.
            IHtmlHelpers helper = HtmlHelperFactory.Get<XHtmlHelpers>(_searchIndexName, new CultureInfo(Request["sl"] ?? "en-US"));
            return ((IEPiServerHtmlHelpers)helper).EpiServer_CmsStyleSheetLinks(page);
        }
    }
}
