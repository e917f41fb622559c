/*
 * Reports whether a sequence has no elements by counting all of them through LINQ.
 */
using System.Collections.Generic;
using System.Linq;

namespace Tools
{
    public static class EnumerableExtension
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return source.Count() == 0;
        }
    }
}
