using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using GallaTix.Domain;
using GallaTix.Extensions;
using GallaTix.Common;
using System.Web;
using System.Text.RegularExpressions;

namespace GallaTix.UI
{
    /// <summary>
    /// Mutable URL builder holding a base url and a name/value parameter set; an optional prefix is
    /// prepended by the Prefix methods so several searches can share one query string.
    /// </summary>
    public class UrlBuilder
    {
        private readonly NameValueCollection parameters = new NameValueCollection();
        private readonly string prefix;
        private string baseUrl;
        private string lastParam;

        /// <summary>
        /// Construct an Url with only an optional base url
        /// </summary>
        /// <param name="baseUrl">the url.</param>
        public UrlBuilder(string baseUrl)
            : this(baseUrl, null, string.Empty)
        {
        }

        /// <summary>
        /// Construct an Url with an optional base url and an optional query string
        /// </summary>
        /// <param name="baseUrl">the url</param>
        /// <param name="queryString">the query string</param>
        public UrlBuilder(string baseUrl, NameValueCollection queryString)
            : this(baseUrl, queryString, string.Empty)
        {
        }

        /// <summary>
        /// Construct an url with an optional prefix
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <param name="prefix"></param>
        public UrlBuilder(string baseUrl, string prefix)
            : this(baseUrl, null, prefix)
        {
        }

        /// <summary>
        /// Construct an Url with:
        /// - optional base url
        /// - optional query string
        /// - optional prefix of all parameter names
        /// </summary>
        /// <param name="baseUrl">the url</param>
        /// <param name="queryString">the query string</param>
        /// <param name="prefix">the parameter prefix</param>
        public UrlBuilder(string baseUrl, NameValueCollection queryString, string prefix)
        {
            // Runs before the query string copy, so a parameter given in both the query string
            // collection and the base url takes the collection's value.
            BaseUrl = baseUrl;
            this.prefix = prefix;
            if (queryString != null)
            {
                foreach (var key in queryString.AllKeys)
                {
                    SetParam(key, queryString[key]);
                }
            }
        }

        public string BaseUrl
        {
            set
            {
                // A query part in the base url is split off into parameters, so BuildUrl never
                // sees a "?" in baseUrl; a null value throws here.
                if (value.IndexOf('?') != -1)
                {
                    baseUrl = value.Substring(0, value.IndexOf('?'));
                    var parameters = value.Substring(value.IndexOf('?'));
                    var queryParameters = HttpUtility.ParseQueryString(parameters);
                    foreach (var key in queryParameters.AllKeys)
                    {
                        SetParam(key, queryParameters[key]);
                    }
                    baseUrl = value.Substring(0, value.IndexOf('?'));
                }
                else
                {
                    baseUrl = value;
                }
            }
        }

        /// <summary>
        /// Sets an URL parameter.
        /// If value is null or empty the parameter is removed.
        /// </summary>
        /// <param name="name">parameter name</param>
        /// <param name="value">the parameter value</param>
        public void SetParam(string name, string value)
        {
            // Null or empty values remove the parameter, so an empty value is never written into
            // the URL.
            if (string.IsNullOrEmpty(value))
            {
                parameters.Remove(name);
            }
            else
            {
                parameters.Set(name, value);
            }
        }

        /// <summary>
        /// Sets an URL parameter which is the last parameter in the generated URL
        /// </summary>
        /// <param name="name">parameter name</param>
        /// <param name="value">parameter value</param>
        /// <param name="isLast">function parameter name is there for the function signature to be different from the others</param>
        public void SetParam(string name, string value, bool isLast)
        {
            SetParam(name, value);
            lastParam = name;
        }

        public void SetLastParamName(string name)
        {
            lastParam = name;
        }

        /// <summary>
        /// Sets an URL parameter with the prefix specified in the UrlBuilders constructor prepended to the parameter name
        /// </summary>
        /// <param name="name">parameter name</param>
        /// <param name="value">the parameter value</param>
        public void SetPrefixParam(string name, string value)
        {
            SetParam(prefix + name, value);
        }

        /// <summary>
        /// Add an URL parameter.
        /// </summary>
        /// <param name="name">parameter name</param>
        /// <param name="value">the parameter value</param>
        public void AddParam(string name, string value)
        {
            // NameValueCollection joins repeated values with commas; the split skips a value
            // already present, so "a,b" plus "b" stays "a,b". A value that itself contains a comma
            // is not matched this way.
            string existingValue = parameters[name];
            if (existingValue != null)
            {
                var existingValues = existingValue.Split(',');
                if (existingValues.Any(x => x == value))
                    return;
            }
            parameters.Add(name, value);
        }

