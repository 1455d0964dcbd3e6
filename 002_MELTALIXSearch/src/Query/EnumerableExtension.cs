using System.Collections.Generic;
using System.Linq;

namespace MELTALIX.Search.Query
{
    /// <summary>
    /// Batch process for the enum value
    /// </summary>
    internal static class EnumerableExtension
    {
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> enumerator, int size)
        {
            T[] s = null;
            int i = 0;
            foreach (T current in enumerator)
            {
                if (s == null)
                {
                    s = new T[size];
                }
                s[i++] = current;
                if (i == size)
                {
                    yield return s;
                    s = null;
                    i = 0;
                }
            }
            if (s != null && i > 0)
            {
                yield return s.Take(i).ToArray();
            }
        }
    }
}
