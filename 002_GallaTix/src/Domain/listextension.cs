/*
 * String helpers for sequences. One joins items with commas; the other joins sort orders into
 * query-language text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GallaTix.Domain
{
    internal static class ListExtension
    {
         public static string ToCommaSeparatedList<T>(this IEnumerable<T> list, bool newLineFirst)
         {
             var sb = new StringBuilder();
             var items = new List<T>(list ?? new List<T>());
             if (newLineFirst)
             {
                 sb.AppendLine();
             }
             items.ForEach(x => sb.Append(string.Format("{0},", x)));
             // Strips commas only within the last two characters, which drops the trailing comma:
             // [a, b] gives "a,b," and then "a,b". Null or empty input gives an empty string, or
             // just the line break when newLineFirst is set.
             var start = Math.Max(0, sb.Length - 2);
             sb = sb.Replace(",", string.Empty, start, sb.Length - start);
             return sb.ToString();
         }
        public static string ToQueryLanguage(this IEnumerable<SortOrder> list)
         {
            var sb = new StringBuilder();
            // Each sort order is followed by a space, so the result ends with one, which
            // BuildSortOrder trims.
            list.ToList().ForEach(x => sb.Append(string.Format("{0} ", x.ToQueryLanguage())));
            return sb.ToString();
         }
    }
}