        public void AddPrefixParam(string name, string value)
        {
            AddParam(prefix + name, value);
        }

        /// <summary>
        /// Removes an URL parameter
        /// </summary>
        /// <param name="name">parameter name</param>
        public void RemoveParam(string name)
        {
            parameters.Remove(name);
        }

        public void RemovePrefixParam(string name)
        {
            RemoveParam(prefix + name);
        }

        /// <summary>
        /// Builds the URL and returns it as a string
        /// </summary>
        /// <returns></returns>
        public string BuildUrl()
        {
            string url = baseUrl;
            string concat = url.Contains("?") ? "&" : "?";

            // Multi-valued parameters are written once with their comma-joined value encoded, e.g.
            // fv "3,7" becomes fv=3%2c7.
            foreach (string name in parameters.AllKeys)
            {
                if (name != lastParam)
                {
                    url += (concat + UrlEncode(name) + "=" + UrlEncode(parameters[name]));
                    concat = "&";
                }
            }

            // we sometimes need some specific parameter to be the last parameter in the URL,
            // this is when AJAX is supposed to be able to replace/strip away the rest of the URL
            if (!string.IsNullOrEmpty(lastParam))
            {
                // If lastParam names a parameter that was removed, this still writes "name=" with
                // an empty value.
                url += (concat + UrlEncode(lastParam) + "=" + UrlEncode(parameters[lastParam]));
            }

            return url;
        }

        /// <summary>
        /// Builds the URL and returns it as a string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return BuildUrl();
        }

        #region static helper methods for encoding HTML and URL

        public static string HtmlEncode(string s)
        {
            s = s ?? string.Empty;
            // The apostrophe is encoded as well so the result can sit inside single-quoted HTML
            // attributes.
            return HttpUtility.HtmlEncode(s).Replace("'", "&#39;");
        }

