using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.Utility
{
    public static class EnumerableUtility
    {
        /// <summary>The items as a list; an empty list where there are none.</summary>
        public static List<T> ToSafetyList<T>(this IEnumerable<T> source)
        {
            return source?.ToList() ?? new List<T>();
        }
    }
}
