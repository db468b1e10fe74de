/*
 * Maps names to other names with lenient rules: reading a missing name returns null instead of
 * throwing, and adding an existing name overwrites it.
 */
using System.Collections;
using System.Collections.Generic;

namespace Obdenix.BuildingBlocks
{
    public class StringMap : IEnumerable<KeyValuePair<string, string>>
    {
        private Dictionary<string, string> _stringMap;

        /// <summary>
        /// name must not be null, since Dictionary.TryGetValue rejects a null key.
        /// </summary>
        public string this[string name] //get stringmap value
        {
            get
            {
                if (!_stringMap.TryGetValue(name, out var alias))
                {
                    return null;
                }

                return alias;
            }
        }

        public StringMap()
        {
            _stringMap = new Dictionary<string, string>();
        }

        public void Clear()
        {
            _stringMap.Clear();
        }

        /// <summary>
        /// A null name is ignored and a repeated name keeps the last value. Add("a","x") followed
        /// by Add("a","y") leaves this["a"] as "y".
        /// </summary>
        public void Add(string name, string mappedName)
        {
            if (name != null)
            {
                if (_stringMap.ContainsKey(name))
                {
                    _stringMap[name] = mappedName;
                }
                else
                {
                    _stringMap.Add(name, mappedName);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _stringMap.GetEnumerator();
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _stringMap.GetEnumerator();
        }
    }
}
