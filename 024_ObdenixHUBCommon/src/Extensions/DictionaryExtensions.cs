/*
 * Splits a dictionary of keyed lists into dictionaries of at most batchSize keys each, keeping
 * every list whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.HUB.Common.Extensions;

public static class DictionaryExtensions
{
    public static List<Dictionary<TKey, List<TValue>>> Batch<TKey, TValue>(
        this Dictionary<TKey, List<TValue>> rows,
        int batchSize
    )
    {
        if (batchSize <= 0)
            throw new ArgumentException("batchSize must be greater than zero.");

        // Five keys with batchSize 2 give index groups 0,0,1,1,2, so batches of 2, 2 and 1 keys.
        return rows
            .Select((value, index) => new { value, index })
            .GroupBy(x => x.index / batchSize)
            .Select(g => g.ToDictionary(x => x.value.Key, x => x.value.Value))
            .ToList();
    }
}
