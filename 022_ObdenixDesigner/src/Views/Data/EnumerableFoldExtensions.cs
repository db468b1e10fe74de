using System;
using System.Collections.Generic;

namespace Obdenix.Designer.Views.Data;

internal static class EnumerableFoldExtensions
{
    /// <summary>
    /// Runs the accumulator over the items in order, starting from the seed, and returns the
    /// final accumulated value.
    /// </summary>
    public static TAccumulate Fold<TSource, TAccumulate>(this IEnumerable<TSource> source, Func<TAccumulate, TSource, TAccumulate> func, TAccumulate seed)
    {
        var accumulated = seed;
        foreach (var item in source)
        {
            accumulated = func(accumulated, item);
        }

        return accumulated;
    }
}
