/*
 * Compares objects by a key the selector extracts, so hash-based collections treat items with
 * equal keys as duplicates; two null keys are equal, one null key is not.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.Common.Core
{
    public class GenericEqualityComparer<T> : IEqualityComparer<T> where T : class
    {
        private Func<T, object> _selectionFunction { get; set; }

        public GenericEqualityComparer(Func<T, object> selectionFunction)
        {
            _selectionFunction = selectionFunction;
        }

        public bool Equals(T x, T y)
        {
            var xObj = _selectionFunction(x);
            var yObj = _selectionFunction(y);

            if(xObj == null && yObj == null)
            {
                return true;
            }

            if(xObj == null || yObj == null)
            {
                return false;
            }

            return xObj.Equals(yObj);
        }

        public int GetHashCode(T obj)
        {
            // A null key hashes to double.NaN's hash code, a fixed value, so all null-key items
            // share one hash as Equals requires.
            return _selectionFunction(obj)?.GetHashCode() ?? double.NaN.GetHashCode();
        }
    }
}
