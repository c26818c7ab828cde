/*
 * Copies a sequence into a new list, or returns null for a null source. CloneList shares the same
 * element references; DeepClone stores each element's Clone result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveNex.Framework.Extensions
{
    internal static class ListExtensions
    {
        internal static List<T> CloneList<T>(this IEnumerable<T> theList)
        {
            if (theList == null)
                return null;
            var ret = new List<T>();
            ret.AddRange(theList);
            return ret;
        }

        internal static List<T> DeepClone<T>(this IEnumerable<T> theList)
            where T : class, ICloneable
        {
            if (theList == null)
                return null;
            var ret = new List<T>();
            // An element whose Clone result is not a T is stored as null by the as cast.
            ret.AddRange((theList.Select(itm => itm.Clone() as T)));
            return ret;
        }
    }
}
