/*
 * Flattens a tree into one sequence, level by level: first the given items, then all their
 * children, then the grandchildren, until a level is empty. EmptyIfNull lets a selector return
 * null for a leaf.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer.Controls
{
    public static class IEnumerableExtensions
    {
        public static IEnumerable<T> SelectManyRecursive<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> selector)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            // Each call yields the current level and then recurses on the joined children of every
            // item in it. For A with children B and C, where B has child D, the result is A, B, C,
            // D.
            return source.Any()
                ? source.Concat(source.SelectMany(i => selector(i).EmptyIfNull()).SelectManyRecursive(selector))
                : source;
        }

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }
    }
}
