/*
 * Merges several lists of query refinements or spelling suggestions into one list without
 * duplicates, sorted by Weight from lowest to highest. Refinements are then cut to a maximum
 * count.
 */
using System.Collections.Generic;
using System.Linq;


namespace GallaTix.Domain
{
    internal static class Aggregator
    {
        public static IEnumerable<QueryRefinement> QueryRefinements(
            List<IEnumerable<QueryRefinement>> queryRefinements, int maxOfQueryRefinement)
        {
            var refinements = Aggregate(queryRefinements);
            if (refinements.Count() <= maxOfQueryRefinement)
                return refinements;

            // Keeps the lowest-weight entries: weights 3, 1, 2 with a maximum of 2 give 1 and 2.
            return refinements.Take(maxOfQueryRefinement);
        }

        public static IEnumerable<SpellingSuggestion> SpellingSuggestions(List<IEnumerable<SpellingSuggestion>> spellingSuggestions)
        {
            return Aggregate(spellingSuggestions);
        }

        private static IEnumerable<T> Aggregate<T>(IEnumerable<IEnumerable<T>> list) 
            where T: class, IWeightable, IEqualityComparer<T>, new()
        {
            var result = new List<T>();

            // Null and empty inner lists are skipped.
            list.Where(l => l != null && l.Count() > 0).ToList().ForEach(q => result.AddRange(q.ToList()));

            // A new T serves as the equality comparer, so T's own Equals and GetHashCode decide
            // what counts as a duplicate.
            return result.Distinct(new T()).OrderBy(x => x.Weight).ToList();
        }
    }
}
