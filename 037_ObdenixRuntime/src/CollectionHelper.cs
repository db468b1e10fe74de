/*
 * Helpers that let callers treat any object as a collection. A single value that is not enumerable
 * can be wrapped into a one-element typed list. Counts and indexed items are read through
 * ICollection, IList or plain IEnumerable. They fall back to zero or null instead of throwing.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace Obdenix.Runtime
{
    public static class CollectionHelper
    {
        /// <summary>
        /// Returns true only when a wrapper was built; null and anything enumerable, strings
        /// included, are left alone and yield false with a null out value.
        /// </summary>
        public static bool CreateCollectionIfNeeded(object value, out object collectionWithValue)
        {
            if (value != null && !(value is IEnumerable))
            {
                var valueType = value.GetType();
                // The list is List<T> of the runtime type, so an int 5 becomes a List<int> holding
                // 5 rather than a List<object>.
                var valueList = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(valueType));
                valueList.Add(value);
                collectionWithValue = valueList;
                return true;
            }

            collectionWithValue = null;
            return false;
        }

        public static int GetCount(object value)
        {
            if (value != null)
            {
                // ICollection gives the count without enumerating; other enumerables are walked in
                // full, so a string counts its characters and a lazy sequence is evaluated.
                var iColl = value as ICollection;
                if (iColl != null)
                {
                    return iColl.Count;
                }

                var iEnum = value as IEnumerable;
                if (iEnum != null)
                {
                    return iEnum.Cast<object>().Count();
                }
            }

            return 0;
        }

        public static object GetItem(object value, int index)
        {
            if (value != null)
            {
                var iList = value as IList;
                if (iList != null)
                {
                    // An out-of-range index gives null, which a caller cannot tell apart from a
                    // stored null item.
                    if (index >= 0 && index < iList.Count)
                    {
                        return iList[index];
                    }
                }
                else
                {
                    var iEnum = value as IEnumerable;
                    if (iEnum != null)
                    {
                        // A non-list enumerable is enumerated twice, once to count and once to
                        // copy into an array.
                        var inum = iEnum.Cast<object>();
                        var count = inum.Count();
                        if (index >= 0 && index < count)
                        {
                            object[] arr = inum.ToArray();
                            return arr[index];
                        }
                    }
                }
            }

            return null;
        }

        public static object GetItem(object value, double index)
        {
            try
            {
                if (value != null)
                {
                    // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5
                    // reads item 2 and 3.5 reads item 4; NaN or out-of-range doubles throw and end
                    // in null through the catch.
                    return GetItem(value, Convert.ToInt32(index));
                }
            }
            catch { }

            return null;
        }


        public static bool IsGenericList(object value)
        {
            var type = value?.GetType();
            if (type != null && type.GenericTypeArguments?.Length > 0)
            {
                // Only an exact List<T> matches; other generic types and arrays give false.
                return type.GetGenericTypeDefinition() == typeof(List<>);
            }

            return false;
        }
    }
}
