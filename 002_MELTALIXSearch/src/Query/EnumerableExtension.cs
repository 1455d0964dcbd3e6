/*
 * Lazily groups a sequence into arrays of at most size elements, yielding each full array as soon
 * as it fills and a trimmed copy of the last partial one.
 */
using System.Collections.Generic;
using System.Linq;

namespace MELTALIX.Search.Query
{
    /// <summary>
    /// Splits a sequence into batches of the given size
    /// </summary>
    internal static class EnumerableExtension
    {
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int size)
        {
            T[] batch = null;
            int count = 0;
            foreach (T current in source)
            {
                if (batch == null)
                {
                    batch = new T[size];
                }
                batch[count++] = current;
                if (count == size)
                {
                    yield return batch;
                    batch = null;
                    count = 0;
                }
            }
            if (batch != null && count > 0)
            {
                // For seven items and size 3 this yields [1,2,3], [4,5,6] and then [7]; an empty
                // source yields nothing.
                yield return batch.Take(count).ToArray();
            }
        }
    }
}
