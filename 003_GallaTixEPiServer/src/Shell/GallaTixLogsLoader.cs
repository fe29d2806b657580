/*
 * Web Forms page that shows the current log file, optionally filtered to one search index named by
 * the "sn" query value. It sets the header and log file caption and loads the filtered log XML
 * into the Xml control. When there is any XML, it rewrites it through an embedded XSLT before
 * binding.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Xsl;
using GallaTix.Common;
using GallaTix.Extensions;
using System.Xml.XPath;
using EPiServer.Web;
using GallaTix.Factories;
using GallaTix.Logging;
using GallaTix.SearchIndexes;
using GallaTix.UI;

namespace GallaTix.EPiServer.Shell
{
    public class GallaTixLogsLoader : Page
    {
        public string Header;

        public string LogFileName;

        protected Xml XmlControl;

        private string _searchIndexName;

        protected override void OnLoad(EventArgs e)
        {            
            base.OnLoad(e);
            _searchIndexName = Request.QueryString["sn"];

            if (!string.IsNullOrEmpty(_searchIndexName))
            {
                // The name must resolve to a search index, since its display name is read for the
                // header.
                SearchIndex searchIndex = SearchIndexFactory.GetSearchIndex(_searchIndexName);
                Header = string.Format("Logs for '{0}':", searchIndex.DisplayName);
            }
            else
            {
                Header = "Logs:";
            }
            
            LogFileName = string.Format("Log File: {0}", LoggingUtility.GetCurrentLogFileName());

            XmlControl.DocumentContent = LoggingUtility.FilterLogFileXml(_searchIndexName);

            // An empty result skips the transform and leaves the control's content empty.
            if(!string.IsNullOrEmpty(XmlControl.DocumentContent))
            {
                XslCompiledTransform xslt = new XslCompiledTransform();
                // The stylesheet is an embedded resource in the assembly that holds
                // InitializationModule.
                using (var xsltReader = new XmlTextReader(ResourceUtility.GetResourceStream(typeof(InitializationModule).Assembly, "GallaTix.EPiServer.Shell.Logs.xslt")))
                    xslt.Load(xsltReader);

                StringBuilder builder = new StringBuilder();
                XmlTextWriter writer = new XmlTextWriter(new StringWriter(builder));
                // DTD processing is prohibited on the log XML before it is transformed.
                xslt.Transform(new XmlTextReader(new StringReader(XmlControl.DocumentContent)) { DtdProcessing = DtdProcessing.Prohibit }, writer);

                XmlControl.DocumentContent = builder.ToString();
                XmlControl.DataBind();
            }
        }

        protected string RenderStylesheet(Page page)
        {
            // The culture comes from the "sl" request value, defaulting to "en-US"; the returned
            // helper must also implement IEPiServerHtmlHelpers for the cast to succeed.
            IHtmlHelpers htmlHelpers = HtmlHelperFactory.Get<UI.XHtmlHelpers>(_searchIndexName, new CultureInfo(Request["sl"] ?? "en-US"));
            return ((IEPiServerHtmlHelpers)htmlHelpers).EpiServer_CmsStyleSheetLinks(page);
        }
    }
}
