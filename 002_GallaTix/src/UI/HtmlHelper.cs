/*
 * Renders search-page fragments as HTML strings: search hits, best bets, facet lists and tabs,
 * pagination, sort orders, spelling suggestions, query refinements, popular queries and hits,
 * search boxes, script and stylesheet links, a cached-page view and a diagnostics page. Each
 * public method builds nested Common.TagBuilder elements, appends child markup through InnerHtml
 * and returns a string, so the results can be joined by concatenation. Links start from the
 * current request's raw URL and are reshaped with UrlBuilder. Data comes from the index named by
 * SearchIndexName and from the injected Translator, UserSession and diagnostics services, which
 * must be set before rendering. Some calls share state: FacetTabs records the tab facet that
 * ResultFacetList later skips, one Result overload changes every later hit link, and the script
 * helpers remember what they have already emitted, per request or per instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;
using GallaTix.Domain;

namespace GallaTix.UI
{
    /// <summary>
    /// Subclasses implement the abstract tag hooks declared below. Every rendering method relies on
    /// them for headings, named container elements, menus and lists, so a subclass decides the
    /// surrounding markup while the content and URL logic stays in this class.
    /// </summary>
    public abstract class HtmlHelper :
        Extensions.IHtmlHelpers,
        Extensions.IGallaTixOverridable,
        Extensions.IEPiServerHtmlHelpers,
        Extensions.SitecoreHtmlHelpers
    {
        /// <summary>
        /// Heading levels passed to GetHeadingByLevel. Level 1 is used only for the result message.
        /// Level 2 is used for best bets, hit and recommendation titles, the facet-list headings
        /// and the spelling heading. Facet headers pass 3 directly and section captions pass 0.
        /// </summary>
        public const int HeaderLevel1 = 1;
        public const int HeaderLevel2 = 2;

        /// <summary>
        /// Tab facet found by the most recent FacetTabs call. ResultFacetList_Facet compares each
        /// facet's Id against it to leave the tab facet out of the side list, so FacetTabs has to
        /// run before ResultFacetList for that exclusion to happen. The field stays null until
        /// FacetTabs runs, and it is reset to null when a result has no tab facet.
        /// </summary>
        private Domain.Facet tabFacet_;
        /// <summary>
        /// Set only by Result(result, includeRecommendationInfoInUrl) and read by GetUrl. The value
        /// stays on the instance, so once it is true every later hit link and popular-hit link from
        /// this helper also carries the si, rid and sn parameters.
        /// </summary>
        private bool addRecommendationInfo;

        protected HtmlHelper() { }

        /// <summary>
        /// GetHeadingByLevel receives 0 for diagnostics captions and 1 to 3 elsewhere. GetTagByName
        /// receives element names such as section, aside, nav, footer, header and article, plus
        /// names of diagnostics sections. GetHitDateTime receives a hit's UTC date as text. The two
        /// Add...Attributes hooks change the passed builder in place.
        /// </summary>
        protected abstract Common.TagBuilder GetHeadingByLevel(Int32 level);
        protected abstract Common.TagBuilder GetTagByName(string name);
        protected abstract Common.TagBuilder GetHitDateTime(string time);
        protected abstract void AddSortOrderAttributes(ref Common.TagBuilder menu);
        protected abstract void AddSearchBoxAttributes(ref Common.TagBuilder textBox);
        protected abstract Common.TagBuilder GetMenuTag();
        protected abstract Common.TagBuilder GetUnorderedListTag();

        #region Search Results

        /// <summary>
        /// Returns a best bet formated in Html.
        /// </summary>
        public virtual string ResultBestBets(
            IEnumerable<Domain.BestBet> bets)
        {
            // An empty sequence gives an empty string. Otherwise the markup of each bet is
            // concatenated in input order. Count() runs through the sequence once, and a null
            // sequence throws instead of returning empty.
            if (bets.Count() == 0)
                return string.Empty;

            StringBuilder html = new StringBuilder();
            bets.ToList().ForEach(b => html.Append(ResultBestBetItem(b)));
            return html.ToString();
        }
        protected virtual string ResultBestBetItem(
            Domain.BestBet bet)
        {
            // Each best bet becomes a section with three CSS classes. The section holds one
            // anchor, whose href and title come from the bet, wrapping a level-2 title heading and
            // a paragraph with the description. bet.Url must be non-null because ToString is
            // called on it.
            Common.TagBuilder headline = GetTagByName("section");
            headline.AddCssClass("ess-searchResult");
            headline.AddCssClass("ess-bestBet");
            headline.AddCssClass("ess-box");
            Common.TagBuilder anchor = new Common.TagBuilder("a");
            anchor.MergeAttribute("href", bet.Url.ToString());
            anchor.MergeAttribute("title", bet.Title);
            Common.TagBuilder H2 = GetHeadingByLevel(HtmlHelper.HeaderLevel2);
            H2.SetInnerText(bet.Title);
            Common.TagBuilder p = new Common.TagBuilder("p");
            p.InnerHtml += bet.Description;

            anchor.InnerHtml += H2;
            anchor.InnerHtml += p;
            headline.InnerHtml += anchor.ToString();
            return headline.ToString();
        }

        #endregion Search Results

        #region Cached Page
        /// <summary>
        /// Get a cached page parse it and render it in Html format.
        /// </summary>
        public virtual string CachedPage()
        {
            // The cached-page request carries query, hu (source address), ohn (hit position) and
            // rid (response id). These are the same names that ResultHitShowCachedLink writes into
            // the cached-copy link. Convert.ToInt32 gives 0 for a missing rid and throws
            // FormatException for non-numeric text.
            HttpRequestBase request = Common.WebUtility.Context.Request;
            string query = request["query"];
            string sourceLink = request["hu"];
            int ordinalNumberInResult = ParameterConv.GetInt(request["ohn"]);
            int responseId = Convert.ToInt32(request["rid"]);

            // The stored copy of the page is fetched from the index named by SearchIndexName,
            // using the hit identified by the request parameters. RenderCachedPage then fills in
            // the placeholders of that copy.
            Domain.CachedPage cachedPage =
                Factories.SearchIndexFactory.GetSearchIndex(SearchIndexName)
                    .GetCachedPage(sourceLink,
                                   ordinalNumberInResult,
                                   query,
                                   responseId,
                                   "fromCachedPage");
            return RenderCachedPage(cachedPage);
        }

        /// <summary>
        /// Fills two placeholders in the stored page. {KWIC-HEAD} receives the script globals, the
        /// showcache script include and the showcache stylesheet link. {KWIC-BODY} receives the
        /// note panel followed by a script that calls GallaTixInit. The Page property of the passed
        /// object is overwritten and also returned. A missing placeholder leaves that part of the
        /// page unchanged.
        /// </summary>
        public virtual string RenderCachedPage(Domain.CachedPage cachedPage)
        {
            string html = string.Empty;

            string baseUrl = Common.WebUtility.Context.Request.Url.ToString();

            // The globals script comes before the showcache script include. Scripts run in
            // document order, so those globals already exist when the included file executes.
            html += BuildJsVariables(cachedPage, baseUrl);

            html += IncludeShowCaseJsFile(true);
            html += BuildStyleSheetLink(true);

            cachedPage.Page = cachedPage.Page.Replace("{KWIC-HEAD}", html);

            // Cleared so the body markup starts empty. Without this step the head scripts would be
            // inserted a second time, into the body.
            html = string.Empty;

            // The address comes from the hu request parameter. It is shown HTML-encoded as the
            // link text, while the href uses the checked sourceHref, so a rejected scheme still
            // displays its text but links to "#".
            string sourceLink = Common.WebUtility.Context.Request.Params["hu"];
            // Only a web address becomes a link; any other scheme links nowhere.
            Uri sourceUri;
            string sourceHref = Uri.TryCreate(sourceLink, UriKind.Absolute, out sourceUri) && (sourceUri.Scheme == Uri.UriSchemeHttp || sourceUri.Scheme == Uri.UriSchemeHttps) ? sourceLink : "#";

            // The warning sentence places the checked address inside a hand-written anchor.
            // HtmlAttributeEncode keeps quotes in the address from ending the href attribute. The
            // translated fragments around it are inserted unencoded.
            string warning =
                Translator.Get("/gallatix/kwic/pageupdated") +
                " <a href=\"" + HttpUtility.HtmlAttributeEncode(sourceHref) + "\">" +
                 Translator.Get("/gallatix/kwic/thelatestversion") + "</a>.";

            string description = GenerateCacheDescription(cachedPage);

            // The note panel holds a header paragraph with the show/hide toggle, then an info
            // block of three paragraphs: the saved-copy label with the source link, the match
            // description with next and previous links, and the warning about updates.
            Common.TagBuilder mainDiv = new Common.TagBuilder("div");
            mainDiv.AddCssClass("GallaTixLogo");
            mainDiv.MergeAttribute("id", "GallaTixNote");
            mainDiv.InnerHtml += BuildGallaTixNoteHeader();

            Common.TagBuilder innerDiv = new Common.TagBuilder("div");
            innerDiv.MergeAttribute("id", "GallaTixNoteInfo");

            Common.TagBuilder p = new Common.TagBuilder("p");

            Common.TagBuilder strong = new Common.TagBuilder("strong");
            strong.InnerHtml += Translator.Get("/gallatix/kwic/savedcopy");

            Common.TagBuilder a = new Common.TagBuilder("a");
            a.MergeAttribute("href", sourceHref);
            a.MergeAttribute("target", "_self");
            a.InnerHtml += HttpUtility.HtmlEncode(sourceLink);
            strong.InnerHtml += a;
            p.InnerHtml += strong;
            innerDiv.InnerHtml += p;

            Common.TagBuilder p1 = new Common.TagBuilder("p");

            p1.InnerHtml += description;
            innerDiv.InnerHtml += p1;

            Common.TagBuilder p2 = new Common.TagBuilder("p");
            p2.InnerHtml += warning;
            innerDiv.InnerHtml += p2;

            mainDiv.InnerHtml += innerDiv;

            html += mainDiv.ToString();
            // The init script is wrapped in HTML comment markers. It follows the panel in document
            // order, so the panel elements have already been parsed when the script runs.
            Common.TagBuilder script = new Common.TagBuilder("script");
            script.MergeAttribute("type", "text/javascript");
            script.MergeAttribute("language", "javascript");
            script.InnerHtml += "<!--\n";
            script.InnerHtml += "GallaTixInit();\n";
            script.InnerHtml += "//-->";
            html += script;
            cachedPage.Page = cachedPage.Page.Replace("{KWIC-BODY}", html);
            return cachedPage.Page;
        }

        /// <summary>
        /// Header line of the note: a span holding a javascript: link to GallaTixShowHideNote,
        /// labelled with the translated "hide info" text, followed by the "cached page" text. The
        /// ids are fixed strings, so one note per page is assumed.
        /// </summary>
        Common.TagBuilder BuildGallaTixNoteHeader()
        {
            Common.TagBuilder p = new Common.TagBuilder("p");
            p.MergeAttribute("id", "GallaTixNoteHeader");

            Common.TagBuilder span = new Common.TagBuilder("span");
            span.MergeAttribute("id", "GallaTixNoteShowHide");

            Common.TagBuilder a = new Common.TagBuilder("a");
            a.MergeAttribute("id", "GallaTixNoteToggle");
            a.MergeAttribute("href", "javascript:GallaTixShowHideNote();");
            a.InnerHtml += Translator.Get("/gallatix/kwic/hideinfo");

            span.InnerHtml += a;
            p.InnerHtml += span;



            p.InnerHtml += Translator.Get("/gallatix/kwic/cachedpage");

            return p;
        }

        /// <summary>
        /// The stylesheet URL is built from SearchIndexName and the showcache sheet. The minified
        /// flag selects the compressed variant, and RenderCachedPage always passes true.
        /// </summary>
        Common.TagBuilder BuildStyleSheetLink(bool minified)
        {
            Common.TagBuilder link = new Common.TagBuilder("link");
            link.MergeAttribute("rel", "stylesheet");
            link.MergeAttribute("type", "text/css");
            link.MergeAttribute(
                "href",
                UrlBuilder.CreateEmbeddedStylesheetUrl(SearchIndexName, new[] { Stylesheets.showcache }, minified));
            return link;
        }

        /// <summary>
        /// Writes five JavaScript globals. Highlighted terms are addressed as anchors #kwic0
        /// through #kwic(n−1), so with MarkedQueryTerms = 5 the last anchor is '#kwic4'. The base
        /// URL and the translated labels go through JavaScriptStringEncode, which keeps quotes and
        /// line breaks inside the single-quoted literals.
        /// </summary>
        Common.TagBuilder BuildJsVariables(Domain.CachedPage cachedPage, string baseUrl)
        {
            Common.TagBuilder script = new Common.TagBuilder("script");
            string showInfoString = Translator.Get("/gallatix/kwic/showinfo");
            string hideInfoString = Translator.Get("/gallatix/kwic/hideinfo");

            script.MergeAttribute("type", "text/javascript");
            script.MergeAttribute("language", "javascript");

            script.InnerHtml += "<!--\n";
            script.InnerHtml += "SIPN_kwicLast = '#kwic" + (cachedPage.MarkedQueryTerms - 1) + "';\n";
            script.InnerHtml += "SIPN_baseUrl = '" + HttpUtility.JavaScriptStringEncode(baseUrl) + "';\n";
            script.InnerHtml += "SIPN_kwicFirst = '#kwic0';\n";
            script.InnerHtml += "SIPN_showInfoString = '" + HttpUtility.JavaScriptStringEncode(showInfoString) + "';\n";
            script.InnerHtml += "SIPN_hideInfoString = '" + HttpUtility.JavaScriptStringEncode(hideInfoString) + "';\n";
            script.InnerHtml += "//-->\n";

            return script;
        }

        Common.TagBuilder IncludeShowCaseJsFile(bool minified)
        {
            Common.TagBuilder jsInclude = new Common.TagBuilder("script");
            jsInclude.MergeAttribute("type", "text/javascript");
            jsInclude.MergeAttribute("language", "javascript");
            jsInclude.MergeAttribute(
                "src",
                UrlBuilder.CreateEmbeddedJavascriptUrl(SearchIndexName, new[] { JavaScripts.showcache }, minified));
            return jsInclude;
        }

        /// <summary>
        /// The query shown in the description comes from the current request's query parameter. The
        /// type and the count come from the cached page.
        /// </summary>
        string GenerateCacheDescription(
            Domain.CachedPage cachedPage)
        {
            string query = Common.WebUtility.Context.Request.Params["query"];
            return BuildDescription(cachedPage.Type, cachedPage.MarkedQueryTerms, query);
        }

        /// <summary>
        /// Builds the sentence "N terms that match query were marked" plus next and previous
        /// navigation links. When markedQueryTerms &gt; 0, the count is shown in bold, followed by
        /// the translation stored under /gallatix/kwic/ plus the name of the query type. For
        /// example, 3 gives "&lt;strong&gt;3&lt;/strong&gt; " and that text. With 0, the bold part
        /// is the "no" translation instead. Only the query is HTML-encoded.
        /// </summary>
        string BuildDescription(
            Domain.SearchQueryType type,
            Int32 markedQueryTerms,
            string query)
        {
            string result = markedQueryTerms > 0
                                ? "<strong>" + markedQueryTerms + "</strong> " +
                                  Translator.Get(string.Format("/gallatix/kwic/{0}", type)) + " "
                                : "<strong>" + Translator.Get(string.Format("/gallatix/kwic/no", type)) + "</strong> ";

            return result +
                Translator.Get("/gallatix/kwic/thatmatch") + " <strong>" + HttpUtility.HtmlEncode(query) + "</strong> " +
                Translator.Get("/gallatix/kwic/weremarked") + "<br />" +
                Translator.Get("/gallatix/kwic/goto") + " [ <a href=\"javascript:GallaTixGoToNext()\" target=\"_self\">" +
                Translator.Get("/gallatix/kwic/next") + "</a> | <a href=\"javascript:GallaTixGoToPrev()\" target=\"_self\">" +
                Translator.Get("/gallatix/kwic/previous") +
                "</a> ] " + Translator.Get("/gallatix/kwic/occurrence");
        }

        #endregion

        #region Diagnostics
        /// <summary>
        /// Renders every index that ConfigurationDiagnostics reports. The single-index overload
        /// wraps its argument in a one-item list. All three overloads end in the list overload.
        /// </summary>
        public virtual string RenderDiagnosticsPage()
        {
            return RenderDiagnosticsPage(ConfigurationDiagnostics.GetSearchIndices());
        }

        public virtual string RenderDiagnosticsPage(Diagnostics.SearchIndexDiagnosticData diagnosticsData)
        {
            return RenderDiagnosticsPage(new List<Diagnostics.SearchIndexDiagnosticData>() { diagnosticsData });
        }
        
        /// <summary>
        /// Builds a complete HTML document: a title, the non-minified CSS link from GallaTix_Css, a
        /// rule setting tables to 70% width, then the global section and the search-index section.
        /// Version and service data are read only after permission is granted. Without permission,
        /// a plain-text refusal is returned instead of the page.
        /// </summary>
        public virtual string RenderDiagnosticsPage(List<Diagnostics.SearchIndexDiagnosticData> searchIndices)
        {
            //Checks if user has permission to view this page.
            if (DiagnosticsPermissions.CanShowDiagnostics())
            {
                return string.Format(
                    "<!DOCTYPE html><html><head><title>{0}</title>{1}<style type=\"text/css\">{2}</style></head><body><div class=\"epi-contentContainer epi-padding\">{3}{4}</div></body></html>",
                    "GallaTix Diagnostics",
                    GallaTix_Css(),
                    "table {width:70%;}",
                    RenderGlobalSection(ConfigurationDiagnostics.GetVersionInformation(), ConfigurationDiagnostics.GetDefaultServices()),
                    RenderSearchIndicesSection(searchIndices));
            }
            else
            {
                return "You are not authorized to view this page.";
            }
        }

        /// <summary>
        /// The section is a caption heading followed by a list element that holds one block per
        /// index, in list order.
        /// </summary>
        protected virtual Common.TagBuilder RenderSearchIndicesSection(List<Diagnostics.SearchIndexDiagnosticData> searchIndices)
        {
            Common.TagBuilder searchIndexSection = GetTagByName("searchindicessection");
            searchIndexSection.InnerHtml += RenderSectionCaption("Search Indices:");
            searchIndexSection.InnerHtml += RenderSearchIndices(searchIndices);
            return searchIndexSection;
        }

        protected virtual Common.TagBuilder RenderSearchIndices(List<Diagnostics.SearchIndexDiagnosticData> searchIndices)
        {
            Common.TagBuilder searchIndexSection = GetTagByName("searchindiceslist");
            foreach (Diagnostics.SearchIndexDiagnosticData searchIndex in searchIndices)
            {
                searchIndexSection.InnerHtml += RenderSearchIndexSection(searchIndex);
            }
            return searchIndexSection;
        }

        /// <summary>
        /// Live diagnostics are fetched on every render. The integration-module dictionary must
        /// contain a "Name" entry, which names the wrapping element and later the table caption. A
        /// missing entry makes the Dictionary indexer throw KeyNotFoundException.
        /// </summary>
        protected Common.TagBuilder RenderSearchIndexSection(Diagnostics.SearchIndexDiagnosticData searchIndexDiagnostics)
        {
            Diagnostics.LiveSearchIndexDiagnostics liveDiagnostics = searchIndexDiagnostics.GetLiveDiagnostics();
            string searchindexname = liveDiagnostics.IntegrationModuleDiagnostics["Name"];
            Common.TagBuilder searchIndexSectionNameSpecific = GetTagByName("searchindexsection_" + searchindexname);
            searchIndexSectionNameSpecific.InnerHtml +=
                RenderSearchIndex(liveDiagnostics.IntegrationModuleDiagnostics, liveDiagnostics.GallaTixEngineDiagnostics);
            return searchIndexSectionNameSpecific;
        }

        // Creates a TagBuilder for a table with the headers given in an array of strings
        private Common.TagBuilder RenderTableHeader(Array headers)
        {
            // Headers go into a single thead row in array order. Each element of the array must be
            // a string, because the foreach casts every element. Callers append the caption and
            // the body rows to the returned table afterwards.
            Common.TagBuilder table = new Common.TagBuilder("table");
            Common.TagBuilder tableHead = new Common.TagBuilder("thead");
            Common.TagBuilder tableHeaderRow = new Common.TagBuilder("tr");
            foreach (string s in headers)
            {
                Common.TagBuilder tableHeader = new Common.TagBuilder("th");
                tableHeader.InnerHtml += s;
                tableHeaderRow.InnerHtml += tableHeader;
            }
            tableHead.InnerHtml += tableHeaderRow;
            table.InnerHtml += tableHead;
            table.MergeAttribute("class", "epi-default epistandardtable");
            return table;
        }


        /// <summary>
        /// Renders one two-column settings table per index, captioned with its Name. After it comes
        /// the engine's own diagnostics markup, rewritten three ways: its tables get the EPiServer
        /// table class, the grey header background is removed, and h3 tags are stripped. The
        /// Replace calls match exact substrings, so differently written markup passes through
        /// unchanged.
        /// </summary>
        private Common.TagBuilder RenderSearchIndex(Dictionary<string, string> searchIndexParams, string gallatixDiagnostics)
        {
            Common.TagBuilder div = new Common.TagBuilder("div");
            Common.TagBuilder table = RenderTableHeader(new string[] { "Setting", "Value" });

            // Add table caption
            table.InnerHtml += RenderTableCaption(searchIndexParams["Name"]);

            // Add each search index parameter to the table.
            foreach (string param in searchIndexParams.Keys)
            {
                string parameterRow = RenderSearchIndexParamRow(param, searchIndexParams[param]);
                table.InnerHtml += parameterRow;
            }
            
            // Add table to div.
            div.InnerHtml += table;
            
            // Add GallaTix specific diagnostics to searchindex section. Replaces GallaTix Diagnostics markup with (hopefully) episerver style-sheet compatible markup.
            div.InnerHtml += gallatixDiagnostics
                                .Replace("<table ", "<table class=\"epi-default epistandardtable\" ") // Replace table styles
                                .Replace(" bgcolor='#DDDDDD'", "") // Remove highlight style of th's.
                                .Replace("<h3>", "").Replace("</h3>", ""); // Remove headers

            return div;
        }

        /// <summary>
        /// Wraps engine diagnostics markup in a single cell that spans both columns of the settings
        /// table.
        /// </summary>
        private string RenderGallaTixDiagnosticsRow(string gallatixDiagnostics)
        {
            Common.TagBuilder row = new Common.TagBuilder("tr");

            Common.TagBuilder diagnosticsCell = new Common.TagBuilder("td");
            diagnosticsCell.InnerHtml = gallatixDiagnostics;
            diagnosticsCell.MergeAttribute("colspan", "2");
            row.InnerHtml += diagnosticsCell;

            return row.ToString();
        }

        /// <summary>
        /// Builds one row from a setting and its value; the value cell goes through
        /// ParameterValueToHtml. Name and Password come back as empty strings, so they add nothing
        /// to the table.
        /// </summary>
        private string RenderSearchIndexParamRow(string parameter, string parameterValue)
        {
            // Some parameters should not be shown.
            if (parameter.Equals("Name") || parameter.Equals("Password"))
                return string.Empty;

            Common.TagBuilder row = new Common.TagBuilder("tr");
            row.InnerHtml += new Common.TagBuilder("td")
            { InnerHtml = parameter };
            row.InnerHtml += new Common.TagBuilder("td")
            { InnerHtml = ParameterValueToHtml(parameter, parameterValue) };
            return row.ToString();
        }

        /// <summary>
        /// Only the Url setting becomes a link, with its value used as both the href and the link
        /// text. Every other value is returned as given and inserted as markup.
        /// </summary>
        private string ParameterValueToHtml(string parameter, string parameterValue)
        {
            switch (parameter)
            {
                case "Url":
                    Common.TagBuilder anchor = new Common.TagBuilder("a");
                    anchor.MergeAttribute("href", parameterValue);
                    anchor.InnerHtml += parameterValue;
                    return anchor.ToString();
                default:
                    return parameterValue;
            }
        }

        protected virtual Common.TagBuilder RenderTableCaption(string caption)
        {
            return new Common.TagBuilder("caption")
            {
                InnerHtml = caption
            };
        }
        
        // Renders the "Global Settings" section: it contains a list of versions for .Net integration module 
        // and GallaTix engine and default product activated service settings and their implementations.
        protected virtual Common.TagBuilder RenderGlobalSection(Configuration.VersionInformation versionInfo, string defaultServices)
        {
            // defaultServices is a comma-separated list of "service:implementation" pairs. Empty
            // pieces are dropped, so "A:X,,B:Y" yields two rows.
            string[] services = defaultServices.Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);

            Common.TagBuilder globalSection = GetTagByName("globalsection");
            globalSection.InnerHtml += RenderSectionCaption("Global Settings:");
            globalSection.InnerHtml += RenderVersionInformation(versionInfo);
            globalSection.InnerHtml += RenderDefaultServices(services);

            return globalSection;
        }
        
        /// <summary>
        /// Two-column table with one row per assembly, in the order the AssemblyVersions dictionary
        /// enumerates its keys.
        /// </summary>
        private Common.TagBuilder RenderVersionInformation(Configuration.VersionInformation versionInfo)
        {
            Common.TagBuilder versionSection = GetTagByName("versioninformation");
            
            Common.TagBuilder table = RenderTableHeader(new string[] { "Assembly", "Version" });

            // Add .Net integration module and gallatix engine.
            foreach (string assembly in versionInfo.AssemblyVersions.Keys)
            {
                Common.TagBuilder versionTableRows = RenderVersionRow(assembly, versionInfo.AssemblyVersions[assembly]);
                table.InnerHtml += versionTableRows;
            }
            
            // Add table to div.
            versionSection.InnerHtml += table;
            return versionSection;
        }

        private Common.TagBuilder RenderVersionRow(string assembly, string version)
        {
            Common.TagBuilder row = new Common.TagBuilder("tr");
            row.InnerHtml += new Common.TagBuilder("td") {InnerHtml = assembly};
            row.InnerHtml += new Common.TagBuilder("td") {InnerHtml = version};
            return row;
        }

        private Common.TagBuilder RenderDefaultServices(string[] services)
        {
            Common.TagBuilder defaultServicesSection = GetTagByName("defaultservices");

            Common.TagBuilder table = RenderTableHeader(new[] { "Service", "Implemented By" });

            // Add default services and their implementations
            foreach (string service in services)
            {
                table.InnerHtml += RenderDefaultServiceRow(service);
            }
            
            // Add table to div.
            defaultServicesSection.InnerHtml += table;

            return defaultServicesSection;
        }

        /// <summary>
        /// Splits on ':' and trims both parts, so " Search : Impl " gives "Search" and "Impl". Each
        /// entry needs text on both sides of a colon. Only the first two parts are shown, so
        /// "A:B:C" shows "A" and "B".
        /// </summary>
        private Common.TagBuilder RenderDefaultServiceRow(string service)
        {
            string[] parsedService = service.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);

            Common.TagBuilder row = new Common.TagBuilder("tr");
            row.InnerHtml += new Common.TagBuilder("td") { InnerHtml = parsedService[0].Trim() };
            row.InnerHtml += new Common.TagBuilder("td") { InnerHtml = parsedService[1].Trim() };
            
            return row;
        }

        /// <summary>
        /// Section captions ask for heading level 0. Which element that produces is up to the
        /// subclass's GetHeadingByLevel.
        /// </summary>
        protected virtual Common.TagBuilder RenderSectionCaption(string caption)
        {
            Common.TagBuilder sectionCaption = GetHeadingByLevel(0);
            sectionCaption.InnerHtml = caption;
            return sectionCaption;                
        }


        #endregion Diagnostics

        #region Popular Queries

        /// <summary>
        /// Asks for popular hits matching "*", in the translator's two-letter language.
        /// </summary>
        public virtual string PopularHits(int numberOfHits)
        {
            return PopularHits("*", numberOfHits);
        }

        public virtual string PopularHits(string query, int numberOfHits)
        {
            return PopularHits(query, numberOfHits, Translator.CultureInfo.TwoLetterISOLanguageName);
        }

        /// <summary>
        /// Returns empty output when the index returns no hits. Otherwise returns a div whose text
        /// is the translated "top queries" label plus a colon, with the list appended after that
        /// text.
        /// </summary>
        public virtual string PopularHits(string query, int numberOfHits, string language)
        {
            List<Domain.SearchHit> popularHits = GeneratePopularHits(query, numberOfHits, language);

            if (popularHits.Count == 0)
                return string.Empty;

            Common.TagBuilder div = BuildPopularHitsHeader();
            BuildPopularHitsList(popularHits, ref div);

            return div.ToString();
        }

        /// <summary>
        /// Each popular hit becomes a list item linking through GetUrl, so recommendation
        /// parameters are added if addRecommendationInfo was set earlier. The first and last items
        /// receive the classes "first" and "last". With a single hit, both checks apply to the same
        /// item.
        /// </summary>
        private void BuildPopularHitsList(List<Domain.SearchHit> popularHits, ref Common.TagBuilder div)
        {
            Common.TagBuilder list = GetUnorderedListTag();
            for (int i = 0; i < popularHits.Count; i++)
            {
                Common.TagBuilder line = new Common.TagBuilder("li");
                if (i == popularHits.Count - 1)
                {
                    line.MergeAttribute("class", "last");
                }
                if (i == 0)
                {
                    line.MergeAttribute("class", "first");
                }
                Common.TagBuilder a = new Common.TagBuilder("a");
                a.MergeAttribute("href", GetUrl(popularHits[i]));
                a.SetInnerText(popularHits[i].Title);
                line.InnerHtml += a.ToString();
                list.InnerHtml += line.ToString();
            }
            div.InnerHtml += list.ToString();
        }

        private Common.TagBuilder BuildPopularHitsHeader()
        {
            Common.TagBuilder div = new Common.TagBuilder("div");
            div.MergeAttribute("class", "ess-popularQueries");
            div.SetInnerText(string.Format("{0}:", Translator.Get("/gallatix/search/topqueries")));
            return div;
        }

        /// <summary>
        /// The index is fetched for a CultureInfo built from language. An unknown culture name
        /// makes the CultureInfo constructor throw CultureNotFoundException.
        /// </summary>
        private List<Domain.SearchHit> GeneratePopularHits(string query, int numberOfHits, string language)
        {
            return Factories.SearchIndexFactory.GetSearchIndex(SearchIndexName, new System.Globalization.CultureInfo(language))
                .GetPopularHits(numberOfHits, query).ToList();
        }

        #endregion Popular Queries

        #region Facet List

        public virtual string FormFacetList(IEnumerable<Domain.Facet> facets)
        {
            return FormFacetList(facets, string.Empty);
        }
        /// <summary>
        /// Form version of the facets: a container div, an inner div with id ess-editFilter, and a
        /// section with a fixed "Filter search" heading. Below the heading comes one fieldset per
        /// facet, in input order.
        /// </summary>
        public virtual string FormFacetList(
            IEnumerable<Domain.Facet> facets, string requestName)
        {
            Common.TagBuilder container = new Common.TagBuilder("div");
            container.AddCssClass("ess-filteringOptions");
            Common.TagBuilder editFilter = new Common.TagBuilder("div");
            editFilter.MergeAttribute("id", "ess-editFilter");

            Common.TagBuilder section = GetTagByName("section");
            section.AddCssClass("ess-filtering");
            Common.TagBuilder headline = GetHeadingByLevel(HtmlHelper.HeaderLevel2);
            headline.SetInnerText("Filter search");
            section.InnerHtml += headline.ToString();

            foreach (Domain.Facet f in facets)
            {
                section.InnerHtml += FormFacetListItem(f, requestName);
            }

            editFilter.InnerHtml += section.ToString();
            container.InnerHtml += editFilter.ToString();
            return container.ToString();
        }

        /// <summary>
        /// Each facet value becomes a checkbox plus a label. All checkboxes share the name
        /// requestName + "fv", so a form post sends every checked id under one key. Ids stay unique
        /// by adding the value Id: requestName "main" and Id 12 give name "mainfv" and id
        /// "mainfv-12", which the label's for attribute repeats.
        /// </summary>
        protected virtual string FormFacetListItem(
            Domain.Facet facet, string requestName)
        {
            Common.TagBuilder fieldset = new Common.TagBuilder("fieldset");
            Common.TagBuilder legend = new Common.TagBuilder("legend");
            legend.SetInnerText(facet.Text);
            fieldset.InnerHtml += legend.ToString();

            Common.TagBuilder ul = GetMenuTag();

            foreach (Domain.FacetValue fv in facet.Values)
            {
                Common.TagBuilder li = new Common.TagBuilder("li");
                Common.TagBuilder checkbox = new Common.TagBuilder("input");
                checkbox.MergeAttribute("type", "checkbox");
                string name = string.Format("{0}{1}", requestName, "fv");
                checkbox.MergeAttribute("name", name);
                checkbox.MergeAttribute("id", name + "-" + fv.Id);
                checkbox.MergeAttribute("value", fv.Id.ToString());

                if (fv.Selected)
                    checkbox.MergeAttribute("checked", "checked");

                Common.TagBuilder label = new Common.TagBuilder("label");
                label.MergeAttribute("for", name + "-" + fv.Id);
                label.SetInnerText(fv.Text);
                li.InnerHtml += checkbox + " " + label;

                ul.InnerHtml += li.ToString();
            }

            fieldset.InnerHtml += ul.ToString();

            return fieldset.ToString();
        }

        /// <summary>
        /// Renders every facet of the result, in the result's own order.
        /// </summary>
        public virtual string ResultFacetList(Domain.SearchResult result)
        {
            return ResultFacetList(result, result.Facets.Select(x => x.Key).ToArray());
        }
        /// <summary>
        /// Returns empty for a null result, a result flagged IsNull, missing or empty facets, or no
        /// keys. Facets are picked in the order of facetKeys, using case-sensitive string equality
        /// on Key. Unknown keys are skipped, and a repeated key renders its facet twice.
        /// </summary>
        public virtual string ResultFacetList(Domain.SearchResult result, params string[] facetKeys)
        {
            if (result == null || result.Facets == null || result.Facets.Any() == false ||
                facetKeys == null || facetKeys.Any() == false)
                return string.Empty;

            if (result.IsNull)
                return string.Empty;

            List<Domain.Facet> facets = facetKeys
                .Select(
                    facetKey => result.Facets.FirstOrDefault(f => f.Key.Equals(facetKey)))
                .Where(foundFacet => foundFacet != null).ToList();

            // Checked after the facets are chosen. While a tab facet exists but no specific tab is
            // selected, the whole side list is suppressed.
            if (!DoRenderResultFacetList(result))
                return string.Empty;

            Common.TagBuilder container = GetTagByName("aside");
            container.AddCssClass("ess-facets");

            Common.TagBuilder headline = GetHeadingByLevel(HtmlHelper.HeaderLevel2);
            headline.AddCssClass("ess-facetsListHeader");
            headline.SetInnerText("Facetter");
            container.InnerHtml += headline.ToString();

            // Each facet goes through ResultFacetList_Facet, which drops the tab facet recorded by
            // FacetTabs. result.Name is passed on to the URL builders.
            facets.ForEach(facet => container.InnerHtml +=
                ResultFacetList_Facet(facet, result.Name));

            return container.ToString();
        }

        /// <summary>
        /// Returns false when there are no facets. Also returns false when a Tabs facet exists and
        /// none of its values is selected, or the only selected values carry InternalID 126. For
        /// example, a tab facet with only its value 126 selected gives false, and selecting any
        /// other tab gives true. Results without a tab facet always pass.
        /// </summary>
        protected virtual bool DoRenderResultFacetList(Domain.SearchResult result)
        {
            if (result == null || result.Facets == null || result.Facets.Count() == 0)
                return false;

            Domain.Facet facet = result.Facets
                .FirstOrDefault(
                    f => f.UiType == Domain.FacetUIType.Tabs);

            if (facet != null)
            {
                if (!facet.Values.Any(
                    fv => fv.Selected &&
                    fv.InternalID != (int)LegacyFacetValueIds.EntireWebSite))
                    return false;
            }

            return true;
        }
        
        [Obsolete("This method has been renamed to FacetTabs and will be removed in the future.")]
        public virtual string BeginFacetTabs(Domain.SearchResult result)
        {
            // Forwards to FacetTabs, so it records tabFacet_ in the same way.
            return FacetTabs(result);
        }

        /// <summary>
        /// Gets the tab facet from a result and renders it.
        /// If no tab facet is found, the method returns an empty string.
        /// </summary>
        public virtual string FacetTabs(Domain.SearchResult result)
        {
            // Records the first Tabs facet for later calls (see tabFacet_). A result without a tab
            // facet sets the field back to null and renders nothing.
            tabFacet_ =
                result.Facets
                .FirstOrDefault(
                    f => f.UiType == Domain.FacetUIType.Tabs);

            if (tabFacet_ != null)
            {
                Common.TagBuilder container = new Common.TagBuilder("div");
                container.MergeAttribute("id", "tabfacetheader");
                Common.TagBuilder ul = new Common.TagBuilder("ul");

                // When the facet has values but none is selected, Selected is set on the first
                // value so that one tab is the active one.
                Domain.FacetValue selectedFacetValue = tabFacet_.Values.FirstOrDefault(fv => fv.Selected);
                if (selectedFacetValue == null && tabFacet_.Values.Any())
                {
                    tabFacet_.Values.First().Selected = true;
                }

                // Values with InternalID 0 are not rendered as tabs. The li of the selected tab
                // gets the id "selected", so only one selected tab is expected.
                foreach (Domain.FacetValue fv in
                    tabFacet_.Values
                    .Where(fv => fv.InternalID != (int)LegacyFacetValueIds.Other))
                {
                    Common.TagBuilder li = new Common.TagBuilder("li");
                    if (fv.Selected)
                    {
                        li.MergeAttribute("id", "selected");
                    }
                    li.InnerHtml = TabFacet_FacetValue(fv, result.Name);
                    ul.InnerHtml += li.ToString();
                }

                container.InnerHtml = ul.ToString();
                return container.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// A selectable tab is a link to its filtered URL; otherwise it is a plain span. The label
        /// is the value text plus its hit count in parentheses, for example "News (42)".
        /// </summary>
        protected virtual string TabFacet_FacetValue(Domain.FacetValue facetValue, string resultName)
        {
            Common.TagBuilder container;

            if (TabFacet_SelectableTab(facetValue))
            {
                container = new Common.TagBuilder("a");
                string url = TabFacet_FacetValue_Url(facetValue, resultName);
                container.MergeAttribute("href", url);
            }
            else
            {
                container = new Common.TagBuilder("span");
            }

            container.SetInnerText(facetValue.Text + " (" + facetValue.NumberOfHits + ")");

            return container.ToString();
        }

        /// <summary>
        /// A tab is unselectable only when all three hold: it has zero hits, it is not selected,
        /// and it is the first value of its facet. Any later value remains a link even with zero
        /// hits.
        /// </summary>
        protected bool TabFacet_SelectableTab(Domain.FacetValue facetValue)
        {
            return facetValue.NumberOfHits > 0 ||
                facetValue.Selected ||
                facetValue.Facet.Values.First().Id != facetValue.Id;
        }

        [Extensions.Default.ExcludeFromHtmlHelperDebugger]
        protected virtual string TabFacet_FacetValue_Url(Domain.FacetValue facetValue, string resultName)
        {
            // Starts from the raw request URL, removes every facet value, adds this value as fv
            // and resets pagination. Switching tabs therefore lands on the first page with only
            // the tab filter applied.
            UrlBuilder url =
                new UrlBuilder(
                    Common.WebUtility.Context.Request.RawUrl,
                    resultName);

            url.RemoveFacetsFromUrl();

            url.AddPrefixParam("fv", facetValue.Id.ToString());
            url.ResetPagination();

            return url.ToString();
        }

        /// <summary>
        /// Side-list entry for one facet: a level-3 header, a remove-selection link when any value
        /// is selected, then a ul of values. The tab facet recorded by FacetTabs yields an empty
        /// string.
        /// </summary>
        protected virtual string ResultFacetList_Facet(Domain.Facet facet, string resultName)
        {
            if (tabFacet_ != null && facet.Id == tabFacet_.Id)
            {
                // Avoid rendering the tab facet in the facet list
                return string.Empty;
            }

            Common.TagBuilder nav = GetTagByName("nav");
            nav.AddCssClass("ess-facet");

            string facetHeader = ResultFacetList_Item_Header(facet);
            nav.InnerHtml += facetHeader;

            if (facet.Values.ToList().Where(v => v.Selected).Count() > 0)
            {
                string removeSelectionLink = ResultFacetList_Facet_RemoveSelectionLink(facet, resultName);
                nav.InnerHtml += removeSelectionLink;
            }

            Common.TagBuilder ul = new Common.TagBuilder("ul");

            List<Domain.FacetValue> facetValues = null;

            // Others (0) is not rendered when older custom facets are rendered.
            // Entire Web site (126) is not rendered on new gallatix.
            if (facet.Type == Domain.FacetTypes.Category ||
                facet.Type == Domain.FacetTypes.FileFormat ||
                facet.Type == Domain.FacetTypes.Age)
            {
                facetValues =
                    facet.Values
                    .Where(
                        fv =>
                            fv.InternalID != (int)LegacyFacetValueIds.Other &&
                            fv.InternalID != (int)LegacyFacetValueIds.EntireWebSite)
                    .ToList();
            }
            else
            {
                // Other facet types list every value, including those two IDs.
                facetValues = facet.Values.ToList();
            }

            facetValues.ForEach(fv =>
                        ul.InnerHtml +=
                                ResultFacetList_FacetValue(fv, resultName));

            nav.InnerHtml += ul;
            return nav.ToString();
        }

        /// <summary>
        /// Maps Intersect and MultiSelect to their CSS class names. SingleSelect, Tabs and any
        /// other value give an empty string.
        /// </summary>
        private string GetUITypeClass(Domain.Facet facet)
        {
            string uiTypeClass = string.Empty;

            switch (facet.UiType)
            {
                case Domain.FacetUIType.Intersect:
                    uiTypeClass = "ess-intersectionFacet";
                    break;
                case Domain.FacetUIType.MultiSelect:
                    uiTypeClass = "ess-multiChoiceFacet";
                    break;
                case Domain.FacetUIType.SingleSelect:
                    break;
                case Domain.FacetUIType.Tabs:
                    break;
            }

            return uiTypeClass;
        }

        /// <summary>
        /// Link that clears the whole facet. Its text is the translated "remove filter" text, with
        /// "s" appended when more than one value is selected.
        /// </summary>
        protected virtual string ResultFacetList_Facet_RemoveSelectionLink(
            Domain.Facet facet, string resultName)
        {
            Common.TagBuilder a = new Common.TagBuilder("a");
            a.AddCssClass("ess-removeSelection");
            a.MergeAttribute("href", ResultFacetList_RemoveSelectionUrl(resultName, facet));
            bool multipleSelectionsExist = 
                facet.Values.ToList().Where(v => v.Selected).Count() > 1;
            a.SetInnerText(Translator.Get("/gallatix/form/removefilter") + (multipleSelectionsExist ? "s" : ""));

            return a.ToString();
        }

        protected virtual string ResultFacetList_Item_Header(Domain.Facet facet)
        {
            Common.TagBuilder header = GetHeadingByLevel(3);
            header.AddCssClass("ess-facetHeader");
            header.SetInnerText(facet.Text);
            return header.ToString();
        }

        [Extensions.Default.ExcludeFromHtmlHelperDebugger]
        protected string ResultFacetList_RemoveSelectionUrl(string resultName, Domain.Facet facet)
        {
            // Raw request URL with every value of this facet removed.
            UrlBuilder url =
                new UrlBuilder(
                Common.WebUtility.Context.Request.RawUrl,
                resultName);

            url.RemoveFacetFromUrl(facet);
            return url.ToString();
        }

        /// <summary>
        /// Selected values get the ess-active class and a link that deselects them. Unselected
        /// values get a link that adds them, or a greyed entry when they have zero hits.
        /// </summary>
        protected virtual string ResultFacetList_FacetValue(
            Domain.FacetValue facetValue, string resultName)
        {
            Common.TagBuilder li = new Common.TagBuilder("li");
            if (facetValue.Selected)
            {
                ResultFacetList_FacetValue_Selected(facetValue, li, resultName);
            }
            else
            {
                string item =
                    ResultFacetList_FacetValue_NotSelected(
                        facetValue, resultName);
                li.InnerHtml += item;
            }

            return li.ToString();
        }

        /// <summary>
        /// Count shown next to a value. A selected value gets an empty span. For a multi-select
        /// facet that already has a selection, the count is prefixed with "+", for example "+7".
        /// Every other case shows the bare number.
        /// </summary>
        protected virtual string ResultFacetList_FacetValue_Item_NumberOfHits(Domain.FacetValue facetValue)
        {
            Common.TagBuilder number = new Common.TagBuilder("span");

            if (!facetValue.Selected)
            {
                if (facetValue.Facet.UiType == Domain.FacetUIType.MultiSelect &&
                    facetValue.Facet.Values.Any(fv => fv.Selected))
                {
                    number.SetInnerText("+" + facetValue.NumberOfHits);
                }
                else // no plusses, just pure numbers if nothing else is true.
                {
                    number.SetInnerText(facetValue.NumberOfHits.ToString());
                }
            }
            return number.ToString();
        }

        protected virtual string ResultFacetList_FacetValue_NotSelected(Domain.FacetValue facetValue, string resultName)
        {
            if (facetValue.NumberOfHits == 0)
            {
                // Greyed out item in the facetlist
                Common.TagBuilder container = new Common.TagBuilder("div");
                container.SetInnerText(facetValue.Text);
                string number = ResultFacetList_FacetValue_Item_NumberOfHits(facetValue);
                container.InnerHtml += number;

                return container.ToString();
            }

            // Values with hits link to ResultFacetList_FacetValue_Url. The indicator call then
            // appends the value text and the count to the anchor.
            Common.TagBuilder a = new Common.TagBuilder("a");
            a.MergeAttribute("href", ResultFacetList_FacetValue_Url(facetValue, resultName));
            ResultFacetList_FacetValue_UITypeIndicator(facetValue, ref a);

            return a.ToString();
        }

        /// <summary>
        /// Adds a checked or unchecked checkbox class for Intersect and MultiSelect facets. Then it
        /// appends the value text, as markup, and the hit-count span to the passed element.
        /// </summary>
        protected void ResultFacetList_FacetValue_UITypeIndicator(Domain.FacetValue facetValue, ref Common.TagBuilder a)
        {
            switch (facetValue.Facet.UiType)
            {
                case Domain.FacetUIType.Intersect:
                case Domain.FacetUIType.MultiSelect:
                    if (facetValue.Selected)
                        a.MergeAttribute("class", "ess-checkboxChecked");
                    else
                        a.MergeAttribute("class", "ess-checkboxUnchecked");
                    break;
                case Domain.FacetUIType.SingleSelect:
                    break;
                case Domain.FacetUIType.Tabs:
                    break;
            }

            a.InnerHtml += facetValue.Text;
            string number = ResultFacetList_FacetValue_Item_NumberOfHits(facetValue);
            a.InnerHtml += number;
        }

        /// <summary>
        /// Version without resultName: marks the li active and writes the indicator, the text and
        /// the count straight into the li, without a link.
        /// </summary>
        protected virtual void ResultFacetList_FacetValue_Selected(Domain.FacetValue facetValue, Common.TagBuilder li)
        {
            li.AddCssClass("ess-active");
            ResultFacetList_FacetValue_UITypeIndicator(facetValue, ref li);            
        }

        /// <summary>
        /// Builds the deselect link. It removes this value from the raw URL and, for multi-select
        /// facets, every zero-hit value as well. It then renders the checked indicator inside the
        /// anchor, which goes into the active li.
        /// </summary>
        protected virtual void ResultFacetList_FacetValue_Selected(Domain.FacetValue facetValue, Common.TagBuilder li, string resultName)
        {
            li.AddCssClass("ess-active");
            UrlBuilder url =
                new UrlBuilder(
                Common.WebUtility.Context.Request.RawUrl,
                resultName);

            url.RemoveFacetValueFromUrl(facetValue);

            RemoveZeroHitMultipleChoiceFacetValues(facetValue.Facet, url);
            Common.TagBuilder a = new Common.TagBuilder("a");
            a.MergeAttribute("href", url.ToString());
            ResultFacetList_FacetValue_UITypeIndicator(facetValue, ref a);
            
            li.InnerHtml += a.ToString();
        }

        /// <summary>
        /// Only MultiSelect facets are affected. Each value with NumberOfHits 0 is removed from the
        /// URL, so a deselect link does not keep filters that currently match nothing.
        /// </summary>
        protected void RemoveZeroHitMultipleChoiceFacetValues(Domain.Facet facet, UrlBuilder url)
        {
            if (facet.UiType == Domain.FacetUIType.MultiSelect)
            {
                var fvWithZeroHits =
                    facet.Values.Where(fv => fv.NumberOfHits == 0);

                foreach (Domain.FacetValue fv in fvWithZeroHits)
                {
                    url.RemoveFacetValueFromUrl(fv);
                }
            }
        }

        [Extensions.Default.ExcludeFromHtmlHelperDebugger]
        protected string ResultFacetList_FacetValue_Url(
            Domain.FacetValue facetValue, string resultName)
        {
            // URL for choosing a value. SingleSelect first removes the facet's existing values and
            // Tabs removes all facets. MultiSelect and Intersect keep the current selections and
            // add this one. Pagination is reset before fv is added, so the filtered result opens
            // on the first page.
            UrlBuilder url =
                new UrlBuilder(
                Common.WebUtility.Context.Request.RawUrl,
                resultName);

            if (facetValue.Facet.UiType == Domain.FacetUIType.SingleSelect)
            {
                url.RemoveFacetFromUrl(facetValue.Facet);
            }
            else if (facetValue.Facet.UiType == Domain.FacetUIType.Tabs)
            {
                url.RemoveFacetsFromUrl();
            }

            url.ResetPagination();
            url.AddPrefixParam("fv", facetValue.Id.ToString());
            return url.ToString();
        }

        #endregion Facet List

        #region Generic property getter / setter
        public string Header_Title(string title)
        {
            Common.TagBuilder tag = new Common.TagBuilder("title");
            tag.SetInnerText(title);
            return tag.ToString();
        }
        #endregion Generic property getter / setter

        #region IHTMLHelpers Members

        /// <summary>
        /// Returns the "gallatix" configuration section. A new default section is returned when the
        /// section is absent, has another type, or the configuration throws
        /// ConfigurationErrorsException.
        /// </summary>
        Configuration.GallaTixConfigurationSection GetGallaTixConfiguration()
        {
            try
            {
                return
                    ConfigurationManager.GetSection("gallatix")
                    as Configuration.GallaTixConfigurationSection ??
                    new Configuration.GallaTixConfigurationSection();
            }
            catch (ConfigurationErrorsException)
            {
                //Fails silently
            }

            return new Configuration.GallaTixConfigurationSection();
        }

        /// <summary>
        /// Emits the settings script (only once per request; see JsIsRendered) and one combined
        /// script tag for click registration. The core gallatix file is added only on the first
        /// call on this instance. GallaTix_AutoComplete_Javascripts shares _renderGallaTixFile, so
        /// calling both adds the core file once.
        /// </summary>
        public string GallaTix_ClickTracking_Javascripts(bool renderMinified)
        {
            StringBuilder html = new StringBuilder();
            html.Append(RenderNonCachedLink(SearchIndexName));
            List<JavaScripts> javaScriptsToEmbed = new List<JavaScripts>();
            javaScriptsToEmbed.Add(JavaScripts.clickregistration);
            if (_renderGallaTixFile)
            {
                javaScriptsToEmbed.Add(JavaScripts.gallatix);
                _renderGallaTixFile = false;
            }
            html.Append(GenerateJsLink(javaScriptsToEmbed, renderMinified));
            return html.ToString();
        }
        public string GallaTix_ClickTracking_Javascripts()
        {
            return GallaTix_ClickTracking_Javascripts(true);
        }
        /// <summary>
        /// Same pattern for autocomplete: optional jQuery first, then autocomplete, then the core
        /// file if this instance has not added it yet. The two selectors go into the settings
        /// script URL.
        /// </summary>
        public string GallaTix_AutoComplete_Javascripts(
            bool renderJQuery, 
            bool renderMinified, 
            string autoCompleteSearchBoxJSSelector, 
            string searchButtonJSSelector)
        {
            StringBuilder html = new StringBuilder();
            html.Append(RenderNonCachedLink(SearchIndexName, autoCompleteSearchBoxJSSelector, searchButtonJSSelector));
            List<JavaScripts> javaScriptsToEmbed = new List<JavaScripts>();
            if (renderJQuery)
            {
                javaScriptsToEmbed.Add(JavaScripts.jquery);
            }
            javaScriptsToEmbed.Add(JavaScripts.autocomplete);
            if (_renderGallaTixFile)
            {
                javaScriptsToEmbed.Add(JavaScripts.gallatix);
                _renderGallaTixFile = false;
            }
            html.Append(GenerateJsLink(javaScriptsToEmbed, renderMinified));
            return html.ToString();
        }

        /// <summary>
        /// All requested scripts are combined into one src URL, in list order.
        /// </summary>
        private Common.TagBuilder GenerateJsLink(List<JavaScripts> javascripts, bool renderminified)
        {
            Common.TagBuilder jsLink = new Common.TagBuilder("script");
            jsLink.MergeAttribute("type", "text/javascript");
            jsLink.MergeAttribute("src", UrlBuilder.CreateEmbeddedJavascriptUrl(SearchIndexName, javascripts.ToArray(), renderminified));
            return jsLink;
        }
        public string GallaTix_AutoComplete_Javascripts()
        {
            return GallaTix_AutoComplete_Javascripts(true, true, DefaultSearchBoxSelector, DefaultSearchButtonSelector);
        }
        /// <summary>
        /// Full bundle: optional jQuery, then autocomplete, click registration and the core file.
        /// The core file is always added here, whatever _renderGallaTixFile holds, and the flag is
        /// not changed.
        /// </summary>
        public string GallaTix_Javascripts(
            bool renderJQuery, 
            bool jsMinified, 
            string autoCompleteSearchBoxJSSelector, 
            string searchButtonJSSelector)
        {
            return
                RenderJavascripts(
                SearchIndexName,
                renderJQuery,
                jsMinified,
                autoCompleteSearchBoxJSSelector,
                searchButtonJSSelector);
        }

        public string GallaTix_Javascripts()
        {
            return RenderJavascripts(SearchIndexName, true, true, DefaultSearchBoxSelector, DefaultSearchButtonSelector);
        }

        private string RenderJavascripts(string searchIndexName, bool renderJQuery, bool renderMinified, string autoCompleteSearchBoxJsSelector, string searchButtonJsSelector)
        {
            StringBuilder html = new StringBuilder();
            html.Append(RenderNonCachedLink(searchIndexName, autoCompleteSearchBoxJsSelector, searchButtonJsSelector));
            List<JavaScripts> javaScriptsToEmbed = new List<JavaScripts>();
            if (renderJQuery)
            {
                javaScriptsToEmbed.Add(JavaScripts.jquery);
            }
            javaScriptsToEmbed.Add(JavaScripts.autocomplete);
            javaScriptsToEmbed.Add(JavaScripts.clickregistration);
            javaScriptsToEmbed.Add(JavaScripts.gallatix);
            html.Append(GenerateJsLink(javaScriptsToEmbed, renderMinified));
            return html.ToString();
        }

        /// <summary>
        /// Returns the settings script tag at most once per request. JsIsRendered is kept in the
        /// context's request items, so a second call in the same request returns empty, even from
        /// another helper instance.
        /// </summary>
        private string RenderNonCachedLink(string searchIndexName, string autoCompleteSearchBoxJSSelector, string searchButtonJSSelector)
        {
            if (JsIsRendered)
                return string.Empty;

            {
                Common.TagBuilder nonCachedLink = new Common.TagBuilder("script");
                nonCachedLink.MergeAttribute(
                    "src",
                    UrlBuilder.CreateNonCachedGallaTixUrl(
                    searchIndexName,
                    Translator.CultureInfo.ToString(),
                    autoCompleteSearchBoxJSSelector,
                    searchButtonJSSelector));
                nonCachedLink.MergeAttribute("type", "text/javascript");
                JsIsRendered = true;
                return nonCachedLink.ToString();
            }
        }
        private string RenderNonCachedLink(string searchIndexName)
        {
            return RenderNonCachedLink(searchIndexName, DefaultSearchBoxSelector, DefaultSearchButtonSelector);
        }

        /// <summary>
        /// The parameterless form asks for non-minified stylesheets. Both stylesheets are combined
        /// into one link.
        /// </summary>
        public string GallaTix_Css()
        {
            return GallaTix_Css(false);
        }
        public string GallaTix_Css(bool minified)
        {
            StringBuilder html = new StringBuilder();
            html.Append(
                GetCssLink(
                new List<Stylesheets>() { Stylesheets.gallatix, Stylesheets.autocomplete },
                minified));
            return html.ToString();
        }
        protected string GetCssLink(List<Stylesheets> stylesheets, bool minified)
        {
            Common.TagBuilder link = new Common.TagBuilder("link");
            link.MergeAttribute(
                "href",
                UrlBuilder.CreateEmbeddedStylesheetUrl(
                SearchIndexName,
                stylesheets.ToArray(),
                minified));
            link.MergeAttribute("rel", "stylesheet");
            link.MergeAttribute("type", "text/css");
            // The link is rendered in self-closing form.
            return link.ToString(Common.TagRenderMode.SelfClosing);
        }

        /// <summary>
        /// Builds the gallaTix JavaScript object literal, but only while JsIsRendered is still
        /// false in this request. The session id defaults to UserSession's, but a non-empty si
        /// parameter on the referring URL takes precedence: a referrer with ?si=abc gives sessionId
        /// 'abc'. rootPath always ends with a slash, and sl is the translator culture's name.
        /// </summary>
        internal string RenderJS(string searchIndexName, string autoCompleteSearchBoxJSSelector, string searchButtonJSSelector)
        {
            if (!JsIsRendered)
            {
                string sessionId = UserSession.SessionId;

                if (Common.WebUtility.Context.Request.UrlReferrer != null)
                {
                    UrlBuilder referrerUrl = new UrlBuilder(Common.WebUtility.Context.Request.UrlReferrer.ToString());

                    string referrerSessionId = referrerUrl.GetParam("si");

                    sessionId = !string.IsNullOrEmpty(referrerSessionId) ? referrerSessionId : sessionId;
                }

                StringBuilder script = new StringBuilder();
                script.Append("var gallaTix = {");
                script.Append(string.Format("searchIndexName: '{0}',", searchIndexName));
                script.Append(string.Format("sessionId: '{0}',", HttpUtility.JavaScriptStringEncode(sessionId)));
                script.Append(string.Format("rootPath:'{0}',", GetApplicationPathWithTrailingSlash()));
                script.Append(string.Format("sl:'{0}',", Translator.CultureInfo));
                script.Append(string.Format("autoCompleteSearchBoxJSSelector:'{0}',", HttpUtility.JavaScriptStringEncode(autoCompleteSearchBoxJSSelector)));
                script.Append(string.Format("searchButtonJSSelector:'{0}'", HttpUtility.JavaScriptStringEncode(searchButtonJSSelector)));
                script.Append("};");
                return script.ToString();
            }
            else
                return string.Empty;
        }
        internal string RenderJS(string searchIndexName)
        {
            return RenderJS(searchIndexName, DefaultSearchBoxSelector, DefaultSearchButtonSelector);
        }
        internal string RenderUpdateSessionIdJS()
        {
            // Copies gallaTix.sessionId into the element with id "si", which is the hidden field
            // written by GenerateHiddenSessionId. Both the gallaTix object and that field must
            // exist when this runs.
            return "document.getElementById('si').value=gallaTix.sessionId;";
        }

        #endregion

        #region Initialization properties

        /// <summary>
        /// Selectors used when none are passed. They match the input classes that
        /// GenerateFormSearchBox gives the search box and the button.
        /// </summary>
        private string DefaultSearchBoxSelector = "input.ess-searchbox";
        private string DefaultSearchButtonSelector = "input.ess-searchbutton";

        public String SearchIndexName { get; set; }

        /// <summary>
        /// True when the request's query string contains "debugHelper" anywhere, case-sensitively,
        /// including inside another parameter's value.
        /// </summary>
        public virtual bool Debug
        {
            get
            {
                return Common.WebUtility.Context.Request.Url.Query.Contains("debugHelper");
            }
        }

        /// <summary>
        /// Per-request flag stored in Context.Items under "jsIsRendered". A missing entry reads as
        /// false.
        /// </summary>
        protected bool JsIsRendered
        {
            get
            {
                object sessionObject = Common.WebUtility.Context.Items["jsIsRendered"];
                return sessionObject != null && (bool)sessionObject;
            }
            set { Common.WebUtility.Context.Items["jsIsRendered"] = value; }
        }

        string Extensions.IEPiServerHtmlHelpers.EpiServer_GallaTixStatsLinks()
        {
            return ((Extensions.IEPiServerHtmlHelpers)this).EpiServer_GallaTixStatsLinks(string.Empty);
        }

        /// <summary>
        /// Statistics navigation for EPiServer: a list header with a title and a subtitle,
        /// separator lines, and one item per search index registered in the container. Each item
        /// links to the statistics, diagnostics and logs pages under uiUrl. An empty uiUrl leaves
        /// those links relative.
        /// </summary>
        string Extensions.IEPiServerHtmlHelpers.EpiServer_GallaTixStatsLinks(string uiUrl)
        {
            SearchIndexes.SearchIndex[] searchIndices = Common.IoC.GetAll<SearchIndexes.SearchIndex>();

            Common.TagBuilder container = new Common.TagBuilder("div");
            container.AddCssClass("epi-navigation-bullets");
            Common.TagBuilder list = new Common.TagBuilder("ol");
            Common.TagBuilder listHeader = new Common.TagBuilder("lh");

            Common.TagBuilder title = new Common.TagBuilder("h3");
            title.SetInnerText(Translator.Get("/gallatix/statisticsplugin/searchtabtitle"));
            listHeader.InnerHtml += title;

            Common.TagBuilder header = new Common.TagBuilder("h5");
            header.SetInnerText(Translator.Get("/gallatix/statisticsplugin/searchtabheader"));
            listHeader.InnerHtml += header;

            list.InnerHtml += listHeader;

            string separator = new Common.TagBuilder("hr").ToString(Common.TagRenderMode.SelfClosing);
            list.InnerHtml += separator;
            foreach (SearchIndexes.SearchIndex searchIndex in searchIndices)
            {
                list.InnerHtml += BuildSearchIndexListItem(searchIndex, uiUrl);
            }
            list.InnerHtml += separator;

            container.InnerHtml += list;
            return container.ToString();
        }

        string Extensions.IEPiServerHtmlHelpers.EpiServer_GallaTixDashboardLinks()
        {
            return ((Extensions.IEPiServerHtmlHelpers)this).EpiServer_GallaTixDashboardLinks(string.Empty);
        }

        /// <summary>
        /// Renders the same per-index items as a plain ul inside an indented local-navigation div,
        /// without header or separators.
        /// </summary>
        string Extensions.IEPiServerHtmlHelpers.EpiServer_GallaTixDashboardLinks(string uiUrl)
        {
            SearchIndexes.SearchIndex[] searchIndices = Common.IoC.GetAll<SearchIndexes.SearchIndex>();

            Common.TagBuilder container = new Common.TagBuilder("div");
            container.MergeAttribute("style", "padding-left: 1em;");
            container.AddCssClass("epi-localNavigation");

            Common.TagBuilder list = new Common.TagBuilder("ul");
            foreach (SearchIndexes.SearchIndex searchIndex in searchIndices)
            {
                list.InnerHtml += BuildSearchIndexListItem(searchIndex, uiUrl);
            }

            container.InnerHtml += list;
            return container.ToString();
        }

        string Extensions.IEPiServerHtmlHelpers.EpiServer_CmsStyleSheetLinks(Page page)
        {
            // Delegates to the version helper registered in this index's container.
            Extensions.IEPiServerVersionHelper versionHelper =
                Common.IoC.SearchIndexContainer(SearchIndexName).Resolve<Extensions.IEPiServerVersionHelper>();
            return versionHelper.CreateEPiServerCssLinks(page);
        }

        /// <summary>
        /// Sitecore version: a title, a subtitle and one item per index, each linking through go()
        /// with the stats URL. If the try block throws InvalidOperationException with the LINQ
        /// empty-sequence message, the subtitle switches to the "no search indices" text and the
        /// list is left out. Any other InvalidOperationException is rethrown.
        /// </summary>
        string Extensions.SitecoreHtmlHelpers.Sitecore_GallaTixStatsLinks()
        {
            Common.TagBuilder list = new Common.TagBuilder("ol");
            Common.TagBuilder title = new Common.TagBuilder("h3");
            title.SetInnerText(Translator.Get("/gallatix/statisticsplugin/searchtabtitle"));
            Common.TagBuilder header = new Common.TagBuilder("h5");

            try
            {
                SearchIndexes.SearchIndex[] searchIndices = Common.IoC.GetAll<SearchIndexes.SearchIndex>();
                header.SetInnerText(Translator.Get("/gallatix/statisticsplugin/searchtabheader"));

                string separator = new Common.TagBuilder("hr").ToString(Common.TagRenderMode.SelfClosing);
                list.InnerHtml += separator;
                foreach (SearchIndexes.SearchIndex searchIndex in searchIndices)
                {
                    list.InnerHtml += BuildSearchIndexListItemWithIFrameTarget(searchIndex);
                }
                list.InnerHtml += separator;

                return title + header.ToString() + list;
            }
            catch (InvalidOperationException ex)
            {
                if (ex.Message.Contains("Sequence contains no elements"))
                {
                    header.SetInnerText(Translator.Get("/gallatix/statisticsplugin/nosearchindices"));
                }
                else throw;
                return title + header.ToString();
            }
        }

        /// <summary>
        /// The list id strips spaces from the display name, so "Main Site" becomes "MainSite". That
        /// id serves both as the header link's fragment and as the sublist id. The statistics link
        /// passes the URL-encoded stats address as url. The diagnostics and logs links pass the
        /// index name as sn. All three open in the frame named EditPanel.
        /// </summary>
        protected virtual Common.TagBuilder BuildSearchIndexListItem(SearchIndexes.SearchIndex searchIndex, string uiUrl)
        {
            Common.TagBuilder item = new Common.TagBuilder("li");
            item.AddCssClass("epi-navigation-standard epi-navigation-selected ess-epiAdminSearchIndexLinks");

            Common.TagBuilder headerLink = new Common.TagBuilder("a");
            headerLink.AddCssClass("epi-navigation-bullets-header");
            string listId = searchIndex.DisplayName.Replace(" ", string.Empty);
            headerLink.MergeAttribute("href", "#" + listId);
            headerLink.SetInnerText(searchIndex.DisplayName);
            item.InnerHtml += headerLink;

            Common.TagBuilder subList = new Common.TagBuilder("ul");
            subList.MergeAttribute("id", listId);

            Common.TagBuilder statisticsItem = new Common.TagBuilder("li");
            Common.TagBuilder statisticsLink = new Common.TagBuilder("a");
            statisticsLink.MergeAttribute(
                "href",
                string.Format("{0}GallaTixStatsLoader.aspx?url={1}", uiUrl, UrlBuilder.UrlEncode(((Extensions.Internal.IStatsUrl)searchIndex).Url)));
            statisticsLink.MergeAttribute("target", "EditPanel");
            statisticsLink.SetInnerText("Statistics");
            statisticsItem.InnerHtml += statisticsLink;

            Common.TagBuilder diagnosticsItem = new Common.TagBuilder("li");
            Common.TagBuilder diagnosticsLink = new Common.TagBuilder("a");
            diagnosticsLink.MergeAttribute(
                "href",
                string.Format("{0}GallaTixDiagnosticsLoader.aspx?{1}={2}", uiUrl, "sn", searchIndex.Name));
            diagnosticsLink.MergeAttribute("target", "EditPanel");
            diagnosticsLink.SetInnerText("Diagnostics");
            diagnosticsItem.InnerHtml += diagnosticsLink;

            Common.TagBuilder logsItem = new Common.TagBuilder("li");
            Common.TagBuilder logsLink = new Common.TagBuilder("a");
            logsLink.MergeAttribute(
                "href",
                string.Format("{0}GallaTixLogsLoader.aspx?{1}={2}", uiUrl, "sn", searchIndex.Name));
            logsLink.MergeAttribute("target", "EditPanel");
            logsLink.SetInnerText("Logs");
            logsItem.InnerHtml += logsLink;

            subList.InnerHtml += statisticsItem;
            subList.InnerHtml += diagnosticsItem;
            subList.InnerHtml += logsItem;
            item.InnerHtml += subList;

            return item;
        }

        private Common.TagBuilder BuildSearchIndexListItemWithIFrameTarget(SearchIndexes.SearchIndex searchIndex)
        {
            Common.TagBuilder item = new Common.TagBuilder("li");
            Common.TagBuilder link = new Common.TagBuilder("a");
            // The link's href is "#", and its onclick calls go() with the index's stats URL as a
            // single-quoted argument.
            link.MergeAttribute("href", "#");
            link.MergeAttribute("onclick", string.Format("go('{0}');", ((Extensions.Internal.IStatsUrl)searchIndex).Url));
            link.SetInnerText(searchIndex.DisplayName);
            item.InnerHtml += link;
            return item;
        }

        /// <summary>
        /// Per instance: true until the first click-tracking or autocomplete script call adds the
        /// core gallatix file.
        /// </summary>
        private bool _renderGallaTixFile = true;

        public int OffSetHeaderLevel = 3;

        /// <summary>
        /// A level-2 heading made directly, not through GetHeadingByLevel, followed by an ordered
        /// list with one item per hit. Null or empty input gives empty output.
        /// </summary>
        public String Recommendations(IEnumerable<SearchHit> hits)
        {
            if (hits == null || hits.Count() == 0)
                return string.Empty;
            Common.TagBuilder SectionHeader = new Common.TagBuilder("h2");
            SectionHeader.SetInnerText(Translator.Get("/gallatix/search/recommendations"));
            Common.TagBuilder HitList =  new Common.TagBuilder("ol");
            foreach (Domain.SearchHit hit in hits)
            {
                HitList.InnerHtml += Recommendation_Item(hit);
            }
            
            return SectionHeader.ToString() + HitList;
        }
        /// <summary>
        /// Same layout as ResultHitTitleAndSnippet, but the link comes from BuildRecommendationUrl.
        /// The anchor name carries the hit's ordinal, for example "ess-hitNumber-4".
        /// </summary>
        protected virtual String Recommendation_Item(SearchHit hit)
        {
            Common.TagBuilder item = new Common.TagBuilder("li");
            Common.TagBuilder hitUrl = new Common.TagBuilder("a");
            hitUrl.AddCssClass("ess-hitLink");
            hitUrl.MergeAttribute("name", "ess-hitNumber-" + hit.OrdinalNumberInResult);
            hitUrl.MergeAttribute("href", BuildRecommendationUrl(hit));
            hitUrl.MergeAttribute("title", hit.TitleNoFormatting);
            Common.TagBuilder hitTitle = GetHeadingByLevel(HtmlHelper.HeaderLevel2);
            hitTitle.AddCssClass("ess-hitTitleHeader");
            hitTitle.InnerHtml = hit.Title;
            Common.TagBuilder hitSnippet = new Common.TagBuilder("p");
            hitSnippet.InnerHtml = hit.Snippet;
            hitUrl.InnerHtml += hitTitle;
            item.InnerHtml += hitUrl + hitSnippet.ToString();
            return item.ToString();
        }



        protected virtual string BuildRecommendationUrl(SearchHit hit)
        {
            // Appends crts=3, the response id, the source link as hu, and the current session id
            // to the hit's own URL.
            UrlBuilder url = new UrlBuilder(hit.SourceLink);
            url.AddParam("crts", "3");
            url.AddParam("rid", hit.Result.ResponseId.ToString());
            url.AddParam("hu", hit.SourceLink);
            url.AddParam("si", UserSession.SessionId);

            return url.ToString();
        }

        #endregion Initialization


        private bool _isCrawler = false;
        /// <summary>
        /// True when set explicitly, or when the request's user agent equals "GallaTixCrawler/1.0"
        /// exactly. With no current context, only the explicit flag counts.
        /// </summary>
        public bool IsGallaTixCrawler
        {
            get
            {
                return
                    _isCrawler ||
                    (Common.WebUtility.Context != null &&
                    Common.WebUtility.Context.Request.UserAgent == "GallaTixCrawler/1.0");
            }
            set
            {
                _isCrawler = value;
            }
        }

        #region IHTMLHelpers Members


        public Extensions.IMetaTagHandler MetaTagHandler { get; set; }



        public virtual string MetaTags<T>(T data)
        {
            // Delegates to MetaTagHandler, which must be assigned first. A null handler throws
            // NullReferenceException.
            return MetaTagHandler.GenerateMetaTags(data);
        }
        #endregion


        #region Result Paginator

        public virtual string ResultPaginator(int numberOfVisiblePaginatorPages, Domain.SearchResult result)
        {
            // Uses the result's current page, its page count and its request name.
            return
                ResultPaginator(numberOfVisiblePaginatorPages,
                result.PaginationNumber, result.TotalNumberOfPaginationPages,
                result.RequestName);
        }

        /// <summary>
        /// Renders nothing for one page or fewer. The visible page count is capped at 20.
        /// PaginationPages then supplies the entries: hidden pages become an ellipsis, the current
        /// page is plain text with ess-active, and other pages are links. Previous and next arrows
        /// go before and after the list when PaginationPages reports them.
        /// </summary>
        public virtual string ResultPaginator(int numberOfVisiblePaginatorPages,
            int paginationNumber, int totalNumberOfPaginationPages, string segmentName)
        {
            if (totalNumberOfPaginationPages <= 1)
            {
                return string.Empty;
            }
            numberOfVisiblePaginatorPages = GetNumberOfVisiblePaginatorPages(numberOfVisiblePaginatorPages);

            UrlBuilder url = new UrlBuilder(
                Common.WebUtility.Context.Request.RawUrl,
                segmentName);

            PaginationPages pages = new PaginationPages(numberOfVisiblePaginatorPages, paginationNumber, totalNumberOfPaginationPages, url);

            Common.TagBuilder paginatorFooter = ResultPaginator_Footer();

            if (pages.PreviousExist)
            {
                url.SetPrefixParam("pn", (paginationNumber - 1).ToString());
                string previousPage = ResultPaginator_PreviousPage(pages);
                paginatorFooter.InnerHtml += previousPage + " ";
            }

            Common.TagBuilder ol = new Common.TagBuilder("ol");

            foreach (PaginationPage page in pages)
            {
                Common.TagBuilder li = new Common.TagBuilder("li");

                if (page.IsHidden)
                {
                    li.SetInnerText("…");
                }
                else if (page.IsSelected)
                {
                    li.AddCssClass("ess-active");
                    li.SetInnerText(page.PageNumber.ToString());
                }
                else
                {
                    Common.TagBuilder a = new Common.TagBuilder("a");
                    a.SetInnerText(page.PageNumber.ToString());
                    a.MergeAttribute("href", page.Url);
                    li.InnerHtml += a.ToString();
                }

                ol.InnerHtml += li + " ";
            }

            paginatorFooter.InnerHtml += ol.ToString();

            if (pages.NextExist)
            {
                url.SetPrefixParam("pn", (paginationNumber + 1).ToString());
                string nextPage = ResultPaginator_NextPage(pages);
                paginatorFooter.InnerHtml += nextPage;
            }

            return paginatorFooter.ToString();
        }
        protected virtual string ResultPaginator_NextPage(PaginationPages pages)
        {
            Common.TagBuilder a = new Common.TagBuilder("a");
            a.SetInnerText("⇨");
            a.MergeAttribute("href", pages.NextUrl);
            a.MergeAttribute("rel", "next");
            a.AddCssClass("ess-relativeNavigation");
            
            return a.ToString();
        }

        protected virtual string ResultPaginator_PreviousPage(PaginationPages pages)
        {
            Common.TagBuilder a = new Common.TagBuilder("a");
            a.SetInnerText("⇦");
            a.MergeAttribute("href", pages.PreviousUrl);
            a.MergeAttribute("rel", "prev");
            a.AddCssClass("ess-relativeNavigation");
            return a.ToString();
        }

        private Common.TagBuilder ResultPaginator_Footer()
        {
            Common.TagBuilder paginatorFooter = GetTagByName("footer");
            paginatorFooter.AddCssClass("ess-pagination");
            return paginatorFooter;
        }

        /// <summary>
        /// Caps the count at 20, so 35 becomes 20 and 10 stays 10. Any value up to 20, zero and
        /// negative numbers included, passes through unchanged.
        /// </summary>
        private int GetNumberOfVisiblePaginatorPages(int numberOfVisiblePaginatorPages)
        {
            if (numberOfVisiblePaginatorPages > 20)
            {
                numberOfVisiblePaginatorPages = 20;
            }
            return numberOfVisiblePaginatorPages;
        }

        #endregion Result Paginator

        #region Popular queries

        /// <summary>
        /// Popular queries in the given language, each linked through BuildPopularQueryLink to
        /// searchUrl. No queries gives empty output.
        /// </summary>
        public virtual string PopularQueries(
            string language, int numberOfQueries, string searchUrl)
        {
            List<string> queries = GetPopularQueries(language, numberOfQueries);

            if (queries.Count == 0)
                return string.Empty;
            
            Common.TagBuilder div = BuildPopularQueriesHeader();
            BuildPopularQueriesList(searchUrl, queries, ref div);
            
            return div.ToString();
        }
        protected virtual List<string> GetPopularQueries(string language, int numberOfQueries)
        {
            // The index is fetched for the translator's culture, while language is passed
            // separately to the query.
            return Factories.SearchIndexFactory.GetSearchIndex(SearchIndexName, Translator.CultureInfo)
                .GetPopularQueries(language, numberOfQueries);
        }
        public virtual string PopularQueries(int numberOfQueries, string searchUrl)
        {
            return PopularQueries(Translator.CultureInfo.TwoLetterISOLanguageName, numberOfQueries, searchUrl);
        }

        /// <summary>
        /// Same list layout as the popular hits: one linked li per query, with "first" and "last"
        /// classes on the end items.
        /// </summary>
        private void BuildPopularQueriesList(string searchUrl, List<string> queries, ref Common.TagBuilder div)
        {
            Common.TagBuilder list = GetUnorderedListTag();
            for (int i = 0; i < queries.Count; i++)
            {
                Common.TagBuilder line = new Common.TagBuilder("li");
                if (i == queries.Count - 1)
                {
                    line.MergeAttribute("class", "last");
                }
                if (i == 0)
                {
                    line.MergeAttribute("class", "first");
                }
                Common.TagBuilder a = new Common.TagBuilder("a");
                a.MergeAttribute("href", BuildPopularQueryLink(queries[i], searchUrl));
                a.SetInnerText(queries[i]);
                line.InnerHtml += a.ToString();
                list.InnerHtml += line.ToString();
            }
            div.InnerHtml += list.ToString();
        }

        private Common.TagBuilder BuildPopularQueriesHeader()
        {
            Common.TagBuilder div = new Common.TagBuilder("div");
            div.MergeAttribute("class", "ess-popularQueries");
            div.SetInnerText(string.Format("{0}:", Translator.Get("/gallatix/search/topqueries")));
            return div;
        }

        /// <summary>
        /// Builds searchUrl under the application root and joins the query's words with "+". For
        /// example, root "/app/", searchUrl "search.aspx" and query "red  apples" give
        /// "/app/search.aspx?query=red+apples". Repeated spaces produce no empty words, and the
        /// trailing "+" is removed. A searchUrl that begins with a slash is treated as rooted by
        /// Path.Combine and replaces the root.
        /// </summary>
        public string BuildPopularQueryLink(string query, string searchUrl)
        {
            StringBuilder url = new StringBuilder(
                string.Format("{0}?query=", System.IO.Path.Combine(GetApplicationPathWithTrailingSlash(), searchUrl)));

            string[] parts = query.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in parts)
            {
                url.Append(s);
                url.Append("+");
            }
            url.Remove(url.Length - 1, 1);
            return url.ToString();
        }

        #endregion Popular queries

        #region Query Refinements

        public string ResultQueryRefinements(
            IEnumerable<Domain.QueryRefinement> queryRefinements)
        {
            return ResultQueryRefinements(queryRefinements, false);
        }
        /// <summary>
        /// Refinements are optionally sorted by Term with the default comparer. Each one becomes a
        /// weighted list item inside div#essi-query-refinements. Null or empty input gives empty
        /// output.
        /// </summary>
        public virtual string ResultQueryRefinements(
            IEnumerable<Domain.QueryRefinement> queryRefinements, bool sortAlphabetically)
        {
            if (queryRefinements == null || queryRefinements.Count() == 0)
                return string.Empty;

            Common.TagBuilder container = new Common.TagBuilder("div");
            container.AddCssClass("ess-queryRefinements");
            container.MergeAttribute("id", "essi-query-refinements");

            Common.TagBuilder list = new Common.TagBuilder("ul");

            IEnumerable<Domain.QueryRefinement> queryRefinementsToIterate =
                sortAlphabetically ?
                queryRefinements.ToList().OrderBy(x => x.Term) :
                queryRefinements;

            foreach (Domain.QueryRefinement qr in queryRefinementsToIterate)
            {
                list.InnerHtml += ResultQueryRefinement(qr);
            }

            container.InnerHtml = list.ToString();

            return container.ToString();
        }
        protected virtual string ResultQueryRefinement(Domain.QueryRefinement queryRefinement)
        {
            // The weight becomes a CSS class, so weight 3 gives "ess-queryRefinement-3". The link
            // runs the refinement's Query, while its visible text is the Term.
            int weight = ((Domain.IWeightable)queryRefinement).Weight;
            Common.TagBuilder li = new Common.TagBuilder("li");
            li.AddCssClass(string.Format("ess-queryRefinement-{0}", weight));
            Common.TagBuilder a = new Common.TagBuilder("a");
            a.MergeAttribute("href",
                GetRefinedUrl(queryRefinement.Query));
            a.SetInnerText(queryRefinement.Term);
            li.InnerHtml = a.ToString();

            return li.ToString();
        }

        public string GetRefinedUrl(string queryTerm)
        {
            // New search URL with the query replaced and pagination and facet selections reset, so
            // a refinement starts an unfiltered search on the first page.
            UrlBuilder newUrl =
                new UrlBuilder(Common.WebUtility.Context.Request.RawUrl);
            newUrl.SetParam("query", queryTerm);
            newUrl.ResetPagination();
            newUrl.ResetFacetValues();
            return newUrl.ToString();
        }
        #endregion Query Refinements

        #region Search box

        /// <summary>
        /// Supplies the session id for RenderJS and BuildRecommendationUrl.
        /// </summary>
        public Extensions.IUserSession UserSession { get; set; }

        /// <summary>
        /// Search box input named "query", holding the current text, plus a submit button. With
        /// generateHiddenFieldWithSessionId false, only the two inputs are returned. Otherwise both
        /// are rendered self-closing and followed by the session-id field with its script and the
        /// hidden language field.
        /// </summary>
        private String GenerateFormSearchBox(String userQuery, Boolean generateHiddenFieldWithSessionId)
        {
            Common.TagBuilder searchbox = new Common.TagBuilder("input");
            AddSearchBoxAttributes(ref searchbox);
            searchbox.MergeAttribute("name", "query");
            searchbox.MergeAttribute("value", userQuery);
            searchbox.AddCssClass("ess-searchbox");
            Common.TagBuilder button = new Common.TagBuilder("input");
            button.AddCssClass("ess-searchbutton");
            button.MergeAttribute("type", "submit");
            button.MergeAttribute("value", Translator.Get("/gallatix/search/searchbutton"));
            if (!generateHiddenFieldWithSessionId)
                return searchbox + button.ToString();
            string sessionId = GenerateHiddenSessionId();
            string sl = GenerateHiddenLanguage();
            return searchbox.ToString(Common.TagRenderMode.SelfClosing) +
                button.ToString(Common.TagRenderMode.SelfClosing) + sessionId + sl;
        }

        private string GenerateHiddenLanguage()
        {
            // The sl request parameter is echoed only when it is exactly two characters: "en" is
            // kept, while "en-US" or an empty value yields nothing.
            string sl = Common.WebUtility.Context.Request["sl"];
            if (String.IsNullOrEmpty(sl) || sl.Length != 2)
                return String.Empty;
            Common.TagBuilder sl_tag = new Common.TagBuilder("input");
            sl_tag.MergeAttribute("type", "hidden");
            sl_tag.MergeAttribute("name", "sl");
            sl_tag.MergeAttribute("value", sl);
            return sl_tag.ToString(Common.TagRenderMode.SelfClosing);
        }

        public virtual String FormSearchBox()
        {
            return GenerateFormSearchBox(string.Empty, true);
        }

        public virtual String FormSearchBox(string userQuery)
        {
            return GenerateFormSearchBox(userQuery, true);
        }

        public virtual String FormSearchBox(string userQuery, bool generateHiddenFieldWithSessionId)
        {
            return GenerateFormSearchBox(userQuery, generateHiddenFieldWithSessionId);
        }
        #endregion Search box

        #region Initialization service properties

        /// <summary>
        /// Supplies every translated text and the culture used for dates and languages. It must be
        /// set before any rendering that shows text.
        /// </summary>
        public Extensions.ILocalizable Translator
        {
            get;
            set;
        }


        /// <summary>
        /// Source of the diagnostics data and the permission check used by RenderDiagnosticsPage.
        /// </summary>
        public Diagnostics.IConfigurationDiagnostic ConfigurationDiagnostics { get; set; }

        public Diagnostics.DiagnosticsPermissions DiagnosticsPermissions { get; set; }

        #endregion

        #region Result

        /// <summary>
        /// Gets the result from <paramref name="result"/> and renders it as
        /// Html. The result headline is included. If a error accours,
        /// <see cref="string.Empty"/> is returned.
        /// </summary>
        public virtual string Result(SearchResult result)
        {
            return Result(result, string.Empty);
        }

        public virtual string Result(SearchResult result, string sectionCssId)
        {
            // By default the result message, the sort orders and pagination are rendered.
            return Result(result, sectionCssId,
                SearchResultControls.SearchResultMessage | 
                SearchResultControls.SortOrders |
                SearchResultControls.Pagination);
        }

        /// <summary>
        /// Returns empty for a result flagged IsNull. Sort orders render only when requested and
        /// the result has hits. They sit inside the result header when the message is shown, and
        /// directly in the section otherwise. Hits come next, then pagination with 10 visible
        /// pages.
        /// </summary>
        public virtual String Result(SearchResult result, String sectionCssId, SearchResultControls controlsToRender)
        {
            if (result.IsNull)
                return String.Empty;

            Common.TagBuilder section = GetTagByName("section");
            if (!String.IsNullOrEmpty(sectionCssId))
                section.MergeAttribute("id", sectionCssId);
            section.AddCssClass("ess-searchResult");
            section.MergeAttribute("name", String.Format("ess-responseId-{0}", result.ResponseId));
            section.MergeAttribute("id", "normalResult");

            StringBuilder sortOrders = new StringBuilder();

            if (IsFlagSet(controlsToRender, SearchResultControls.SortOrders) && result.Hits.Any())
            {
                sortOrders.Append(Result_SortOrders(result.SortOrders, result.RequestName));
            }

            if (IsFlagSet(controlsToRender, SearchResultControls.SearchResultMessage))
            {
                Common.TagBuilder header = Result_Header(result);
                header.InnerHtml += sortOrders;
                section.InnerHtml += header;
            }
            else
            {
                section.InnerHtml += sortOrders;
            }

            section.InnerHtml += Result_Hits(result.Hits, result.Response.UserQuery);

            if (IsFlagSet(controlsToRender, SearchResultControls.Pagination))
            {
                section.InnerHtml += ResultPaginator(10, result);
            }

            return section.ToString();
        }

        /// <summary>
        /// True only when every bit of flag is set. For example, SortOrders | Pagination contains
        /// Pagination but not SearchResultMessage.
        /// </summary>
        private bool IsFlagSet(SearchResultControls flags, SearchResultControls flag)
        {
            return (flags & flag) == flag;
        }

        public virtual string Result(SearchResult result, bool includeRecommendationInfoInUrl)
        {
            // Sets addRecommendationInfo on the instance before rendering. The flag keeps its
            // value for later calls on the same helper.
            addRecommendationInfo = includeRecommendationInfoInUrl;
            return Result(result);
        }

        /// <summary>
        /// Returns the result header (message) formated in Html. 
        /// Returns <see cref="string.Empty"/> if no result header could be reached.
        /// </summary>
        public virtual Common.TagBuilder Result_Header(SearchResult result)
        {
            Common.TagBuilder header = GetTagByName("header");
            Common.TagBuilder headline = GetHeadingByLevel(HtmlHelper.HeaderLevel1);
            headline.AddCssClass("ess-searchResultHeaderHeading");
            headline.InnerHtml += result.Message;
            header.InnerHtml += headline;
            return header;
        }

        protected virtual string Result_Hit_DocumentInformation(SearchHit hit)
        {
            // Document information list: the file format unless the hit is HTML, and the file size
            // only above 102400 bytes (100 kB).
            Common.TagBuilder dl = new Common.TagBuilder("dl");
            dl.AddCssClass("ess-documentInformation");
            dl.InnerHtml +=
                ResultHitFileFormat(hit, new[] { Domain.FileFormatTypes.Html });

            dl.InnerHtml += ResultHitFileSize(hit, 102400);

            return dl + " ";
        }

        /// <summary>
        /// Retruns all hit information about <paramref name="hits"/>
        /// formated in an Html ordered list.
        /// Returns an empty string if no information about hits could be reached.
        /// </summary>
        protected virtual String Result_Hits(IEnumerable<SearchHit> hits, string query)
        {
            // start is set from the first hit's ordinal, so numbering continues across pages. For
            // example, a page whose first hit is number 11 renders <ol start="11">.
            if (hits.Count() == 0)
                return String.Empty;
            Common.TagBuilder hitList = new Common.TagBuilder("ol");
            bool isFirstItem = true;
            foreach (SearchHit hit in hits)
            {
                if (isFirstItem)
                {
                    hitList.MergeAttribute("start", hit.OrdinalNumberInResult.ToString());
                    isFirstItem = false;
                }
                hitList.InnerHtml += ResultHit(hit, query);
            }
            return hitList.ToString();
        }

        /// <summary>
        /// Returns the Html of a found hit.
        /// </summary>
        public virtual String ResultHit(SearchHit hit, string originalQuery)
        {
            return ResultHit(hit, originalQuery, true, true, true);
        }

        /// <summary>
        /// Returns the Html of a found hit.
        /// </summary>
        public virtual String ResultHit(
            SearchHit hit,
            string originalQuery,
            bool showHitDescription,
            bool showUrl,
            bool showBackLink)
        {
            // Order inside the article: document information, thumbnail, title with snippet,
            // footer, then attachments.
            Common.TagBuilder item = new Common.TagBuilder("li");
            Common.TagBuilder article = GetTagByName("article");

            article.InnerHtml += Result_Hit_DocumentInformation(hit);

            article.InnerHtml += ResultHitThumbnail(hit, originalQuery);

            article.InnerHtml += ResultHitTitleAndSnippet(hit);

            article.InnerHtml += ResultHitFooter(hit, originalQuery, showHitDescription, showUrl, showBackLink);

            article.InnerHtml += ResultHitAttachments(hit.Attachments, originalQuery);

            item.InnerHtml += article.ToString();

            return item.ToString();
        }
        

        #region Result Hit Parts

        /// <summary>
        /// Gets the Html for file format in a <paramref name="hit"/>.
        /// Returns <see cref="string.Empty"/> if no file format was fund.
        /// </summary>
        protected virtual String ResultHitFileFormat(SearchHit hit, Domain.FileFormatTypes[] exceptFileFormatTypes)
        {
            // Returns nothing for excluded formats. Otherwise returns a dt/dd pair with the
            // translated label and the format name.
            if (exceptFileFormatTypes.Contains(hit.FileFormat))
                return string.Empty;

            Common.TagBuilder dt = new Common.TagBuilder("dt");
            dt.InnerHtml += Translator.Get("/gallatix/search/doctype");
            Common.TagBuilder dd = new Common.TagBuilder("dd");
            dd.InnerHtml += hit.FileFormat;
            return dt + " " + dd;

        }

        protected virtual String ResultHitShowCachedLink(SearchHit hit, string originalQuery)
        {
            // These parameters form the cached-copy link. CachedPage reads query, ohn, hu and rid
            // back from that request.
            NameValueCollection actionParam = new NameValueCollection();
            actionParam.Add("query", originalQuery);
            actionParam.Add("ohn", hit.OrdinalNumberInResult.ToString());
            actionParam.Add("hu", hit.SourceLink);
            actionParam.Add("sn", hit.Result.Response.SearchIndexName);
            actionParam.Add("si", hit.Result.Response.SessionId);
            actionParam.Add("rid", hit.Result.ResponseId.ToString());
            UrlBuilder url = new UrlBuilder(UrlBuilder.CreateCachedPageUrl(actionParam));

            Common.TagBuilder a = new Common.TagBuilder("a");
            a.MergeAttribute("class", "ess-externalDocument");
            a.MergeAttribute("href", url.ToString());
            a.InnerHtml += Translator.Get("/gallatix/search/cachelink");
            return a.ToString();
        }

        protected virtual String ResultHitShowBacklink(SearchHit hit)
        {
            Common.TagBuilder a = new Common.TagBuilder("a");
            a.MergeAttribute("class", "ess-externalDocument");
            a.MergeAttribute("href", hit.ContextLink);
            a.InnerHtml += Translator.Get("/gallatix/search/backlink");
            return a.ToString();
        }


        protected virtual string ResultThumbnailCachedLink(SearchHit hit, string originalQuery)
        {
            // A thumbnail exists only for hits with a teaser image or hits whose format is Image.
            // hu carries the teaser image URL when there is one, and the hit's own link otherwise.
            if (hit.TeaserImageUrl != null || hit.FileFormat == Domain.FileFormatTypes.Image)
            {
                NameValueCollection actionParam = new NameValueCollection();
                actionParam.Add("query", originalQuery);
                actionParam.Add("ohn", hit.OrdinalNumberInResult.ToString());
                actionParam.Add("hu", hit.TeaserImageUrl ?? hit.SourceLink);
                actionParam.Add("sn", hit.Result.Response.SearchIndexName);
                return UrlBuilder.CreateThumbnailCachedUrl(actionParam);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the title and snippet rendered as a header for a <paramref name="hit"/>.
        /// </summary>
        public virtual String ResultHitTitleAndSnippet(SearchHit hit)
        {
            Common.TagBuilder hitUrl = new Common.TagBuilder("a");
            hitUrl.AddCssClass("ess-hitLink");
            hitUrl.MergeAttribute("name", "ess-hitNumber-" + hit.OrdinalNumberInResult);
            hitUrl.MergeAttribute("href", GetUrl(hit));
            hitUrl.MergeAttribute("title", hit.TitleNoFormatting);
            Common.TagBuilder hitTitle = GetHeadingByLevel(HtmlHelper.HeaderLevel2);
            hitTitle.AddCssClass("ess-hitTitleHeader");
            hitTitle.InnerHtml = hit.Title;
            Common.TagBuilder hitSnippet = new Common.TagBuilder("p");
            hitSnippet.InnerHtml = hit.Snippet;
            hitUrl.InnerHtml += hitTitle;
            return hitUrl + hitSnippet.ToString();
        }

        protected string GetUrl(SearchHit hit)
        {
            // Returns the plain source link unless addRecommendationInfo is set. In that case si,
            // rid and sn are appended.
            string url = hit.SourceLink;
            if (!addRecommendationInfo)
                return url;
            UrlBuilder recommendationProvider = new UrlBuilder(url);
            recommendationProvider.AddParam("si", hit.Result.Response.SessionId);
            recommendationProvider.AddParam("rid", hit.Result.ResponseId.ToString());
            recommendationProvider.AddParam("sn", hit.Result.Response.SearchIndexName);
            return recommendationProvider.ToString();
        }

        protected virtual string ResultHitMetaData(SearchHit hit)
        {
            // Hook for extra dt/dd pairs in the footer's description list. It returns empty here.
            return string.Empty;
        }
        #endregion Result Hit Part

        #region Result Attachment

        public virtual String ResultHitAttachments(
            IList<SearchHit> attachments,
            string originalQuery)
        {
            // Attachments render as an aside holding an ordered list, and an empty list gives
            // empty output. Each attachment shows its document information, title with snippet,
            // and a footer with the marked URL and the cached link, but no thumbnail or backlink.
            if (attachments.Count > 0)
            {
                Common.TagBuilder container = GetTagByName("aside");
                container.AddCssClass("ess-relatedPages");
                Common.TagBuilder attachmentsList = new Common.TagBuilder("ol");
                foreach (SearchHit attachment in attachments)
                {
                    attachmentsList.InnerHtml +=
                        ResultHitAttachment(attachment, originalQuery);
                }
                container.InnerHtml += attachmentsList.ToString();
                return container.ToString();
            }

            return string.Empty;
        }

        public virtual string ResultHitAttachment(SearchHit attachment, string originalQuery)
        {
            Common.TagBuilder item = new Common.TagBuilder("li");

            item.InnerHtml += Result_Hit_DocumentInformation(attachment);

            item.InnerHtml += ResultHitTitleAndSnippet(attachment);

            item.InnerHtml += ResultHitAttachmentFooter(attachment, originalQuery);

            return item.ToString();
        }

        #region Result Footer
        public virtual String ResultHitAttachmentFooter(SearchHit attachment, string originalQuery)
        {
            Common.TagBuilder footer = GetTagByName("footer");
            footer.InnerHtml += ResultHitMarkedUrl(attachment);
            footer.InnerHtml += ResultHitShowCachedLink(attachment, originalQuery);
            return footer.ToString();
        }

        /// <summary>
        /// Footer parts, in order: custom snippet, description list (meta description, category
        /// facets, date, extra metadata), marked URL, cached link, backlink. CustomSnippet,
        /// MetaDescription and ContextLink are read through .Length, so they must be non-null.
        /// </summary>
        public virtual String ResultHitFooter(SearchHit hit, string originalQuery, bool showHitDescription, bool showUrl, bool showBacklink)
        {
            Common.TagBuilder footer = GetTagByName("footer");

            if (hit.CustomSnippet.Length > 0)
            {
                Common.TagBuilder customSnippet = new Common.TagBuilder("div");
                customSnippet.AddCssClass("ess-specialText");
                customSnippet.InnerHtml += hit.CustomSnippet;
                footer.InnerHtml += customSnippet;
            }

            Common.TagBuilder descriptionList = new Common.TagBuilder("dl");

            if (showHitDescription && hit.MetaDescription.Length > 0)
            {
                Common.TagBuilder dt = new Common.TagBuilder("dt");
                dt.InnerHtml += Translator.Get("/gallatix/search/description");
                descriptionList.InnerHtml += dt + " ";
                Common.TagBuilder dd = new Common.TagBuilder("dd");
                dd.InnerHtml += hit.MetaDescription;
                descriptionList.InnerHtml += dd;
            }

            descriptionList.InnerHtml += ResultHitFacets(hit, Domain.FacetTypes.Category.ToString());

            if (hit.Date.HasValue)
            {
                Common.TagBuilder dt = new Common.TagBuilder("dt");
                dt.SetInnerText(Translator.Get("/gallatix/search/age"));
                descriptionList.InnerHtml += dt + " ";
                Common.TagBuilder dd = new Common.TagBuilder("dd");
                // The value passed to GetHitDateTime is the UTC time written in the translator's
                // culture. The visible text is the local short date pattern "d" in that culture.
                Common.TagBuilder dateTime = GetHitDateTime(hit.Date.Value.ToUniversalTime().ToString(Translator.CultureInfo));
                dateTime.SetInnerText(hit.Date.Value.ToLocalTime().ToString("d", Translator.CultureInfo));
                dd.InnerHtml += dateTime.ToString();
                descriptionList.InnerHtml += dd;
            }

            descriptionList.InnerHtml += ResultHitMetaData(hit);

            footer.InnerHtml += descriptionList;

            if (showUrl)
            {
                footer.InnerHtml += ResultHitMarkedUrl(hit);
            }

            footer.InnerHtml += ResultHitShowCachedLink(hit, originalQuery);

            if (showBacklink && hit.ContextLink.Length > 0)
            {
                footer.InnerHtml += ResultHitShowBacklink(hit);
            }

            return footer.ToString();
        }

        /// <summary>
        /// Collects the facets whose Type name is among keys. Each one becomes a dt with the facet
        /// name and a dd listing its values.
        /// </summary>
        protected virtual string ResultHitFacets(SearchHit hit, params string[] keys)
        {
            string textToReturn = string.Empty;

            var facets =
                hit.Facets
                .Where(f => keys.Contains(f.Type.ToString())).ToList();

            foreach (var facet in facets)
            {
                Common.TagBuilder dt = new Common.TagBuilder("dt");
                dt.SetInnerText(facet.Text);

                Common.TagBuilder dd = new Common.TagBuilder("dd");
                Common.TagBuilder ul = new Common.TagBuilder("ul");

                foreach (var val in facet.Values)
                {
                    Common.TagBuilder li = new Common.TagBuilder("li");
                    li.SetInnerText(val.Text);
                    ul.InnerHtml += li.ToString();
                }

                dd.InnerHtml += ul.ToString();
                textToReturn += dt + " " + dd;
            }

            return textToReturn;
        }

        protected virtual String ResultHitMarkedUrl(SearchHit hit)
        {
            Common.TagBuilder p = new Common.TagBuilder("p");
            p.AddCssClass("ess-markedUrl");
            p.InnerHtml = hit.SourceLinkHighlighted;
            return p.ToString();
        }

        /// <summary>
        /// Shown only when the size is strictly larger than minFileSize bytes.
        /// </summary>
        protected virtual String ResultHitFileSize(SearchHit hit, int minFileSize)
        {
            if (hit.SizeInBytes > minFileSize)
            {
                Common.TagBuilder dt = new Common.TagBuilder("dt");
                dt.SetInnerText(Translator.Get("/gallatix/search/filesize"));
                Common.TagBuilder dd = new Common.TagBuilder("dd");
                dd.SetInnerText(FormatBytes(hit.SizeInBytes));
                return dt + " " + dd;

            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Adds a trailing slash to the application path: "/shop" becomes "/shop/" and "/" stays
        /// "/". A null path stays null.
        /// </summary>
        private static string GetApplicationPathWithTrailingSlash()
        {
            string rootPath = Common.WebUtility.Context.Request.ApplicationPath;
            if (rootPath != null && !rootPath.EndsWith("/")) rootPath += "/";
            return rootPath;
        }

        /// <summary>
        /// Four ranges: below 512 kB it shows whole kilobytes, below 1 MB megabytes with one
        /// decimal, below 512 MB whole megabytes, and beyond that gigabytes with one decimal.
        /// Examples: 200,000 bytes give 195 kB, 600,000 give 0.6 MB, 3,000,000 give 3 MB and
        /// 629,145,600 give 0.6 GB. Math.Round uses banker's rounding, and the decimal separator
        /// follows the current culture.
        /// </summary>
        private static String FormatBytes(Int32 bytes)
        {
            if (bytes < (512 * 1024))
            {
                return Math.Round((((double)bytes) / 1024)) + " kB";
            }
            else if (bytes < (1024 * 1024))
            {
                return Math.Round(((double)bytes) / (1024 * 1024), 1) + " MB";
            }
            else if (bytes < (512 * 1024 * 1024))
            {
                return Math.Round(((double)bytes) / (1024 * 1024)) + " MB";
            }
            else
            {
                return Math.Round(((double)bytes) / (1024L * 1024L * 1024L), 1) + " GB";
            }
        }
        #endregion Result Footer
        #endregion Result Attachment
        #endregion Result

        public virtual string GenerateHiddenSessionId()
        {
            // Resolves the user session from this index's container, not from the UserSession
            // property. When the session id is not meant to appear in URLs, nothing is rendered.
            // Otherwise a hidden input named and identified "si" is returned, followed by the
            // script from renderScript.
            Extensions.IUserSession userSession = Common.IoC.SearchIndexContainer(SearchIndexName).Resolve<Extensions.IUserSession>();

            string sessionId = userSession.SessionId;

            if (!userSession.ShowSessionIdInUrl)
            {
                return string.Empty;
            }
            Common.TagBuilder sessionField = new Common.TagBuilder("input");
            sessionField.MergeAttribute("type", "hidden");
            sessionField.MergeAttribute("name", "si");
            sessionField.MergeAttribute("id", "si");
            sessionField.MergeAttribute("value", sessionId);
            return sessionField.ToString(Common.TagRenderMode.SelfClosing) + renderScript(sessionId);
        }

        private string renderScript(string sessionID)
        {
            // The script source is the non-cached session-id URL for this index and the current
            // thread culture's name, not the translator culture.
            Common.TagBuilder jsSessionIdFix = new Common.TagBuilder("script");
            jsSessionIdFix.MergeAttribute("src",
                UrlBuilder.CreateNonCachedSessionIdUrl(
                SearchIndexName,
                System.Globalization.CultureInfo.CurrentCulture.Name));
            jsSessionIdFix.MergeAttribute("type", "text/javascript");
            return jsSessionIdFix.ToString();
        }

        #region Sort Orders
        /// <summary>
        /// The selected order links to the opposite direction, and every other order links to its
        /// own field and direction. Every link starts on the first page. Labels use the translation
        /// key "/gallatix/search/sortorder" plus Field. A " · " separator follows each item whose
        /// Field differs from the last order's Field, so Relevance and Date give "Relevance ·
        /// Date". The translated "sort by" text precedes the menu inside div.menu.
        /// </summary>
        public virtual String Result_SortOrders(IEnumerable<Domain.SortOrder> sortOrders, string resultName)
        {
            Common.TagBuilder container = new Common.TagBuilder("div");
            container.MergeAttribute("class", "menu");
            Common.TagBuilder menu = GetMenuTag();
            AddSortOrderAttributes(ref menu);

            foreach (Domain.SortOrder so in sortOrders)
            {
                Common.TagBuilder item = new Common.TagBuilder("li");

                Common.TagBuilder a = new Common.TagBuilder("a");
                a.SetInnerText(Translator.Get("/gallatix/search/sortorder" + so.Field));

                UrlBuilder url =
                new UrlBuilder(Common.WebUtility.Context.Request.RawUrl,
                    resultName);

                url.ResetPagination();

                if (so.Selected)
                {
                    item.AddCssClass("ess-sortOrder");
                    // The selected item also gets "ess-" plus the lowercased SortDirection name as
                    // a class.
                    item.AddCssClass("ess-" + Enum.GetName(typeof(Domain.SortDirection), so.SortDirection).ToLower());

                    string oppositeDirection = Enum.GetName(typeof(Domain.SortDirection),
                        Domain.SortOrder.GetOppositeDirection(so.SortDirection));

                    url.SetPrefixParam("so", so.Field + "_" + oppositeDirection);
                    a.MergeAttribute("href", url.ToString());
                }
                else
                {
                    url.SetPrefixParam("so", so.Field + "_" + so.SortDirection);
                    url.ResetPagination();
                    a.MergeAttribute("href", url.ToString());
                }

                item.InnerHtml += a
                               + (sortOrders.Last().Field == so.Field ?
                                   string.Empty :
                                   " · "
                                   );
                menu.InnerHtml += item;
            }
            container.InnerHtml = Translator.Get("/gallatix/search/sortby") + menu;
            return container.ToString();
        }
        private void SetSortOrderTitle(Common.TagBuilder menu)
        {
            Common.TagBuilder title = new Common.TagBuilder("div");
            title.AddCssClass("footer");
            title.SetInnerText(Translator.Get("/gallatix/search/sortby"));
            menu.InnerHtml += title.ToString();
        }

        private Common.TagBuilder SetSortOrderTitle()
        {
            Common.TagBuilder title = new Common.TagBuilder("span");
            return title;

        }
        #endregion Sort Orders

        /// <summary>
        /// One UrlBuilder is shared by all suggestions. ss=True is set once, and each item
        /// overwrites query and calls BuildUrl at once, so each href holds its own suggestion. The
        /// suggestion's Html becomes the link content, placed after the translated "search for"
        /// text.
        /// </summary>
        public virtual String SpellingSuggestions(
            IEnumerable<Domain.SpellingSuggestion> suggestions)
        {
            if (suggestions.Count() == 0)
                return string.Empty;

            Common.TagBuilder container = GetTagByName("section");
            container.AddCssClass("ess-searchResult");
            container.AddCssClass("ess-spellingSuggestion");
            container.AddCssClass("ess-box");

            Common.TagBuilder header = GetHeadingByLevel(HtmlHelper.HeaderLevel2);
            header.SetInnerText(Translator.Get("/gallatix/search/spellheader"));
            container.InnerHtml += header.ToString();

            Common.TagBuilder list = new Common.TagBuilder("ul");

            UrlBuilder url = new UrlBuilder(
                Common.WebUtility.Context.Request.RawUrl
                );

            url.SetParam("ss", true.ToString());

            foreach (Domain.SpellingSuggestion suggestion in suggestions)
            {
                string item = SpellingSuggestion_Item(url, suggestion);
                list.InnerHtml += item;
            }

            container.InnerHtml += list.ToString();

            return container.ToString();
        }
        protected virtual string SpellingSuggestion_Item(
            UrlBuilder url,
            Domain.SpellingSuggestion suggestion)
        {
            Common.TagBuilder item = new Common.TagBuilder("li");
            Common.TagBuilder a = new Common.TagBuilder("a");
            url.SetParam("query", suggestion.Text);
            a.InnerHtml += suggestion.Html;
            a.MergeAttribute("href", url.BuildUrl());
            item.InnerHtml += Translator.Get("/gallatix/search/spellsearchfor") + " " + a;
            return item.ToString();
        }

        /// <summary>
        /// Image element with the cached thumbnail URL. It is classed ess-teaserImage when a teaser
        /// exists and ess-imageHit for image hits without one. Nothing is rendered when
        /// ResultThumbnailCachedLink returns empty.
        /// </summary>
        public virtual string ResultHitThumbnail(SearchHit hit, string originalQuery)
        {
            if (hit.TeaserImageUrl == null && hit.FileFormat != Domain.FileFormatTypes.Image)
                return string.Empty;
            string cachedImageUrl =
                    ResultThumbnailCachedLink(hit, originalQuery);
            
            if(cachedImageUrl.Length == 0)
                return string.Empty;

            Common.TagBuilder image = new Common.TagBuilder("img");

            if (hit.TeaserImageUrl != null)
                image.AddCssClass("ess-teaserImage");
            else
                image.AddCssClass("ess-imageHit");

            image.MergeAttribute("src", cachedImageUrl);

            return image.ToString();
        }

        /// <summary>
        /// InternalID values that facet and tab rendering compare against to leave certain values
        /// out.
        /// </summary>
        internal enum LegacyFacetValueIds : int
        {
            Other = 0,
            EntireWebSite = 126,
        }
    }
}
