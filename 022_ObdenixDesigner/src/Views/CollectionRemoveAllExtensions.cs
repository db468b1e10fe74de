using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer.Core;

internal static class CollectionRemoveAllExtensions
{
    /// <summary>
    /// Removes every item that matches the predicate (as <see cref="List{T}.RemoveAll"/> does for
    /// lists) and returns how many were removed. The matches are collected first, so the
    /// collection may raise its change events as each one goes.
    /// </summary>
    public static int RemoveAll<T>(this ICollection<T> collection, Func<T, bool> match)
    {
        var toRemove = collection.Where(match).ToList();
        foreach (var item in toRemove)
        {
            collection.Remove(item);
        }

        return toRemove.Count;
    }
}
