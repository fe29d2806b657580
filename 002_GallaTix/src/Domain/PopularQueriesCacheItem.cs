/*
 * Holds one cached popular-query entry: the list, its language, the count requested when it was
 * stored, and the time it was stored. DefaultPopularQueriesCache compares NumberOfQueries and
 * LastUpdated to decide whether the entry is stale.
 */
using System;
using System.Collections.Generic;

namespace GallaTix.Domain
{
    public class PopularQueriesCacheItem
    {
        public PopularQueriesCacheItem(string language, int numberOfQueries, DateTime lastUpdated, List<string> queries)
        {
            Language = language;
            LastUpdated = lastUpdated;
            Queries = queries;
            NumberOfQueries = numberOfQueries;
        }

        public string Language { get; set; }
        public DateTime LastUpdated { get; set; }
        public List<string> Queries { get; set; }
        public int NumberOfQueries { get; set; }
    }
}
