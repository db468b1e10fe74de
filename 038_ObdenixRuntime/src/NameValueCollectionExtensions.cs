/*
 * String helpers for NameValueCollection: a null-tolerant lookup, an insert-if-absent, rendering
 * as a separator-joined key=value string or as one 'key: value' line per key, and merging another
 * collection in by overwriting.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

using Obdenix;
using Obdenix.Common;
using Obdenix.ExtensionKit;
using Obdenix.Runtime;
using Obdenix.Runtime.Controls;

using MoonSharp.Interpreter;

using Syncfusion.XlsIO;



namespace Obdenix.Runtime
{
    static class NameValueCollectionExtensions
    {

        /// <summary>
        /// The indexer returns null for a missing key, so a key present with a null value also
        /// reports false. A key holding several values comes back as one comma-joined string.
        /// </summary>
        public static bool TryGetValue(this NameValueCollection value, string name, out string result)
        {
            result = null;

            if (value != null && name != null)
            {
                result = value[name];
            }

            return result != null;
        }

        /// <summary>
        /// A null value is stored as an empty string, so a later TryGetValue on the same key
        /// returns true.
        /// </summary>
        public static bool AddIfNotExists(this NameValueCollection value, string name, string result)
        {
            // Add an item to the NameValueCollection.

            if (value != null && name != null && value[name] == null)
            {
                value.Add(name, result ?? String.Empty);
                return true;
            }
            else
            {
                return false;
            }
        }

        public static string Join(this NameValueCollection value)
        {
            return Join(value, '&');
        }

        /// <summary>
        /// Each pair is written as key=value followed by the separator, and TrimEnd then strips
        /// trailing separators, so {a=1, b=} gives a=1&amp;b=. Keys and values are not escaped, and
        /// TrimEnd also removes separator characters that end the last value.
        /// </summary>
        public static string Join(this NameValueCollection value, char separator)
        {
            var sb = new StringBuilder();

            if (value != null)
            {
                foreach (var key in value.AllKeys)
                {
                    sb.AppendFormat("{0}={1}{2}", key, value[key] ?? String.Empty, separator);
                }
            }

            return sb.ToString().TrimEnd(separator);
        }

        /// <summary>
        /// A null collection gives an empty string; otherwise every line, including the last, ends
        /// with a newline.
        /// </summary>
        public static string ToStringList(this NameValueCollection value)
        {
            var sb = new StringBuilder();

            if (value != null)
            {
                foreach (var key in value.AllKeys)
                {
                    sb.AppendFormat("{0}: {1}", key, value[key] ?? String.Empty).AppendLine();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The indexer setter replaces all values for a key, so source wins on conflicts, and a key
        /// with several values in source arrives as one comma-joined value. Returns the target
        /// collection for chaining.
        /// </summary>
        public static NameValueCollection Merge(this NameValueCollection value, NameValueCollection source)
        {
            // Copy keys from source
            if (value != null && source != null)
            {
                foreach (string key in source.AllKeys)
                {
                    value[key] = source[key];
                }
            }
            return value;
        }

        
    }
}
