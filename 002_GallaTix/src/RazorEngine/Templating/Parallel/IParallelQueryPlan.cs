/*
 * Wraps a source sequence as a PLINQ ParallelQuery for parallel processing.
 */
using System.Collections.Generic;
using System.Linq;

namespace RazorEngine.Templating.Parallel
{
    public interface IParallelQueryPlan<T>
    {
        ParallelQuery<T> CreateQuery(IEnumerable<T> source);
    }
}
