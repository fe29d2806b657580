/*
 * Turns a handler request URL into CommandData, which holds the command type plus its parameters.
 * Create picks one of two formats. In the query-string format, addressed at h.gallatix, the sht
 * parameter names the command; in the path format, marker words in the path name it. Both formats
 * start from the shared query-string parsing in the base Parse, then add the command type and the
 * values that depend on it. The request's user agent, host address and context are attached to
 * every result.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using GallaTix.Common;
using GallaTix.Domain;

namespace GallaTix.UI
{
    internal abstract class UrlParser
    {
        protected const string CLICKTRACKINGHANDLERTYPE = "clicktracking";
        protected const string EMBEDDEDRESOURCECOMMANDTYPE = "embeddedresources";
        protected const string NONCACHEDJSCOMMANDTYPE = "noncachedjavascript";
        protected const string AUTOCOMPLETECOMMANDTYPE = "autocomplete";
        protected const string FILEMETADATACOMMANDTYPE = "filemetadata";
        protected const string DIAGNOSTICSPAGECOMMANDTYPE = "diagnosticspage";
        protected const string CACHEDPAGECOMMANDTYPE = "cachedpage";

        /// <summary>
        /// Uri and context are set by Create, and Parse needs both.
        /// </summary>
        protected Uri Uri;
        protected HttpContextWrapper context;
        
        public static UrlParser Create(Uri url, HttpContextWrapper context)
        {
            // URLs whose last segment is h.gallatix use the query-string format; every other URL
            // is parsed as a path.
            if (url.Segments.ToList().Last() == "h.gallatix")
                return new LegacyUrlParser { Uri = url, context = context };

            return new RestfulUrlParser { Uri = url, context = context };
        }

        internal virtual CommandData Parse()
        {
            var data = new CommandData();

            // Repeated keys are joined into one comma-separated value; for example, "sn=a&sn=b"
            // gives "a,b".
            NameValueCollection queryString = HttpUtility.ParseQueryString(Uri.Query);

            // Keys are matched case-insensitively, and unknown keys, or values without a key, are
            // ignored.
            foreach (string key in queryString.AllKeys)
            {
                switch ((key ?? string.Empty).ToLower())
                {
                    case "sn":
                        data.SearchIndexName = queryString[key];
                        break;
                    case "path":
                        data.FileHandlerPath = queryString[key];
                        break;
                    case "url":
                        data.FileHandlerUrl = queryString[key];
                        break;
                    case "fid":
                        data.FileIds = queryString[key];
                        break;
                    case "f":
                        data.FileName = queryString[key];
                        break;
                    case "hu":
                        data.HitUrl = queryString[key];
                        break;
                    case "pisr":
                        // pisr and rid go through int.Parse and min through bool.Parse, so an
                        // empty or malformed value throws and the whole parse fails.
                        data.PositionInSearchResult = int.Parse(queryString[key]);
                        break;
                    case "rid":
                        data.ResponseId = int.Parse(queryString[key]);
                        break;
                    case "sl":
                        data.SearchLanguage = queryString[key];
                        break;
                    case "si":
                        data.SessionId = queryString[key];
                        break;
                    case "m":
                        data.NonCachedJsMethodName = queryString[key];
                        break;
                    case "bxs":
                        data.SearchBoxSelector= queryString[key];
                        break;
                    case "bts":
                        data.SearchButtonSelector = queryString[key];
                        break;
                    // q and query both fill Query; when both appear, the later key in the query
                    // string wins.
                    case "q":
                        data.Query = queryString[key];
                        break;
                    case "query":
                        data.Query = queryString[key];
                        break;
                    // The hit number is kept as text here, not parsed.
                    case "ohn":
                        data.OrdinalHitNumber = queryString[key];
                        break;
                    case "min":
                        data.Minified = bool.Parse(queryString[key]);
                        break;
                }
            }
            // Request data comes from the context given to Create, not from the URI.
            data.UserAgent = context.Request.UserAgent;
            data.UserHostAddress = context.Request.UserHostAddress;
            data.Context = context;

            return data;
        }
    }

    internal class LegacyUrlParser : UrlParser
    {
        internal override CommandData Parse()
        {
            // Reads the query string a second time to get sht and crts, which the base parse does
            // not map.
            NameValueCollection queryString = HttpUtility.ParseQueryString(Uri.Query);

            var data = base.Parse();
            var handlerType = queryString["sht"];

            // The embedded resource codes 1, 2 and 5 are matched as text before anything is parsed
            // as a number.
            if (handlerType == "1")
            {
                data.EmbeddedResourceTypes = EmbeddedResourceTypes.css;
                data.CommandType = CommandTypes.EmbeddedResource;
            }
            else if (handlerType == "2")
            {
                data.EmbeddedResourceTypes = EmbeddedResourceTypes.js;
                data.CommandType = CommandTypes.EmbeddedResource;
            }
            else if (handlerType == "5")
            {
                data.EmbeddedResourceTypes = EmbeddedResourceTypes.image;
                data.CommandType = CommandTypes.EmbeddedResource;
            }
            else
            {
                // Other sht values are parsed as an int and converted to CommandTypes. A missing
                // sht makes int.Parse throw ArgumentNullException, and non-numeric text throws
                // FormatException.
                data.CommandType = EnumHelper.Parse<CommandTypes>(int.Parse(handlerType));
            }

            switch (data.CommandType)
            {
                case CommandTypes.ClickRegistration:
                    // Click registration also needs crts, a number converted to
                    // ClickRegistrationTypes.
                    data.ClickRegistrationType = EnumHelper.Parse<ClickRegistrationTypes>(int.Parse(queryString["crts"]));
                    break;
                case CommandTypes.EmbeddedResource:
                case CommandTypes.CachedPage:
                case CommandTypes.QueryCompletion:
                case CommandTypes.FileMetaData:
                case CommandTypes.Diagnostics:
                case CommandTypes.NonCachedJavascript:
                case CommandTypes.NotSet:
                    break;
                // Any command type not listed, such as Dashboard, is rejected here; only the path
                // format accepts Dashboard.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return data;
        }
    }

    internal class RestfulUrlParser : UrlParser
    {
        internal override CommandData Parse()
        {
            var data = base.Parse();

            // The command type is set after the base parse, so the type-specific setters below may
            // overwrite values the base parse already set.
            data.CommandType = SetHandlerType();

            NameValueCollection queryString = HttpUtility.ParseQueryString(Uri.Query);

            switch (data.CommandType)
            {
                case CommandTypes.EmbeddedResource:
                    SetEmbeddedResourceParameters(data, queryString);
                    break;
                case CommandTypes.ClickRegistration:
                    SetClickRegistrationParameters(data, queryString);
                    break;
                case CommandTypes.FileMetaData:
                    // A filename parameter replaces the path already taken from "path".
                    SetFileMetaDataParameters(data, queryString);
                    break;
                case CommandTypes.NonCachedJavascript:
                    SetNonCachedJavascriptParameters(data, queryString);
                    break;
                case CommandTypes.CachedPage:
                case CommandTypes.QueryCompletion:
                case CommandTypes.Diagnostics:
                case CommandTypes.Dashboard:
                case CommandTypes.NotSet:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return data;
        }

        private void SetFileMetaDataParameters(CommandData cmdData, NameValueCollection parameters)
        {
            // The key check ignores case; when no filename key exists, the earlier path stays.
            if (parameters.AllKeys.Any(x => string.Equals(x, "filename", StringComparison.InvariantCultureIgnoreCase)))
            {
                cmdData.FileHandlerPath = parameters["filename"];
            }
        }

        private void SetNonCachedJavascriptParameters(CommandData cmdData, NameValueCollection parameters)
        {
            // The method name is the last path segment without its slash; for example,
            // ".../noncachedjavascript/sessionid/" gives "sessionid".
            cmdData.NonCachedJsMethodName = Uri.Segments[Uri.Segments.Length - 1].Replace("/", string.Empty);
            cmdData.SearchIndexName = (parameters["sn"]);
            cmdData.SearchBoxSelector = parameters["bxs"];
            cmdData.SearchButtonSelector = parameters["bts"];
            cmdData.SearchLanguage = parameters["sl"];
        }

        private void SetClickRegistrationParameters(CommandData cmdData, NameValueCollection parameters)
        {
            // As with the method name, the last path segment minus its slash is converted to the
            // enum by EnumHelper.
            cmdData.ClickRegistrationType = EnumHelper.Parse<ClickRegistrationTypes>(Uri.Segments[Uri.Segments.Length - 1].Replace("/", string.Empty));
        }

        private void SetEmbeddedResourceParameters(CommandData cmdData, NameValueCollection parameters)
        {
            // A path ending in "css/" gives css.
            cmdData.EmbeddedResourceTypes = EnumHelper.Parse<EmbeddedResourceTypes>(Uri.Segments[Uri.Segments.Length - 1].Replace("/", string.Empty));
        }

        /// <summary>
        /// Each marker word is tested in turn, and a later match overrides an earlier one. So a
        /// path holding both clicktracking and cachedpage becomes CachedPage. With no marker the
        /// type stays NotSet, which Parse accepts. Matching is case-sensitive and may hit anywhere
        /// in the path.
        /// </summary>
        private CommandTypes SetHandlerType()
        {
            CommandTypes result = CommandTypes.NotSet;

            if (Uri.AbsolutePath.Contains(CLICKTRACKINGHANDLERTYPE))
                result = CommandTypes.ClickRegistration;

            if (Uri.AbsolutePath.Contains(EMBEDDEDRESOURCECOMMANDTYPE))
                result = CommandTypes.EmbeddedResource;

            if (Uri.AbsolutePath.Contains(NONCACHEDJSCOMMANDTYPE))
                result = CommandTypes.NonCachedJavascript;

            if (Uri.AbsolutePath.Contains(AUTOCOMPLETECOMMANDTYPE))
                result = CommandTypes.QueryCompletion;

            if (Uri.AbsolutePath.Contains(FILEMETADATACOMMANDTYPE))
                result = CommandTypes.FileMetaData;

            if (Uri.AbsolutePath.Contains(DIAGNOSTICSPAGECOMMANDTYPE))
                result = CommandTypes.Diagnostics;

            if (Uri.AbsolutePath.Contains(CACHEDPAGECOMMANDTYPE))
                result = CommandTypes.CachedPage;

            return result;
        }
    }
}
