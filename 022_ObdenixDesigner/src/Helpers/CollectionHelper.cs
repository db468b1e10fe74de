using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer.Helpers;

internal static class CollectionHelper
{
    /// <summary>
    /// If the value is not an object or a list of objects returns a list with the value in it.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="collectionWithValue"></param>
    /// <returns>True if the returned list should be used otherwise false and use the original object</returns>
    
    public static bool CreateCollectionIfNeeded(object value, out object collectionWithValue)
    {
        // Create a list with object in it, this list should we used in the dictionary to be able to sort elements left and right
        if (value != null && value is not IEnumerable)
        {
            // Its a object
            var objectType = value.GetType();
            // A string is IEnumerable and so is never wrapped, and a null value is never wrapped
            // either. Any other single object becomes a one-item List<T> whose T is the value's
            // runtime type, not object.
            var collectionObject = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(objectType))!;
            collectionObject.Add(value);
            collectionWithValue = collectionObject;
            return true;
        }

        // The caller should keep using the original value when this returns false.
        collectionWithValue = null;
        return false;
    }

    /// <summary>
    /// Returns the number of elements in a list
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static int GetCount(object value)
    {
        if (value == null)
        {
            return 0;
        }

        // ICollection gives the count directly, without enumerating.
        if (value is ICollection collection)
        {
            return collection.Count;
        }

        if (value is IEnumerable enumerable)
        {
            // A plain IEnumerable is walked once here to count it, so a lazy sequence runs its
            // source.
            return enumerable.Cast<object>().Count(); // Count() aus System.Linq
        }

        return 0;
    }

    /// <summary>
    /// Returns the item our of a list at a specific position
    /// </summary>
    /// <param name="value"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    public static object GetItem(object value, int index)
    {
        if (value == null)
        {
            return null;
        }

        if (value is IList list)
        {
            // An index outside the list falls through to null instead of throwing.
            if (index >= 0 && index < list.Count)
            {
                return list[index];
            }
        }
        else if (value is IEnumerable enumerable)
        {
            var enumerableCast = enumerable.Cast<object>();
            // A non-list sequence is enumerated twice, once to count it and once to copy it. A
            // source that yields different items each time can therefore return an inconsistent
            // item.
            int count = enumerableCast.Count();
            if (index >= 0 && index < count)
            {
                return enumerableCast.ToArray()[index];// Convert to an array kinda hacky but works
            }
        }

        return null; // No valid item found
    }

    public static object GetItem(object value, double index)
    {
        try
        {
            if (value != null)
            {
                // Convert.ToInt32 rounds to the nearest even number, so 2.5 gives 2 and 3.5 gives
                // 4. NaN or an out-of-range value throws, and the catch turns that into null.
                return GetItem(value, Convert.ToInt32(index));
            }
        }
        catch
        {
        }

        return null;
    }

    public static bool IsGenericList(object value)
    {
        var type = value?.GetType();

        // Only a closed List<T> counts as a generic list. A subclass of List<T> and other generic
        // collections return false.
        if (type is { GenericTypeArguments.Length: > 0 })
        {
            if (type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return true;
            }
        }

        return false;
    }
}
