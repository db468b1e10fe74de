/*
 * Provides one shared non-generic enumerator over no items. MoveNext always returns false, Reset
 * does nothing, and Current always throws InvalidOperationException.
 */
using System;
using System.Collections;

namespace Obdenix.BuildingBlocks
{
    public class EmptyEnumerator : IEnumerator
    {
        private static IEnumerator _instance;

        public object Current => throw new InvalidOperationException();

        /// <summary>
        /// Created on first access; the private constructor makes this the only way to obtain one.
        /// </summary>
        public static IEnumerator Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EmptyEnumerator();
                }

                return _instance;
            }
        }

        private EmptyEnumerator()
        {
        }

        public bool MoveNext()
        {
            return false;
        }

        public void Reset()
        {
        }
    }
}
