using System;
using System.Collections.Generic;
using System.Linq;
using GallaTix.Configuration;
using GallaTix.Extensions;

namespace GallaTix.Domain
{
    /// <summary>
    /// A search context.
    /// </summary>
    public class SearchContext
    {
        /// <summary>
        /// Gets last time context was updated
        /// </summary>
        public DateTime LastUpdated { get; internal set; }
        
        /// <summary>
        /// Collection of Sort Orders for building sorting controls
        /// </summary>
        public IEnumerable<SortOrder> SortOrders { get; internal set; }

        /// <summary>
        /// Release date of the oldest indexed item
        /// </summary>
        public DateTime DateOfOldestIndexedItem { get; internal set; }

        /// <summary>
        /// Collection of facets.
        /// </summary>
        public List<Facet> Facets { get; internal set; }
		
		internal SearchContext()
		{
            // A new context starts with an empty facet list, so lookups never meet a null list
            // before facets are loaded.
            Facets = new List<Facet>();
		}

        internal virtual bool Expired { get; set; }
		
        /// <summary>
        /// Gets a facet.
        /// </summary>
        /// <param name="key">The unique key for this facet</param>
        /// <returns>The facet with the specified key.</returns>
        public Facet GetFacetByKey(string key)
        {
            // Matching is ordinal and case sensitive; null is returned when no facet has the key,
            // and a facet with a null Key throws here.
            return Facets.FirstOrDefault(f => f.Key.Equals(key));
        }

        /// <summary>
        /// Gets a facet value.
        /// </summary>
        /// <param name="facetKey">Key of the facet.</param>
        /// <param name="facetValueKey">Key of the facet value.</param>
        /// <returns>The facet value that has the specified key.</returns>
        public FacetValue GetFacetValueByKey(string facetKey, string facetValueKey)
        {
            var facet = GetFacetByKey(facetKey);
            // An unknown facet key yields null rather than throwing, so callers check one result
            // for both missing cases.
            if (facet == null) return null;
            return facet.Values.FirstOrDefault(f => f.Key.Equals(facetValueKey));
        }
		
		internal FacetValue GetFacetValueById(int id)
        {
            // Searches the flattened values of every facet, so Id must be unique across facets or
            // the first match wins.
            return Facet.GetAllFacetValues(Facets).FirstOrDefault(f => f.Id == id);
        }
    }

    /// <summary>
    /// Can be returned when a SearchContext cannot be found by key.
    /// </summary>
    internal class NullSearchContext : SearchContext
    {
        /// <summary>
        /// A null context always reports itself as expired, so a lookup miss is treated like stale
        /// data and gets reloaded.
        /// </summary>
        internal override bool Expired
        {
            get { return true; }
            // The setter is ignored by the getter; writing false still leaves this context
            // expired.
            set { base.Expired = value; }
        }
    }
}
