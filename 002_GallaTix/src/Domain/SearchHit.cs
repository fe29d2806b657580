using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GallaTix.UI;

using WebService = GallaTix.Domain.WebService;

using GallaTix.Common;

namespace GallaTix.Domain
{
    /// <summary>
    /// Represents a single hit in the search result.
    /// </summary>
    public class SearchHit
    {
        /// <summary>
        /// Create a list of SearchHits based on the WebService.Hit and WebService.Attachments objects.
        /// Page hits and image hits each have offsets counting from first to last, starting at zero.
        /// </summary>
        /// <param name="pageHits"></param>
        /// <param name="imageHits"></param>
        /// <param name="searchContext"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static IList<SearchHit> Create(WebService.Hit[] pageHits, WebService.Hit[] imageHits, SearchContext searchContext, SearchResult parent)
        {
            // A null array from the service is treated as no hits, so callers always get a list
            // back.
            pageHits = pageHits ?? new WebService.Hit[] { };
            imageHits = imageHits ?? new WebService.Hit[] { };
            // Each closure increments its own counter as ConvertAll walks the array in order, so
            // the first page hit gets offset 0, the second 1, and so on.
            int firstPageOffset = 0; // +1 for each page hit in result
            var pageHitResult = pageHits.ToList().ConvertAll(hit => Create(hit, searchContext, parent, firstPageOffset++)).ToList();
            // Image hits count from zero independently of page hits, so an image hit and a page
            // hit can share an ordinal number.
            int firstImageOffset = 0; // +1 for each image hit in result
            var imageHitResult = imageHits.ToList().ConvertAll(hit => Create(hit, searchContext, parent, firstImageOffset++));
            // The flag is set after creation because the per-hit factory has no parameter for it.
            imageHitResult.ForEach(h => h.IsImageHit = true);
            // Image hits come first in the returned list, followed by page hits; with 2 image and
            // 3 page hits the list holds 5 items in that order.
            imageHitResult.AddRange(pageHitResult);

            return imageHitResult;
        }

        /// <summary>
        /// Top-level hits always carry their attachments; only attachments themselves are built
        /// with attachments ignored.
        /// </summary>
        static SearchHit Create(WebService.Hit hit, SearchContext searchContext, SearchResult parent, int firstHitOffset)
        {
            return Create(hit, searchContext, false, parent, firstHitOffset);
        }

        internal static SearchHit Create(WebService.Hit hit, SearchContext searchContext, bool ignoreAttachments, SearchResult parent, int firstHitOffset)
        {
            SearchHit searchHit = new SearchHit();
            // Attachments are not expanded further, which keeps the nesting to one level; when
            // skipped, Attachments stays null rather than empty.
            if (!ignoreAttachments)
            {
                searchHit.Attachments = GetAttachments(hit.attachments, searchContext, parent);
            }

            searchHit.MatchesQuery = hit.matchesQuery;
            searchHit.SizeInBytes = hit.size;
            searchHit.ContextLink = hit.contextLink;
            searchHit.Snippet = hit.description;
            searchHit.FileFormat = EnumHelper.Parse<FileFormatTypes>(hit.doctypeId);
            searchHit.Facets = Facet.ConvertCategoryIdsToFacets(hit.categoryIds, searchContext.Facets);
            searchHit.FoundInFrame = hit.inFrame;
            searchHit.Language = Facet.GetLanguageKeyFromId(hit.langId, searchContext.Facets);
            // ToDictionary throws on a duplicate attribute name, so each meta attribute name must
            // be unique within a hit.
            searchHit.MetaAttributes = hit.metaAttributes != null ? hit.metaAttributes.ToDictionary(v => v.name, v => v.value) : new Dictionary<string,string>();
            searchHit.MetaDescription = hit.metaDescription;
            searchHit.Date = hit.modDate;
            // The ordinal is the page's first hit number plus the offset; with
            // PaginationFirstHitNumber 21 and offset 2 the hit is number 23.
            searchHit.OrdinalNumberInResult = parent.PaginationFirstHitNumber + firstHitOffset;
            searchHit.SourceLink = hit.sourceLink;
            searchHit.SourceLinkHighlighted = hit.sourceLinkHighlighted;
            searchHit.CustomSnippet = hit.specialText;
            // An empty teaser image url means none, as null does.
            searchHit.TeaserImageUrl = string.IsNullOrEmpty(hit.teaserImageUrl) ? null : hit.teaserImageUrl;
            searchHit.Title = hit.title;
            searchHit.Result = parent;
            searchHit.Identifier = hit.dcIdentifier;
            // This uses the ordinal computed above, so OrdinalNumberInResult must be set before
            // this call.
            searchHit.ClickTrackingUrl = UrlBuilder.CreateHitClickTrackingUrl(parent.SearchIndexName,
                searchHit.SourceLink,
                parent.Response.SessionId,
                parent.ResponseId.ToString(),
                searchHit.OrdinalNumberInResult.ToString());

            return searchHit;
        }

