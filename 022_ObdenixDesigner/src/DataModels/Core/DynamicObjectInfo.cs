/*
 * Keeps a dynamic property bag keyed by lowercased names, filled by dynamic member assignment or
 * from a JSON object. Values are read back through dynamic access or the typed getters. Every key
 * is lowercased on both write and read, which makes lookups case-insensitive.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Obdenix.Designer.DataModels.Core
{
    public class DynamicObjectInfo : DynamicObject
    {
        private readonly Dictionary<string, object?> _dictionary = new Dictionary<string, object?>();

        public int Count => _dictionary.Count;
        
        /// <summary>
        /// Always reports success, so reading an unset member yields null instead of throwing a
        /// binder exception.
        /// </summary>
        public override bool TryGetMember (GetMemberBinder binder, out object? result) {
            var name = binder.Name.ToLower();
            _dictionary.TryGetValue(name, out result);
            return true;
        }

        public override bool TrySetMember (SetMemberBinder binder, object? value) {
            _dictionary[binder.Name.ToLower()] = value;    
            return true;
        }

        /// <summary>
        /// Blank text and JSON that is not an object both give an empty bag. Plain values are
        /// unwrapped to CLR values, while nested objects and arrays stay as JTokens. When names
        /// differ only in case, they overwrite each other and the last one is kept.
        /// </summary>
        public static DynamicObjectInfo FromJson(string json)
        {
            DynamicObjectInfo ret = new DynamicObjectInfo();

            if (string.IsNullOrWhiteSpace(json))
            {
                return ret;
            }

            JObject? o = JToken.Parse(json) as JObject;
            if (null == o)
            {
                return ret;
            }

            foreach (var prop in o.Properties())
            {
                ret._dictionary[prop.Name.ToLower()] = prop.Value is JValue jv ? jv.Value : prop.Value;
            }

            return ret;
        }

        public object? GetValue(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            
            _dictionary.TryGetValue(name.ToLower(), out object? v);
            return v;
        }

        public string? GetString(string name)
        {
            object? v = GetValue(name);
            if (null == v)
            {
                return null;
            }
            // Non-strings are formatted with the invariant culture, so a double 1.5 gives "1.5".
            return v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public bool GetBoolean(string name)
        {
            var o = GetValue(name);
            if (o is bool val)
            {
                return val;
            }

            bool b;
            // A missing value, or text that does not parse as true, gives false.
            return Boolean.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), out b) && b;

        }

        /// <summary>
        /// Returns null when the key is absent; a value that is present but does not parse, such as
        /// "abc" or 2.5, gives 0. Unlike GetValue, name must not be null.
        /// </summary>
        public int? TryGetInt32(string name) {
            if (_dictionary.TryGetValue(name.ToLower(), out var i)) {
                Int32.TryParse(i != null ? i.ToString() : null, out int j);
                return j;
            }

            return null;
        }
    }
}
