/*
 * A list of named items that can also be looked up by name. Neither lookup throws for a missing
 * entry: when T is SearchResult it returns a NullResult, otherwise null.
 */
using System;
using System.Collections.Generic;

namespace GallaTix.Domain
{
    public class NamedList<T> : List<T> where T : class, INamed, new()
    {
        internal NamedList() { }

        internal NamedList(IEnumerable<T> list)
        {
            AddRange(list);
        }

        public T this[string name]
        {
            get
            {
                // Finds the first item whose Name equals the key. When nothing matches, a fresh T
                // is built only to test its type.
                var namedResult = Find(x => x.Name == name);
                if(namedResult!=null) return namedResult;
                var result = new T();
                if (result.GetType().IsAssignableFrom(typeof (SearchResult)))
                    return new NullResult() as T;
                return null;
            }
        }

        public new T this[int index]
        {
            get
            {
                T result = null;

                try
                {
                    // An index outside 0..Count-1 is caught here and treated like a missing item.
                    // A stored null element gets the same fallback.
                    result = base[index];    
                }
                catch (ArgumentOutOfRangeException)
                { }
                var emptyResult = new T();

                if (result != null) return result;
                if (emptyResult.GetType().IsAssignableFrom(typeof (SearchResult)))
                    return new NullResult() as T;
                return null;
            }
        }
    }
}
