namespace GallaTix.UI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    using GallaTix.Common;
    using GallaTix.Domain;

    public class UrlParameterParser : IUrlParameterParser
    {
        /// <summary>
        /// Creates a new SearchRequest from a HttpRequest.
        /// </summary>
        /// <param name="searchContext">The SearchContext.</param>
        /// <returns>A new SearchRequest.</returns>
        public static SearchRequest CreateRequest(SearchContext searchContext)
        {
            return CreateRequest(searchContext, string.Empty);
        }
        
        /// <summary>
        /// Creates a new SearchRequest from a HttpRequest.
        /// </summary>
        /// <param name="searchContext"> The SearchContext.</param>
        /// <param name="searchRequestName"> The name of the UrlParameterParser.</param>
        /// <returns> A new SearchRequest.</returns>
        public static SearchRequest CreateRequest(SearchContext searchContext, string searchRequestName)
        {
            var request = new SearchRequest(searchRequestName);
            var urlParser = new UrlParameterParser(searchContext);
            urlParser.UpdateRequest(request);
            return request;
        }

        private readonly NameValueCollection parameters;
        private readonly SearchContext searchContext;

        public UrlParameterParser(SearchContext searchContext, NameValueCollection parameters)
        {
            this.searchContext = searchContext;
            this.parameters = parameters;
        }

        /// <summary>
        /// Reads the current HTTP request's parameters, so this constructor needs a live web
        /// context.
        /// </summary>
        public UrlParameterParser(SearchContext searchContext)
            : this(searchContext, WebUtility.Context.Request.Params)
        {
        }

        public string UserQuery
        {
            get
            {
                return this.parameters["query"] ?? string.Empty;
            }
        }

        /// <summary>
        /// Sets the properties on <see cref="SearchRequest"/> <paramref name="request"/> 
        /// derived from the NameValueCollection
        /// </summary>
        /// <param name="request">The request to be populated with proeprties.</param>
        public void UpdateRequest(SearchRequest request)
        {
            // Null keys in the collection are skipped, since the comparisons below call methods on
            // the key.
            var parametersKeys = from string key in this.parameters.AllKeys where key != null select key;
            foreach (var key in parametersKeys)
            {
                var parameterValue = this.parameters[key];
                // Prefixed keys are the request name followed by a code, such as "fv" for facet
                // values. With an empty name the codes match bare keys.
                if (MatchesPrefixedKey(key, request, "fv"))
                {
                    this.UpdateFacetValues(parameterValue, request);
                }
                else if (MatchesPrefixedKey(key, request, "nh"))
                {
                    this.UpdateNumberOfHits(parameterValue, request);
                }
                else if (MatchesPrefixedKey(key, request, "pn"))
                {
                    this.UpdatePaginationNumber(parameterValue, request);
                }
                else if (MatchesPrefixedKey(key, request, "so"))
                {
                    this.UpdateSortOrders(parameterValue, request);
                }
                else if (MatchesPrefixedKey(key, request, "st"))
                {
                    this.UpdateUseStemming(parameterValue, request);
                }
                else if (key.Equals("ss"))
                {
                    // spelling suggestion.
                    request.QueryIsSpellingSuggestion = ParameterConv.GetBool(parameterValue, request.QueryIsSpellingSuggestion);
                }
                else if (!string.IsNullOrEmpty(request.Name) && key.StartsWith(request.Name))
                {
                    this.HandleExtendedPrefixedParam(request, key, parameterValue);
                }
                else if (key.Equals("sl"))
                {
                    // ignore
                }
                else
                {
                    this.HandleExtendedParam(request, key, parameterValue);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the request name plus the code.
        /// </summary>
        private static bool MatchesPrefixedKey(string key, SearchRequest request, string paramName)
        {
            return key.Equals(request.Name + paramName);
        }
                
        /// <summary>
        /// Updates <see cref="SearchRequest.EnableStemming"/> if value is set.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="request">The request to be changed.</param>
        protected virtual void UpdateUseStemming(string value, SearchRequest request)
        {
            // Stemming is changed only when the request already has a value, so a missing setting
            // is never set from the URL.
            if (request.EnableStemming != null)
            {
                request.EnableStemming = ParameterConv.GetBool(value, request.EnableStemming.Value);
            }
        }

        /// <summary>
        /// Updates <see cref="SearchRequest.SortOrders"/> if value is set.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="request">The request to be changed.</param>
        protected virtual void UpdateSortOrders(string value, SearchRequest request)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var sortOrders = new List<SortOrder>();
                // Each item must be "field_direction", for example "date_Descending". Items
                // without an underscore or with an unknown direction are left out; without a
                // valid item the request keeps its sort orders.
                value.Split(',').Where(v => v.Split('_').Length > 1 && Enum.TryParse<SortDirection>(v.Split('_')[1], true, out _)).ToList().ForEach(v => sortOrders.Add(new SortOrder(v.Split('_')[0], EnumHelper.Parse<SortDirection>(v.Split('_')[1]))));

                if (sortOrders.Any())
                    request.SortOrders = sortOrders;
            }

            // Runs even with an empty value, so existing sort orders also get BuiltIn copied from
            // the context's matching field, compared case-insensitively.
            request.SortOrders.ForEach(x =>
                {
                    var builtSortOrder = searchContext.SortOrders.FirstOrDefault(y => y.Field.ToLower().Equals(x.Field.ToLower()));
                    if (builtSortOrder != null)
                    {
                        x.BuiltIn = builtSortOrder.BuiltIn;
                    }
                }); 
        }

        /// <summary>
        /// Updates <see cref="SearchRequest.PageNumber"/> if value is set.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="request">The request to be changed.</param>
        protected virtual void UpdatePaginationNumber(string value, SearchRequest request)
        {
            // A null page number falls back to 0 when the value can't be parsed.
            request.PageNumber = ParameterConv.GetInt(value, request.PageNumber ?? 0);
        }

        /// <summary>
        /// Updates <see cref="SearchRequest.NumberOfHitsPerPage"/> if value is set.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="request">The request to be changed.</param>
        protected virtual void UpdateNumberOfHits(string value, SearchRequest request)
        {
            request.NumberOfHitsPerPage = ParameterConv.GetInt(value, request.NumberOfHitsPerPage ?? 0);
        }

        /// <summary>
        /// Updates <see cref="SearchRequest.FacetValues"/> if value is set.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="request">The request to be changed.</param>
        protected virtual void UpdateFacetValues(string value, SearchRequest request)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // New facet values are added to the existing ones, so repeated ids can add
                // duplicates.
                var newFacetValues = request.FacetValues.ToList();
                foreach (var fv in value.Split(','))
                {
                    try
                    {
                        // Ids that are not valid integers are skipped silently, as are ids the
                        // context does not know.
                        var id = int.Parse(fv);
                        var facetValue = this.searchContext.GetFacetValueById(id);
                        if (facetValue != null)
                        {
                            newFacetValues.Add(facetValue);
                        }
                    }
                    catch (ArgumentNullException)
                    {
                    }
                    catch (FormatException)
                    {
                    }
                    catch (OverflowException)
                    {
                    }
                }

                request.FacetValues = newFacetValues;
            }
        }

        /// <summary>
        /// Allows for other prefixed parameters (e.g. {prefix}_st) to be handled.
        /// </summary>
        /// <param name="request">The SearchRequest.</param>
        /// <param name="key">The parameter key.</param>
        /// <param name="value">The parameter value.</param>
        protected virtual void HandleExtendedPrefixedParam(SearchRequest request, string key, string value)
        {
        }

        /// <summary>
        /// Allows for "any" parameter to be handled.
        /// </summary>
        /// <param name="request">The SearchRequest.</param>
        /// <param name="key">The parameter key.</param>
        /// <param name="value">The parameter value.</param>
        protected virtual void HandleExtendedParam(SearchRequest request, string key, string value)
        {
        }
    }
}
