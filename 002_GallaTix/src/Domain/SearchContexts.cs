using System;
using System.Collections.Generic;
using GallaTix.Configuration;
using GallaTix.Extensions;

namespace GallaTix.Domain
{
    /// <summary>
    /// Search contexts.
    /// This class provides access to the contexts configured on site.
    /// </summary>
    public class SearchContexts : IGlobalService, IGallaTixOverridable
    {
        /// <summary>
        /// Keyed by context name; a name maps to at most one context, and Add replaces rather than
        /// duplicates.
        /// </summary>
        private readonly IDictionary<string, SearchContext> _searchContexts = new Dictionary<string, SearchContext>();

        private object _lockItem = new object();
        
        /// <summary>
        /// Gets a search context by name.
        /// </summary>
        /// <param name="name">The name (Key) of the context.</param>
        /// <returns>The search context with the specified name.</returns>
        public SearchContext this[string name] {
            get {
                lock (_lockItem) {
                    if (!SearchContextsItem.ContainsKey(name)) {
                        // A fresh null context is built on each miss, so callers get an expired,
                        // empty context instead of null.
                        return new NullSearchContext();
                    }

                    return SearchContextsItem[name];
                }
            }
        }

        /// <summary>
        /// Marks all search contexts as expired so they will are renewed on the next request.
        /// </summary>
        public void Expire()
        {
            lock (_lockItem)
            foreach (var sc in SearchContextsItem)
            {
                sc.Value.Expired = true;
                // Pushing LastUpdated a year back keeps age-based freshness checks in step with
                // the Expired flag.
                sc.Value.LastUpdated = DateTime.Now.AddYears(-1);
            }
        }

		public void Add(string name, SearchContext searchContext)
		{
		  // Adding an existing name overwrites it, so reloading a context never throws for a
		  // duplicate key.
		  lock (_lockItem)
		  {
		    if (SearchContextsItem.ContainsKey(name))
		    {
		      SearchContextsItem[name] = searchContext;
		      return;
		    }
		    SearchContextsItem.Add(name, searchContext);
		  }
		}

		public IDictionary<string, SearchContext> SearchContextsItem
		{
			get
			{
                // The lock here covers only fetching the reference; the indexer, Add and Expire
                // hold it around their reads and writes on the dictionary.
                lock (_lockItem)
				  return _searchContexts;
			}
		}
    }
}
