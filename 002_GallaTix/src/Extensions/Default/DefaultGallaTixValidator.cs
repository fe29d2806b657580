/*
 * Checks request objects before they reach the web service, throwing ArgumentNullException or
 * ArgumentOutOfRangeException on failure. Only the search and popular-queries overloads check
 * anything; the others accept any input. The private sort helpers match requested sort fields
 * against the sort orders available in a context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GallaTix.Domain;

namespace GallaTix.Extensions.Default
{
    public class DefaultGallaTixValidator : IGallaTixValidator, IGallaTixOverridable
    {
        #region IGallaTixValidator Members

        /// <summary>
        /// Virtual so a subclass can add checks; the context argument is not read here.
        /// </summary>
        public virtual void Validate(SearchRequest searchRequest, SearchContext searchContext)
        {
            if (searchRequest == null)
            {
                throw new ArgumentNullException("searchRequest");
            }
        }

        public virtual void Validate(ClickRegistrationRequest clickRegistrationRequest)
        {
        }

        public void Validate(string queryText, string uiLanguage)
        {
        }

        public void Validate(CachedPageRequest cachedPageRequest)
        {
        }

        public void Validate(PopularQueriesRequest popularQueriesRequest)
        {
            // Checks run in order and the first failure throws, so a null request never reaches
            // the property checks.
            if (popularQueriesRequest == null)
            {
                throw new ArgumentNullException("popularQueriesRequest");
            }
            // Zero and negative counts both fail; 1 is the smallest accepted value.
            if (!(popularQueriesRequest.NumberOfQueries > 0))
            {
                throw new ArgumentOutOfRangeException("NumberOfQueries should be larger than 0");
            }
            if (String.IsNullOrEmpty(popularQueriesRequest.Language))
            {
                throw new ArgumentOutOfRangeException("Language should be set to valid language");
            }
            // The comparison is ordinal and case-sensitive, so "TopQueries" fails.
            if (!popularQueriesRequest.StatisticsType.Equals("topQueries"))
            {
                throw new ArgumentOutOfRangeException("StatisticsType should be set to \"topQueries\"");
            }
        }
        #endregion

        private void ValidateSorting(IEnumerable<SortOrder> sortOrders, IEnumerable<SortOrder> availableSortingTypes)
        {
            // A null or empty list of sort orders passes without looking at the available types.
            if (sortOrders == null || sortOrders.Count() == 0)
                return;

            foreach (var sortOrder in sortOrders)
            {
                if (!ContainsSortOrderField(availableSortingTypes, sortOrder.Field))
                {
                    throw new ArgumentException(string.Format("SortOrder attribute: {0} is not valid, because the sort order does not exist in the Searchcontext collection of sort orders. Add the sort order to the search context.", sortOrder.Field));
                }
            }
        }

        private bool ContainsSortOrderField(IEnumerable<SortOrder> sortOrders, string field)
        {
            foreach (SortOrder available in sortOrders)
            {
                // Matching ignores case under the invariant culture, so a requested "title" is
                // accepted when "Title" is available.
                if (available.Field.Equals(field, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
