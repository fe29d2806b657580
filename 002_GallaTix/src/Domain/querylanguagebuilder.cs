/*
 * Builds the final query text: the user's query first, then the sort orders, then any static query
 * as a "hidden:" term.
 */
using System.Collections.Generic;
using System.Linq;


namespace GallaTix.Domain
{
    public class QueryLanguageBuilder
    {
        public string BuildQuery(IEnumerable<SortOrder> sortOrders, string staticQuery, string query)
        {
            sortOrders = sortOrders ?? new List<SortOrder>();
            // For example, query "cat", no sort orders and static query "x" give "cat  hidden:x".
            // CleanUpQuery then turns the double space into one.
            var q = string.Format("{2} {0} {1}", BuildSortOrder(sortOrders), BuildHiddenQueryExtension(staticQuery), query);
            q = CleanUpQuery(q);
            return q;
        }

        private static string BuildHiddenQueryExtension(string staticQuery)
        {
            var result = string.Empty;
            if (!string.IsNullOrEmpty(staticQuery))
            {
                result = string.Format("hidden:{0}", staticQuery);
            }

            return result;
        }

        private static string BuildSortOrder(IEnumerable<SortOrder> sortOrders)
        {
            var result = string.Empty;
            if (sortOrders.Count() > 0)
            {
                result = string.Format("{0}", sortOrders.ToQueryLanguage());
            }

            return result.TrimEnd();
        }

        private static string CleanUpQuery(string query)
        {
            // Text made only of spaces becomes empty, as when there is no query, no sort order and
            // no static query. Otherwise each pair of spaces becomes one, in a single pass.
            if (query.Trim().Length == 0)
                return string.Empty;
            return query.Replace("  ", " ");
        }
    }
}