        /// <summary>
        /// Gets the click track URL to this hit.
        /// </summary>
        public string ClickTrackingUrl { get; internal set; }

        internal SearchResult Result { get; set; }

        public string Identifier { get; internal set; }

        /// <summary>
        /// Returns true if this hit was retrieved via an image query.
        /// </summary>
        public bool IsImageHit { get; private set; }

        /// <summary>
        /// Does this result item match the query?
        /// </summary>
        public bool MatchesQuery { get; set; }

        /// <summary>
        /// Gets the file attachments that exist for this hit. This value is only populated if the file type is something else than HTML.
        /// </summary>
        public IList<SearchHit> Attachments { get; private set; }

        public IEnumerable<Facet> Facets { get; private set; }

        /// <summary>
        /// Gets the URL to the parent MSITE page, if FileFormat is HTML. Gets the URL to the parent HTML page, if FileFormat is other than HTML. 
        /// </summary>
        public string ContextLink { get; private set; }

        /// <summary>
        /// Get the text snippet describing the hit.
        /// </summary>
        public string Snippet { get; private set; }

        /// <summary>
        /// Gets the type of the file that this hit represents.
        /// </summary>
        public FileFormatTypes FileFormat { get; internal set; }

        /// <summary>
        /// Gets the modification date of the file that this hit represents.
        /// </summary>
        public DateTime? Date { get; private set; }

        /// <summary>
        /// Gets the size of the file that this hit represents, in bytes.
        /// </summary>
        public int SizeInBytes { get; private set; }

        /// <summary>
        /// Gets the link, which if followed will take the end-user to the actual document that this hit represents.
        /// In the web, this is the URL to the source HTML page or a different file type (excel, word, pdf, etc.).
        /// In an email search, this is the link to the email.  In a database search, it is a link to the page with the database
        /// result summary.
        /// </summary>
        public string SourceLink { get; internal set; }

        /// <summary>
        /// Gets the source link with highlighting.
        /// </summary>
        public string SourceLinkHighlighted { get; private set; }

        /// <summary>
        /// Gets the ordinal number of this result in the response.
        /// </summary>
        public int OrdinalNumberInResult { get; private set; }

        /// <summary>
        /// Gets the language of the hit. This is localized (see Resources.resx).
        /// </summary>
        public string Language { get; private set; }

        /// <summary>
        /// Whether or not search term was found in href.
        /// </summary>
        public bool FoundInFrame { get; private set; }

        /// <summary>
        /// Gets the meta attributes that are set within the content that the hit refers to.
        /// </summary>
        public Dictionary<string, string> MetaAttributes { get; private set; }

        /// <summary>
        /// Gets the description as set in the meta attribute "description".
        /// </summary>
        public string MetaDescription { get; private set; }
        /// <summary>
        /// Gets the URL to the teaser image belonging to this hit.
        /// </summary>
        public string TeaserImageUrl { get; private set; }

        /// <summary>
        /// Gets a pre-formatted optional snippet of HTML to display with the hit.
        /// </summary>
        public string CustomSnippet { get; private set; }

        /// <summary>
        /// Gets the title of the document that this hit represents. In case of HTML documents, this is the title
        /// as extracted from the HTML title tag. In case of other file types the title is the filename and extension,
        /// such as for instance: myReport.pdf
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Title without any custom highlighting.
        /// </summary>
        public string TitleNoFormatting
        {
            get
            {
                // Strips every tag-like span such as highlighting markup; throws if Title is null.
                return Regex.Replace(Title, @"<[^>]*>", string.Empty);
            }
        }

        private static IList<SearchHit> GetAttachments(WebService.Attachments attachments, SearchContext searchContext, SearchResult parent)
        {
            // A missing container or missing inner array both yield an empty list, never null.
            if (attachments == null || attachments.attachments == null) { return new List<SearchHit>(); }
            int firstHitOffset = 0;
            // Attachment ordinals restart at zero and are added to the parent result's first hit
            // number, the same base as top-level hits.
            var hits = attachments.attachments.ToList().ConvertAll<SearchHit>(hit =>
            SearchHit.Create(hit, searchContext, ignoreAttachments: true, parent: parent, firstHitOffset: firstHitOffset++));
            return hits;
        }
    }
}
