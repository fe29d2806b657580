/*
 * Wraps the list of popular query strings returned for a request.
 */
using System.Collections.Generic;

namespace GallaTix.Domain
{
    public class PopularQueriesResult
    {
        public List<string> Results { get; set; }
    }
}
