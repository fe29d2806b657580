/*
 * Carries the values of one request to the handlers in a single mutable object. These cover the
 * search index and language, session and response ids, the hit URL and its position for click
 * tracking, file handler and embedded-resource details, search box and button selectors, and
 * client details. No member checks or derives anything, and each property only stores what a
 * caller sets.
 */
using GallaTix.Common;
using GallaTix.Domain;
using System.Web;

namespace GallaTix.UI
{
    public class CommandData
    {
        /// <summary>
        /// Starts at -1 instead of the int default of 0 until a caller sets a position.
        /// </summary>
        private int _positionInSearchResult = -1;
        /// <summary>
        /// Starts empty rather than null, so reading HitUrl before it is set returns an empty
        /// string.
        /// </summary>
        private string _hitUrl = string.Empty;
        private int _responseId;
        /// <summary>
        /// Starts as NotSet until a caller picks a registration type.
        /// </summary>
        private ClickRegistrationTypes _clickRegistrationType = ClickRegistrationTypes.NotSet;

        public string SearchIndexName { get; set; }

        public ClickRegistrationTypes ClickRegistrationType
        {
            get
            {
                return _clickRegistrationType;
            }
            set
            {
                _clickRegistrationType = value;
            }
        }

        public string FileHandlerPath { get; set; }

        public string FileHandlerUrl { get; set; }

        public string FileIds { get; set; }

        public EmbeddedResourceTypes EmbeddedResourceTypes { get; set; }

        public string FileName { get; set; }

        public string HitUrl
        {
            get
            {
                return _hitUrl;
            }
            set
            {
                _hitUrl = value;
            }
        }

        public CommandTypes CommandType { get; set; }

        public int PositionInSearchResult
        {
            get
            {
                return _positionInSearchResult;
            }
            set
            {
                _positionInSearchResult = value;
            }
        }

        public int ResponseId
        {
            get
            {
                return _responseId;
            }
            set
            {
                _responseId = value;
            }
        }

        public string SearchLanguage { get; set; }

        public string SessionId { get; set; }

        public string NonCachedJsMethodName { get; set; }

        public string SearchBoxSelector { get; set; }

        public string SearchButtonSelector { get; set; }

        public string Query { get; set; }

        public string UserAgent { get; set; }

        public string UserHostAddress { get; set; }

        public HttpContextWrapper Context { get; set; }

        public string OrdinalHitNumber {get; set;}

        public bool Minified { get; set; }
       
    }
}