        public static string RemoveHtmlTags(string sHtml)
        {
            sHtml = sHtml ?? string.Empty;
            // Only tags starting with a letter are removed; text between tags is kept.
            return Regex.Replace(sHtml, @"(<[a-z]+[^>]*>)|(</[a-z\d]+>)", "", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
        }

        public static string UrlEncode(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // The apostrophe is encoded as %27 so URLs can be placed inside single-quoted
            // attributes or script strings.
            return HttpUtility.UrlEncode(s).Replace("'", "%27");
        }

        #endregion

        #region familiar methods for when using GallaTix

        /// <summary>
        /// Removes a facet (all facet values) from the Url
        /// </summary>
        /// <param name="facet">the facet to remove from the url</param>
        public void RemoveFacetFromUrl(Facet facet)
        {
            // Collects the ids of every value of the facet so all of them can be dropped from the
            // prefixed "fv" list at once.
            var facetValueIds = facet.Values.ToList().ConvertAll(fv => fv.Id).ToList();
            string paramName = prefix + "fv";
            string s = parameters[paramName];
            if (s == null)
            {
                return;
            }
            var values = s.Split(',').ToList();
            // Each stored entry must parse as an int; a non-numeric "fv" entry makes int.Parse
            // throw.
            var result = values.FindAll(x => facetValueIds.Contains(int.Parse(x)));
            RemoveParam(paramName);
            var remainingValues = values.Except(result);
            // The remaining ids are re-added one by one, which keeps their order and drops
            // duplicates.
            remainingValues.ToList().ForEach(v => AddParam(paramName, v));
        }

        public void RemoveFacetsFromUrl()
        {
            string paramName = prefix + "fv";
            RemoveParam(paramName);

        }

        /// <summary>
        /// Removes a specific facet value from the URL
        /// </summary>
        /// <param name="facetValue">the facet value to remove from the url</param>
        public void RemoveFacetValueFromUrl(FacetValue facetValue)
        {
            string paramName = prefix + "fv";
            string s = parameters[paramName];
            if (s == null)
            {
                return;
            }

            var values = s.Split(',').ToList();
            // Only the first matching occurrence is removed; the rest of the list is re-added in
            // order.
            values.Remove(facetValue.Id.ToString());
            RemoveParam(paramName);
            values.ForEach(v => AddParam(paramName, v));
        }

        /// <summary>
        /// Returns this urls parameter value from the parameter name
        /// </summary>
        /// <param name="key">the parameter name</param>
        /// <returns>parameter value or empty string</returns>
        public string GetParam(string key)
        {
            if (!ContainsParam(key))
            {
                return string.Empty;
            }
            return parameters.Get(key);
        }

        /// <summary>
        /// Returns all parameters in this url that matches the prefix in the specified key
        /// </summary>
        /// <param name="key">a prefix (key) to look for in the url</param>
        /// <returns>a list of parameter values</returns>
        public IEnumerable<string> GetPrefixedParams(string key)
        {
            string s = prefix + key;
            // Returns null when the prefixed parameter is absent, not an empty sequence.
            string[] values = parameters.GetValues(s);
            return values;
        }

        /// <summary>
        /// Returns true if this url contains a parameter with the specified key
        /// </summary>
        /// <param name="key">parameter name</param>
        /// <returns>true if url contains a parameter with the specified key</returns>
        public bool ContainsParam(string key)
        {
            return parameters.AllKeys.Contains(key);
        }

        public static string FromPost(string searchIndexName)
        {
            var query = WebUtility.Context.Request.Form["query"];
            return FromPost(searchIndexName, query);
        }

        public static string FromPost(string searchIndexName, string query)
        {
            var urlBuilder = new UrlBuilder(WebUtility.Context.Request.RawUrl);
            urlBuilder.RemoveParam("query"); // query holds other parameters
            urlBuilder.RemoveParam("si"); // remove old session id if it exists

            // Building and re-parsing gives a fresh builder in which "si" and "query" are added
            // after all other parameters.
            var cleanedUrl = urlBuilder.ToString();
            urlBuilder = new UrlBuilder(cleanedUrl);

            var userSession = Common.IoC.SearchIndexContainer(searchIndexName).Resolve<IUserSession>();
            if (userSession.ShowSessionIdInUrl)
            {
                // The session id goes into the URL only when the user session for this index asks
                // for it.
                urlBuilder.AddParam("si", userSession.SessionId);
            }

            urlBuilder.AddParam("query", query);
            urlBuilder.AddParam("sn", searchIndexName);
            return urlBuilder.ToString();
        }

        public static string RemoveGallaTixParams(string url)
        {
            var builder = new UrlBuilder(url);
            builder.RemoveParam("si");
            builder.RemoveParam("rid");
            builder.RemoveParam("crts");
            builder.RemoveParam("sn");
            builder.RemoveParam("hu");
            builder.RemoveParam("sl");
            builder.RemoveParam("pisr");
            builder.RemoveParam("sht");
            return builder.BuildUrl();
        }

        /// <summary>
        /// Creates an url, pointing to the internal GallaTix handler "clicktracking.gallatix" with required parameters for registering a click.
        /// </summary>
        public static string CreateHitClickTrackingUrl(string searchIndexName, string hitUrl, string sessionId, string responseId, string ordinalNumberInResult)
        {
            // Throws before any URL is built if the index name, hit url, session id or response id
            // is null or empty.
            Check(searchIndexName, hitUrl, sessionId, responseId);
            UrlBuilder url = new UrlBuilder(string.Format("{0}clicktracking.gallatix/hit", GetApplicationPathWithTrailingSlash()));
            url.AddParam("sn", searchIndexName);
            url.AddParam("hu", hitUrl);
            url.AddParam("si", sessionId);
            url.AddParam("rid", responseId);
            url.AddParam("pisr", ordinalNumberInResult);
            return url.ToString();
        }

        private static void Check(string searchIndexName, string hitUrl, string sessionId, string responseId)
        {
            if (string.IsNullOrEmpty(searchIndexName))
            {
                throw new ArgumentNullException("searchIndexName");
            }
            if (string.IsNullOrEmpty(hitUrl))
            {
                throw new ArgumentNullException("hitUrl");
            }
            if (string.IsNullOrEmpty(sessionId))
            {
                throw new ArgumentNullException("sessionId");
            }
            if (string.IsNullOrEmpty(responseId))
            {
                throw new ArgumentNullException("responseId");
            }
        }

        public static string CreateEmbeddedJavascriptUrl(string searchIndexName, JavaScripts[] javaScripts, bool renderMinified)
        {
            var url = new UrlBuilder(string.Format("{0}embeddedresources.gallatix/js", GetApplicationPathWithTrailingSlash()));
            // Added straight to the collection, bypassing the duplicate check of AddParam.
            url.parameters.Add("sn", searchIndexName);
            url.AddParam("fid", string.Join(",", Array.ConvertAll(javaScripts, input => input.ToString())));
            url.AddParam("min", renderMinified.ToString());
            // The assembly file version is added to the URL, so a new build yields a new script
            // URL.
            url.AddParam("vs", FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            return url.ToString();
        }

        public static string CreateEmbeddedStylesheetUrl(string searchIndexName, Stylesheets[] stylesheets, bool renderMinified)
        {
            var url = new UrlBuilder(string.Format("{0}embeddedresources.gallatix/css", GetApplicationPathWithTrailingSlash()));
            url.AddParam("sn", searchIndexName);
            url.AddParam("fid", string.Join(",", Array.ConvertAll(stylesheets, input => input.ToString())));
            url.AddParam("min", renderMinified.ToString());
            url.AddParam("vs", FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            return url.ToString();
        }

        public static string CreateAutocompleteUrl(string searchIndexName, string searchLanguage, string query, string limit, string timestamp)
        {
            var url = new UrlBuilder(string.Format("{0}autocomplete.gallatix", GetApplicationPathWithTrailingSlash()));
            url.AddParam("sn", searchIndexName);
            url.AddParam("sl", searchLanguage);
            url.AddParam("q", query);
            url.AddParam("limit", limit);
            url.AddParam("timestamp", timestamp);
            return url.ToString();
        }

        public static string CreateEmbeddedImageUrl(string imageFileName)
        {
            UrlBuilder url = new UrlBuilder(string.Format("{0}embeddedresources.gallatix/image", GetApplicationPathWithTrailingSlash()));
            url.AddParam("f", imageFileName);
            return url.ToString();
        }

        private static string GetApplicationPathWithTrailingSlash()
        {
            string applicationPath = WebUtility.Context.Request.ApplicationPath;
            // The slash is added only when missing, so a root path "/" stays "/" and "/app"
            // becomes "/app/".
            if (applicationPath != null && !applicationPath.EndsWith("/"))
            {
                applicationPath += "/";
            }
            return applicationPath;
        }

       /// <summary>
       /// Points at ImageHandler, which a site maps at "thumbnail.image" under its root.
       /// </summary>
       internal static string CreateThumbnailCachedUrl(NameValueCollection parameters)
        {
            UrlBuilder url = new UrlBuilder(string.Format("{0}thumbnail.image", GetApplicationPathWithTrailingSlash()));
            // Iterating a NameValueCollection yields its keys, so each key is copied with its
            // comma-joined value.
            foreach (var param in parameters)
            {
                string p = param.ToString();
                url.AddParam(p, parameters[p]);
            }
            return url.ToString();
        }

        public static string CreateNonCachedGallaTixUrl(string searchIndexName, string language, string searchBoxSelector, string searchButtonSelector)
        {
            UrlBuilder url = new UrlBuilder(string.Format("{0}noncachedjavascript.gallatix/gallatix", GetApplicationPathWithTrailingSlash()));
            url.AddParam("sn", searchIndexName);
            url.AddParam("bxs", searchBoxSelector);
            url.AddParam("bts", searchButtonSelector);
            url.AddParam("sl", language);
            return url.ToString();
        }

        public static string CreateNonCachedSessionIdUrl(string searchIndexName, string language)
        {
            UrlBuilder url = new UrlBuilder(string.Format("{0}noncachedjavascript.gallatix/sessionid", GetApplicationPathWithTrailingSlash()));
            url.AddParam("sn", searchIndexName);
            url.AddParam("sl", language);
            return url.ToString();
        }

        public static string CreateCachedPageUrl(NameValueCollection parameters)
        {
            UrlBuilder url = new UrlBuilder(string.Format("{0}cachedpage.gallatix", GetApplicationPathWithTrailingSlash()));
            foreach (var param in parameters)
            {
                string p = param.ToString();
                url.AddParam(p, parameters[p]);
            }
            return url.ToString();

        }

        #endregion familiar methods

        #region Simpel moethods to be complete

        internal UrlBuilder ResetPagination()
        {
            RemovePrefixParam("pn");
            return this;
        }

        internal UrlBuilder ResetFacetValues()
        {
            RemovePrefixParam("fv");
            return this;
        }

        internal static bool IsAbsoluteUrl(string url)
        {
            Uri result;
            return Uri.TryCreate(url, UriKind.Absolute, out result);
        }

        internal static string GetWellFormedUrl(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                // A relative uri that is not well formed is resolved against a placeholder host
                // only to get an escaped path and query; the host is then dropped.
                if (!uri.IsWellFormedOriginalString())
                    return new Uri(new Uri("http://t.com"), uri).GetComponents(UriComponents.PathAndQuery, UriFormat.UriEscaped);
                else
                    return uri.OriginalString;
            }
            return uri.AbsoluteUri;
        }

        #endregion
    }
}
