using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ERPConnect.XtractQL
{
    /// <summary>
    /// The variables of an XQL run: values a caller sets before Execute and the results the
    /// statements store (for example under RETVAL). Names compare without regard to case;
    /// enumerating gives the names.
    /// </summary>
    public class XQLData : IEnumerable<string>
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string key]
        {
            get => _values.TryGetValue(key, out var value) ? value : null;
            set => _values[key] = value;
        }

        public string[] AllKeys => _values.Keys.ToArray();

        public int Count => _values.Count;

        public void Add(string key, object value) => _values.Add(key, value);

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public bool Remove(string key) => _values.Remove(key);

        public void Clear() => _values.Clear();

        public IEnumerator<string> GetEnumerator() => _values.Keys.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
