/*
 * Copies a sequence of ObjectElement items, in order, into a new ObjectElementCollection.
 */
using System.Collections.Generic;

namespace Obdenix.Runtime;

public static class EnumerableExtensions
{
	public static ObjectElementCollection ToObjectElementCollection(this IEnumerable<ObjectElement> source)
	{
		if (source == null)
		{
			// A null source gives null, not an empty collection.
			return null;
		}

		var collection = new ObjectElementCollection();
		foreach (var item in source)
		{
			collection.Add(item);
		}

		return collection;
	}
}
