/*
 * Turns JSON, read from a resource stream or passed in as text, into column names and rows of
 * string values. Each entry point receives or selects a JToken and dispatches on whether it is an
 * array, an object or a single value. CollectJValues then walks the tree recursively, and
 * CleanJsonPath turns each leaf's JSON path into an underscore-joined column name.
 * ParseTableFromJson chains the steps: unwrap, select by JPath, skip leading items, flatten to
 * rows, then match row keys to the given columns, using NormalizeColumnName to fold array indices
 * into X when deciding whether names are ambiguous. All state is local to each call, and
 * SkipJsonItems is the one step that alters a passed-in tree.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Obdenix.Designer.Helpers
{
    static class JsonDataHelper
    {
        /// <summary>
        /// Returns true only when the trimmed text is wrapped in matching braces or brackets and
        /// Json.NET parses it. Null, empty, a bare scalar such as 42, and malformed text such as
        /// "{a" all give false. Only JsonReaderException is swallowed; any other exception from
        /// parsing propagates.
        /// </summary>
        public static bool IsJsonFormat(string value)
        {
            value = value?.Trim() ?? string.Empty;
            if ((value.StartsWith("{") && value.EndsWith("}")) || (value.StartsWith("[") && value.EndsWith("]")))
            {
                try
                {
                    JToken.Parse(value);
                    return true;
                }
                catch (JsonReaderException) {  }
            }
            return false;
        }

        /// <summary>
        /// Opens the resource's stream, parses all of it as one JToken, and wraps every failure in
        /// MessageException. A parse error gets a JSON-specific message; anything else, including a
        /// failing or null stream, gets the general message with the cause as inner exception.
        /// </summary>
        public static async Task<JToken> GetJTokenAsync(ResourceInfo resource, ConnectionInfo connection, CancellationToken cancellationToken)
        {
            Stream stream = null;
            try
            {
                stream = await resource.GetStream(cancellationToken, connection).ConfigureAwait(false);
                // An empty body from a URL resource counts as success: a small object with
                // Response "OK" and the local time as dd.MM.yyyy HH:mm:ss.fff is parsed instead,
                // so callers get a token rather than an error. Empty streams from other resource
                // types still reach JToken.Parse with empty text.
                if (stream.Length == 0 && resource is UrlResourceInfo)
                {
                    stream.Dispose();
                    var timestamp = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    stream = new MemoryStream(Encoding.UTF8.GetBytes("{\"Response\":\"OK\", \"Timestamp\": \"" + timestamp + "\"}"));
                }
                using (var reader = new StreamReader(stream))
                    return JToken.Parse(await reader.ReadToEndAsync().ConfigureAwait(false));
            }
            catch (JsonReaderException ex)
            {
                throw new MessageException("Returned data is not in a valid JSON format.", ex);
            }
            catch (Exception ex)
            {
                throw new MessageException("Unable to read and process JSON data.", ex);
            }
            finally
            {
                // Streams allow Dispose to be called more than once, so this is harmless after the
                // reader has closed the stream. It also covers the paths where no reader was ever
                // created.
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Uses the same dispatch as GetRawDataFromJToken but returns names only, each passed
        /// through RemoveSpecialCharacters so dots become underscores and apostrophes vanish. Any
        /// other token kind, including null, ends in the default MessageException. defaultName is
        /// used only for a lone JValue.
        /// </summary>
        public static IEnumerable<string> GetColumnNames(JToken jtoken, bool useFullPathForColumnNaming, string defaultName = null)
        {
            switch (jtoken)
            {
                case JArray array:
                    return GetColumnNamesFromArray(array, useFullPathForColumnNaming).Select(c => RemoveSpecialCharacters(c));

                case JObject obj:
                    return GetColumnNamesFromObject(obj, useFullPathForColumnNaming).Select(c => RemoveSpecialCharacters(c));

                case JValue value:
                    return GetColumnNamesFromValue(value, useFullPathForColumnNaming, defaultName).Select(c => RemoveSpecialCharacters(c));

                default:
                    throw new MessageException(ResourcesHelper.GetValue("EditJSonDataDialog_ThisJSonStringWithThisJPathIsNotAnArrayOrAnObject_PleaseChec"));
            }
        }

        /// <summary>
        /// Gets the column names with the given JArray. Uses the first child of the JArray.
        /// Throws an exception if the JArray does not contain any values.
        /// </summary>
        public static List<string> GetColumnNamesFromArray(JArray array, bool useWholePathForColumnNaming)
        {
            // Only the first element is flattened, so fields that appear only in later elements
            // get no column. Names come from CollectJValues, so a repeated name appears once.
            var myValues = new Dictionary<string, string>();

            if (!array.HasValues)
                throw new Exception("No column names available");

            JToken token = array[0];
            CollectJValues(myValues, token, useWholePathForColumnNaming);

            var result = new List<string>();
            foreach (var kvp in myValues)
                result.Add(kvp.Key);
            return result;
        }

        /// <summary>
        /// Gets the column names with the given JObject.
        /// </summary>
        public static List<string> GetColumnNamesFromObject(JObject jobject, bool useWholePathForColumnNaming)
        {
            // Every leaf under the object yields one name; the values collected alongside are
            // discarded.
            var myValues = new Dictionary<string, string>();
            CollectJValues(myValues, jobject, useWholePathForColumnNaming);

            var result = new List<string>();
            foreach (var kvp in myValues)
                result.Add(kvp.Key);
            return result;
        }

        /// <summary>
        /// Gets the column names with the given JValue. Uses the parent name.
        /// </summary>
        public static List<string> GetColumnNamesFromValue(JValue jValue, bool useWholePathForColumnNaming, string defaultName = null)
        {
            // Names the single column: under a property, the property name or the cleaned full
            // path; under an array, the cleaned path or its last underscore-separated part; with
            // no parent, defaultName or else "Value".
            var colName = !string.IsNullOrEmpty(defaultName) ? defaultName : "Value";

            if (jValue.Parent is JProperty property)
            {
                if (useWholePathForColumnNaming)
                    colName = CleanJsonPath(jValue.Path);
                else
                    colName = property.Name;

                return new List<string>() { colName };
            }
            var jpath = CleanJsonPath(jValue.Path);

            // Under an array the path ends in an index, so the short name is that index. Path
            // "data[2]" cleans to "data_2", which gives the column "2".
            if (jValue.Parent is JArray)
            {
                if (useWholePathForColumnNaming)
                    colName = jpath;
                else
                    colName = jpath.Split('_').Last();
            }

            return new List<string>() { colName };
        }

        /// <summary>
        /// Returns raw data based on the given JToken as Dictionary<Key, Value>
        /// </summary>
        public static List<Dictionary<string, string>> GetRawDataFromJToken(JToken jtoken, int maxItems, bool useFullPathForColumnNaming)
        {
            // Arrays give one row per element, capped by maxItems; objects and single values give
            // exactly one row. The error below is raised for every other token kind as well,
            // including a null token.
            switch (jtoken)
            {
                case JArray array:
                    return GetRawDataFromArray(array, maxItems, useFullPathForColumnNaming);

                case JObject json:
                    return GetRawDataFromObject(json, useFullPathForColumnNaming);

                case JValue value:
                    return GetRawDataFromValue(value, useFullPathForColumnNaming);
            }
            throw new MessageException("This JSon string with this JPath is not an array. Please check your JPath value.");
        }

        private static List<Dictionary<string, string>> GetRawDataFromArray(JArray array, int maxItems, bool useFullPathForColumnNaming)
        {
            var values = new List<Dictionary<string, string>>();
            int curItem = 0;
            foreach (JToken token in array)
            {
                // A maxItems of 0 means no limit. For example, maxItems 2 over five elements
                // yields two rows, and each element, whatever its type, is flattened into its own
                // dictionary.
                if (maxItems != 0 && (curItem >= maxItems))
                    break;

                var row = new Dictionary<string, string>();
                CollectJValues(row, token, useFullPathForColumnNaming);
                values.Add(row);
                curItem++;
            }
            return values;
        }

        private static List<Dictionary<string, string>> GetRawDataFromObject(JObject jobject, bool useFullPathForColumnNaming)
        {
            var values = new List<Dictionary<string, string>>();
            var row = new Dictionary<string, string>();
            CollectJValues(row, jobject, useFullPathForColumnNaming);
            values.Add(row);
            return values;
        }

        private static List<Dictionary<string, string>> GetRawDataFromValue(JValue jValue, bool useFullPathForColumnNaming)
        {
            var values = new List<Dictionary<string, string>>() { new Dictionary<string, string>() };
            switch (jValue.Parent)
            {
                case JProperty property:
                    // Under a property the key is the property name or its cleaned path. The text
                    // uses the invariant culture, so a double 1.5 stays "1.5" whatever the current
                    // culture is.
                    values[0].Add(useFullPathForColumnNaming ? CleanJsonPath(property.Path) : property.Name, jValue.ToString(CultureInfo.InvariantCulture));
                    break;

                case JArray _:
                    values[0].Add(useFullPathForColumnNaming ? CleanJsonPath(jValue.Path) : CleanJsonPath(jValue.Path).Split('_').Last(), jValue.ToString(CultureInfo.InvariantCulture));
                    break;

                default:
                    // A value with no parent, such as a parsed root scalar, has no name to use and
                    // is rejected.
                    throw new NotSupportedException("Cannot resolve the hierarchy.");
            }

            return values;
        }

        /// <summary>
        /// Collects the JValues from all children.
        /// </summary>
        private static void CollectJValues(Dictionary<string, string> myValues, JToken token, bool useWholePathForColumnNaming)
        {
            // Leaves become entries, and containers recurse into their children in document order.
            // Object members are keyed by property name, or by cleaned property path when full
            // paths are on. Unlike GetRawDataFromValue, the text comes from the parameterless
            // ToString.
            if (token is JValue)
            {
                var valueName = "Unknown";
                if (token.Parent is JProperty property)
                {
                    valueName = property.Name;
                    if (useWholePathForColumnNaming)
                    {
                        valueName = CleanJsonPath(property.Path);
                    }
                }
                else if (token.Parent is JArray arrayToken)
                {
                    // Array elements stay "Unknown" unless full paths are on; then they get the
                    // cleaned array path plus "_" and their index, so the first element of "items"
                    // becomes "items_0". The first value for a name wins and later ones are
                    // dropped silently. Without full paths, a primitive array therefore collapses
                    // into one "Unknown" entry holding its first element.
                    if (useWholePathForColumnNaming)
                    {
                        valueName = CleanJsonPath(arrayToken.Path) + $"_{arrayToken.IndexOf(token)}";
                    }
                }

                //adding value names.
                if (!myValues.ContainsKey(valueName))
                    myValues.Add(valueName, token.ToString());
            }
            else
            {
                // The array branch returns early when the array is empty. The default branch
                // covers JObject and JProperty by walking Children(), which for a property yields
                // its value.
                switch (token)
                {
                    case JArray array:
                        {
                            if (!array.HasValues)
                                return;

                            foreach (JToken child in array)
                                CollectJValues(myValues, child, useWholePathForColumnNaming);
                            break;
                        }

                    default:
                        {
                            foreach (JToken child in token.Children())
                                CollectJValues(myValues, child, useWholePathForColumnNaming);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Turns a JSON path into a column name.
        /// If the path contains a dot, everything up to the first dot is skipped.
        /// Dots and square brackets are replaced by a single underscore between the remaining parts.
        /// Example:
        /// [0].children[2].value => children_2_value
        /// </summary>
        /// <param name="path">The path to be cleaned.</param>
        /// <returns>The cleaned path.</returns>
        public static string CleanJsonPath(string path)
        {
            // m holds a pending separator. Any run of '[', ']' or '.' collapses into one
            // underscore, and it is written only when another ordinary character follows, so the
            // result never ends in an underscore.
            var sb = new StringBuilder();
            var m = false; // states a need to insert an _ in the result
            // When the path contains a dot, characters are dropped up to and including the first
            // dot, so "a.b" becomes "b" and "[0].x" becomes "x". Without a dot, nothing is
            // skipped.
            var d = !path.Contains('.'); // states whether the characters are processed or still skipped

            int index = -1;

            foreach (char c in path)
            {
                index++;

                if (!d)
                {
                    if (c == '.')
                        d = true;

                    continue;
                }

                switch (c)
                {
                    case '[':
                        {
                            // A bracket before anything has been written adds no separator, so
                            // "[3]" becomes "3" rather than "_3".
                            if (sb.Length == 0)
                                continue;

                            // dont add the character only set the flag
                            m = true;
                            break;
                        }

                    case ']':
                        {
                            // A ']' in the next-to-last position sets no separator, so the final
                            // character is appended directly: "x[1]y" becomes "x_1y".
                            if (index == path.Length - 2)
                                continue;

                            // dont add the character only set the flag
                            m = true;
                            break;
                        }

                    case '.':
                        {
                            // dont add the character only set the flag
                            m = true;
                            break;
                        }

                    default:
                        {
                            // insert a pending _ before the next regular character
                            if (m)
                            {
                                sb.Append('_');
                                m = false;
                            }

                            // add the character if it was not one of the escape characters
                            sb.Append(c);
                            break;
                        }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Maps each normalized name back to its original. If two names normalize alike, as
        /// "items_0_name" and "items_1_name" both do to "items_X_name", the whole result is null
        /// rather than a partial map. An empty input gives an empty map.
        /// </summary>
        public static Dictionary<string, string> NormalizedColumnNamesMapping(IEnumerable<string> columnNames)
        {
            var containsDuplicateEntry = false;
            var rval = new Dictionary<string, string>();
            foreach (string columnName in columnNames)
            {
                var normalizedColumnName = NormalizeColumnName(columnName);
                if (!rval.ContainsKey(normalizedColumnName))
                    rval.Add(normalizedColumnName, columnName);
                else
                {
                    containsDuplicateEntry = true;
                    break;
                }
            }

            return containsDuplicateEntry == false ? rval : null;
        }

        /// <summary>
        /// Replaces all numeric parts of the name that follow an underscore with X
        /// </summary>
        /// <param name="colName">Name you want to normalize</param>
        /// <returns>Name with numeric parts replaced</returns>
        public static string NormalizeColumnName(string colName)
        {
            // Replaces only digit runs that sit between an underscore and either another
            // underscore or the end. "row_12" becomes "row_X" and "a_1_b" becomes "a_X_b", while
            // "col2" and "a_1b" stay as they are.
            var r = new System.Text.RegularExpressions.Regex(@"(?<=_)\d+(?=_|$)");
            return r.Replace(colName, "X");
        }

        public static string RemoveSpecialCharacters(string colName)
        {
            // Dots become underscores, then apostrophes are removed, so "['a.b']" becomes "[a_b]".
            return colName.Replace('.', '_').Replace("'", "");
        }

        public static ObjectElementInfoCollection ParseTableFromJson(ListElementColumnInfoCollection columns, string jsonText, string jPath, int skipRows, int maxItems, bool useFullPathForColumnNaming)
        {
            // Returns one ObjectElementInfo per JSON row, holding one property per column in
            // column order. Blank or whitespace text gives an empty collection.
            var result = new ObjectElementInfoCollection();

            if (string.IsNullOrWhiteSpace(jsonText))
                return result;


            // Removes the literal four-character sequence backslash r backslash n, as it appears
            // escaped inside JSON strings, before parsing; such line breaks therefore vanish from
            // string values.
            var jtoken = JToken.Parse(jsonText.Replace("\\r\\n", ""));
            // A top-level object with a "_obdenix_value_" member is unwrapped, so the JPath
            // applies to that member's value.
            if (jtoken is JObject top)
            {
                //Is this output from the designer?
                if (top.ContainsKey("_obdenix_value_"))
                    jtoken = top.GetValue("_obdenix_value_");
            }

            // Skipping runs after JPath selection, so skipRows counts items of the selected token,
            // and maxItems then counts from the items that remain.
            jtoken = jtoken.SelectToken(jPath);
            SkipJsonItems(ref jtoken, skipRows);
            List<Dictionary<string, string>> rawDatas = GetRawDataFromJToken(jtoken, maxItems, useFullPathForColumnNaming);

            foreach (Dictionary<string, string> jsonColValues in rawDatas)
            {
                try
                {
                    var newObject = new ObjectElementInfo();

                    foreach (var col in columns)
                    {
                        var colName = NormalizeColumnName(col.ElementName);

                        // The mapping only chooses between the two branches below. When it is
                        // non-null, normalized keys are unique, so mapping a key's normalized form
                        // back yields that same key, and both branches read the same cell.
                        var mapping = NormalizedColumnNamesMapping(jsonColValues.Keys);
                        // A column matches a row key when the key, after RemoveSpecialCharacters,
                        // equals ElementName exactly and case-sensitively. Unmatched columns get
                        // an empty string, so every object carries all columns.
                        if (mapping == null && jsonColValues.Keys.Any(k => RemoveSpecialCharacters(k).Equals(col.ElementName)))
                        {
                            var key = jsonColValues.Keys.FirstOrDefault(k => RemoveSpecialCharacters(k).Equals(col.ElementName));
                            newObject.Add(col.CreateProperty(jsonColValues[key], false));
                        }
                        else if (mapping != null && jsonColValues.Keys.Any(k => RemoveSpecialCharacters(k).Equals(col.ElementName)))
                        {
                            var key = jsonColValues.Keys.FirstOrDefault(k => RemoveSpecialCharacters(k).Equals(col.ElementName));
                            // The mapping is indexed with the normalized key here, and its values are
                            // used again as row keys.
                            newObject.Add(col.CreateProperty(jsonColValues[mapping[NormalizeColumnName(key)]], false));
                        }
                        else
                            newObject.Add(col.CreateProperty(string.Empty, false));
                    }

                    result.Add(newObject);
                }
                catch (Exception ex)
                {
                    // A row that throws is logged and left out, and the remaining rows are still
                    // returned.
                    Common.Logging.Log.Error(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Skips the json items by the given number from the given Json-Token
        /// </summary>
        /// <param name="jToken">The Json-token to process</param>
        /// <param name="skipRows">For example 3 -> The first 3 Json items will be skipped</param>
        public static void SkipJsonItems(ref JToken jToken, int skipRows)
        {
            // Scalars, and a skipRows of 0 or less, leave the token as it is. Skipping as many
            // items as exist, or more, leaves an empty container.
            if (skipRows > 0 && !(jToken is JValue))
            {
                List<JToken> subJTokens;
                if (skipRows < jToken.Children().Count())
                    subJTokens = jToken.Children().Skip(skipRows).ToList();
                else
                    subJTokens = new List<JToken>();

                switch (jToken)
                {
                    // An array is changed in place, so the caller's tree loses the skipped
                    // elements as well.
                    case JArray jArray:
                        {
                            jArray.Clear();
                            subJTokens.ForEach(s => jArray.Add(s));
                            break;
                        }

                    // An object is replaced through the ref parameter by a new JObject holding the
                    // properties after the first skipRows. Json.NET copies properties that still
                    // have a parent, so the old object stays intact. Any other container kind is
                    // left unchanged.
                    case JObject _:
                        {
                            var tmpObj = new JObject();
                            subJTokens.ForEach(s => tmpObj.Add(s));
                            jToken = tmpObj;
                            break;
                        }
                }
            }
        }

    }
}
