/*
 * Pairs a term with a query and carries a weight; as its own equality comparer, it treats
 * refinements with equal Term as equal and hashes them by Term.
 */
using System.Collections.Generic;

namespace GallaTix.Domain
{
    public class QueryRefinement : IEqualityComparer<QueryRefinement>, IWeightable
    {
        /// <summary>
        /// The weight is implemented explicitly, so it can only be set through an IWeightable cast.
        /// </summary>
        public QueryRefinement(int weight)
        {
            ((IWeightable)this).Weight = weight;
        }

        public QueryRefinement()
        {

        }

        public string Term { get; internal set; }

        public string Query { get; internal set; }

        int IWeightable.Weight { get; set; }

        public bool Equals(QueryRefinement x, QueryRefinement y)
        {
            return x.Term == y.Term;
        }

        public int GetHashCode(QueryRefinement obj)
        {
            return obj.Term.GetHashCode();
        }
    }
}
