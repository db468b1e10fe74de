using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime
{
    public static class JsonDataHelper
    {
        /// <summary>
        /// The bracket check avoids a parse attempt for plain text. Null is treated as empty and
        /// returns false. A parse failure also returns false instead of throwing.
        /// </summary>
        public static bool IsJsonFormat(string value)
        {
            value = value?.Trim() ?? string.Empty;
            if ((value.StartsWith("{") && value.EndsWith("}")) 
                || (value.StartsWith("[") && value.EndsWith("]")))
            {
                try
                {
                    JToken.Parse(value);
                    return true;
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Dots and single quotes are stripped from the names after they are built, so "a.b" and
        /// "it's" become "a_b" and "its".
        /// </summary>
        public static IEnumerable<string> GetColumnNames(JToken jtoken, bool useFullPathForColumnNaming, string defaultName = null)
        {
           if (jtoken is JArray jArray)
            {
                return GetColumnNamesFromArray(jArray, useFullPathForColumnNaming).Select(c => RemoveSpecialCharacters(c));
            }
            else if (jtoken is JObject jobject)
            {
                return GetColumnNamesFromObject(jobject, useFullPathForColumnNaming).Select(c => RemoveSpecialCharacters(c));
            }
            else if (jtoken is JValue jValue)
            {
                return GetColumnNamesFromValue(jValue, useFullPathForColumnNaming, defaultName).Select(c => RemoveSpecialCharacters(c));
            }
            else
            {
                throw new MessageException("This JSON string with this path is not an array or an object. Please check your path.");
            }
        }

        /// <summary>
        /// Columns come only from the first element, so keys that appear only in later elements
        /// produce no column. An empty array throws.
        /// </summary>
        public static List<string> GetColumnNamesFromArray(JArray array, bool useWholePathForColumnNaming)
        {
            Dictionary<string, string> myValues = new Dictionary<string, string>();

            if (!array.HasValues)
            {
                throw new Exception("No column names available");
            }

            CollectJValues(myValues, array[0], useWholePathForColumnNaming);

            List<string> columnNames = new List<string>();
            foreach (KeyValuePair<string, string> keyValuePair in myValues)
            {
                columnNames.Add(keyValuePair.Key);
            }
            return columnNames;
        }

        public static List<string> GetColumnNamesFromObject(JObject jobject, bool useWholePathForColumnNaming)
        {
            Dictionary<string, string> myValues = new Dictionary<string, string>();

            CollectJValues(myValues, jobject, useWholePathForColumnNaming);

            List<string> columnNames = new List<string>();
            foreach (KeyValuePair<string, string> keyValuePair in myValues)
            {
                columnNames.Add(keyValuePair.Key);
            }
            return columnNames;
        }

        /// <summary>
        /// Gets the column names from a JValue.
        /// </summary>
        /// <param name="jValue">The Value.</param>
        /// <param name="useWholePathForColumnNaming">It tells if the whole path of the jpath must be used for renaming or not.</param>
        /// <param name="defaultName">The default name uses if naming gets inpossiblet to take from jpath or the value of jvalue is no jprojgerty or jarray.</param>
        public static List<string> GetColumnNamesFromValue(JValue jValue, bool useWholePathForColumnNaming, string defaultName = null)
        {
            var parentObject = jValue.Parent;

            if (parentObject is JProperty property)
            {
                if (useWholePathForColumnNaming == false)
                {
                    return new List<string> { property.Name };
                }
                else
                {
                    return new List<string>() { CleanJsonPath(jValue.Path) };
                }
            }
            else if (parentObject is JArray jArray)
            {
                if (useWholePathForColumnNaming)
                {
                    return new List<string>() { CleanJsonPath(jValue.Path) };
                }
                else
                {
                    // Without full-path naming, only the last path segment is kept, which is the
                    // element index.
                    return new List<string>() { CleanJsonPath(jValue.Path).Split('_').Last() };
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(defaultName))
                {
                    return new List<string> { defaultName };
                }

                // "Value" is used for a standalone scalar when no default name is given.
                return new List<string> { "Value" };
            }
        }

        public static List<Dictionary<string, string>> GetRawDataFromJToken(JToken jtoken, int maxItems, bool useFullPathForColumnNaming)
        {
            if (jtoken is JArray jArray)
            {
                return GetRawDataFromArray(jArray, maxItems, useFullPathForColumnNaming);
            }
            else if (jtoken is JObject jobject)
            {
                return GetRawDataFromObject(jobject, useFullPathForColumnNaming);
            }
            else if (jtoken is JValue jValue)
            {
                return GetRawDataFromValue(jValue, useFullPathForColumnNaming);
            }

            throw new MessageException("This JSon string with this JPath is not an array. Please check your JPath value.");
        }

        private static List<Dictionary<string, string>> GetRawDataFromArray(JArray array, int maxItems, bool useFullPathForColumnNaming)
        {
            List<Dictionary<string, string>> rawData = new List<Dictionary<string, string>>();
            int index = 0;

            // The loop visits every item even after the limit is reached. Items past maxItems are
            // simply not collected.
            foreach (JToken jtoken in array)
            {
                // A maxItems of 0 means no limit.
                if (maxItems == 0 || index < maxItems) // maxItems is 0 if it is unsettings. 
                {
                    Dictionary<string, string> myValues = new Dictionary<string, string>();
                    CollectJValues(myValues, jtoken, useFullPathForColumnNaming);
                    rawData.Add(myValues);
                    index += 1;
                }
            }

            return rawData;
        }

        private static List<Dictionary<string, string>> GetRawDataFromObject(JObject jobject, bool useFullPathForColumnNaming)
        {
            List<Dictionary<string, string>> rawData = new List<Dictionary<string, string>>();

            Dictionary<string, string> myValues = new Dictionary<string, string>();
            CollectJValues(myValues, jobject, useFullPathForColumnNaming);
            rawData.Add(myValues);

            return rawData;
        }

        private static List<Dictionary<string, string>> GetRawDataFromValue(JValue jValue, bool useFullPathForColumnNaming)
        {
            List<Dictionary<string, string>> rawData = new List<Dictionary<string, string>> { new Dictionary<string, string>() };
            var parentObject = jValue.Parent;

            if (parentObject is JProperty property)
            {
                // The value is formatted with the invariant culture, so numbers always use a dot
                // as the decimal separator.
                rawData[0].Add(useFullPathForColumnNaming ? CleanJsonPath(property.Path) : property.Name, jValue.ToString(CultureInfo.InvariantCulture));
            }
            else if (parentObject is JArray jArray)
            {
                rawData[0].Add(useFullPathForColumnNaming ? CleanJsonPath(jValue.Path) : CleanJsonPath(jValue.Path).Split('_').Last(), jValue.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                throw new NotSupportedException("Cannot resolve the hierarchy.");
            }

            return rawData;
        }

        /// <summary>
        /// Flattens a token into name/value pairs. On a duplicate name, the first value wins.
        /// Without full-path naming, array scalars are all named "Unknown", so only the first one
        /// is kept. Empty arrays contribute nothing.
        /// </summary>
        private static void CollectJValues(Dictionary<string, string> myValues, JToken token, bool useWholePathForColumnNaming)
        {
            if (token is JValue) // add property in dictionary
            {
                var name = "Unknown";
                var parentObject = token.Parent;

                if (parentObject is JProperty property)
                {
                    name = property.Name;

                    if (useWholePathForColumnNaming)
                    {
                        name = CleanJsonPath(property.Path);
                    }
                }
                else if (parentObject is JArray jArray)
                {
                    if (useWholePathForColumnNaming)
                    {
                        // The array index is appended so sibling scalars get distinct names, such
                        // as "tags_0" and "tags_1".
                        name = CleanJsonPath(jArray.Path) + $"_{jArray.IndexOf(token)}";
                    }
                }

                if (!myValues.ContainsKey(name))
                {
                    myValues.Add(name, token.ToString());
                }
            }
            else // add another step down
            {
                if (token is JArray jArray)
                {
                    if (!jArray.HasValues) return;

                    foreach (var childToken in jArray)
                    {
                        CollectJValues(myValues, childToken, useWholePathForColumnNaming);
                    }
                }
                else
                {
                    foreach (JToken childToken in token.Children())
                    {
                        CollectJValues(myValues, childToken, useWholePathForColumnNaming);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a JSON path into a column name. When the path has a dot, everything up to the
        /// first dot is dropped. Brackets and later dots become a single underscore. Example:
        /// "data.items[2].name" gives "items_2_name". A path with no dot, such as "[0]", keeps its
        /// first segment and gives "0".
        /// </summary>
        public static string CleanJsonPath(string path)
        {
            StringBuilder sb = new StringBuilder();

            bool needsUnderscore = false;
            bool needsUnderscoreOnClosingBracket = !path.Contains('.');
            int index = -1;

            foreach (char letter in path)
            {
                index += 1;

                if (needsUnderscoreOnClosingBracket == false)
                {
                    if (letter == '.')
                    {
                        needsUnderscoreOnClosingBracket = true;
                    }
                    
                    continue;
                }

                switch (letter)
                {
                    case '[':
                        // A leading bracket adds no separator, so the name never starts with an
                        // underscore.
                        if (sb.Length == 0)
                        {
                            continue;
                        }
                        needsUnderscore = true;
                        continue;
                    case ']':
                        // A closing bracket right before the final character adds no separator.
                        if (index == path.Length - 2)
                        {
                            continue;
                        }
                        needsUnderscore = true;
                        continue;
                    case '.':
                        needsUnderscore = true;
                        continue;
                    default:
                        if (needsUnderscore)
                        {
                            sb.Append('_');
                            needsUnderscore = false;
                        }
                        sb.Append(letter);
                        break;
                }
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Maps each normalized name to its original name. It returns null as soon as two names
        /// normalize to the same key, so callers must treat null as "indexes matter, use raw
        /// names".
        /// </summary>
        public static Dictionary<string, string> NormalizedColumnNamesMapping(IEnumerable<string> columnNames)
        {
            bool hasCollision = false;
            Dictionary<string, string> mappingDictionary = new Dictionary<string, string>();
            foreach (string colName in columnNames)
            {
                string key = NormalizeColumnName(colName);
                if (!mappingDictionary.ContainsKey(key))
                {
                    mappingDictionary.Add(key, colName);
                }
                else 
                {
                    hasCollision = true;
                    break;
                }
            }

            if (!hasCollision)
            {
                return mappingDictionary;
            }
            return null;
        }

        /// <summary>
        /// Replaces each purely numeric segment between underscores with X, so rows from different
        /// array indexes map to one name. Example: "items_2_name" becomes "items_X_name".
        /// </summary>
        public static string NormalizeColumnName(string colName)
        {
            Regex digitsAfterWord = new Regex(@"(?<=_)\d+(?=_|$)");
            return digitsAfterWord.Replace(colName, "X");
        }

        public static string RemoveSpecialCharacters(string colName)
        {
            return colName.Replace('.', '_').Replace("'", "");
        }

        public static ObjectElementCollection ParseTableFromJson(ListElementColumnCollection columns, string jsonText, string jPath, int skipRows, int maxItems, bool useFullPathForColumnNaming)
        {
            ObjectElementCollection collection = new ObjectElementCollection();

            if (string.IsNullOrWhiteSpace(jsonText))
            {
                return collection;
            }

            // Literal backslash-r-backslash-n sequences are removed before parsing, so escaped
            // line breaks left in the text do not end up inside the parsed values.
            JToken rootToken = JToken.Parse(jsonText.Replace("\\r\\n", ""));

            // Alpaca and Vega send a quoted string. This must be deserialized so that the string can be interpreted as JSON.
            if (rootToken is JObject jObject && jObject.ContainsKey("_obdenix_value_"))
            {
                rootToken = jObject.GetValue("_obdenix_value_");
            }

            // The path is applied after any unwrapping, so it is always relative to the inner
            // value rather than the wrapper object.
            rootToken = rootToken.SelectToken(jPath);
            // Skipping happens before the item limit is applied. With skipRows 2 and maxItems 3 on
            // ten items, items 3 to 5 are returned.
            SkipJsonItems(ref rootToken, skipRows);

            // For JSON, get ALL RawData first.
            List<Dictionary<string, string>> rawDataCollection = GetRawDataFromJToken(rootToken, maxItems, useFullPathForColumnNaming);

            foreach (Dictionary<string, string> rawData in rawDataCollection)
            {
                try
                {
                    ObjectElement row = new ObjectElement();
                    foreach (ListElementColumn col in columns)
                    {
                        var colName = NormalizeColumnName(col.ElementName);
                        var normalizedRawDataKey = NormalizedColumnNamesMapping(rawData.Keys);
                        // When the normalized names collide, the mapping is null and the value is
                        // looked up directly by the raw key that matches the column name.
                        if (normalizedRawDataKey == null && rawData.Keys.Any(k => RemoveSpecialCharacters(k).Equals(col.ElementName)))
                        {
                            string key = rawData.Keys.FirstOrDefault(k => RemoveSpecialCharacters(k).Equals(col.ElementName));
                            row.Add(col.CreateProperty(rawData[key]));
                            continue;
                        }
                        if (normalizedRawDataKey != null && rawData.Keys.Any(k => RemoveSpecialCharacters(k).Equals(col.ElementName)))
                        {
                            string key = rawData.Keys.FirstOrDefault(k => RemoveSpecialCharacters(k).Equals(col.ElementName));
                            row.Add(col.CreateProperty(rawData[normalizedRawDataKey[NormalizeColumnName(key)]]));
                            continue;
                        }

                        // create an empty column entry if no value exists for this column
                        row.Add(col.CreateProperty(string.Empty));
                    }

                    collection.Add(row);
                }
                catch (Exception ex)
                {
                    // A failing row is logged and dropped, and the remaining rows are still
                    // processed.
                    Common.Logging.Log.Error(ex);
                }
            }

            return collection;
        }

        /// <summary>
        /// An array is emptied and refilled in place, so other holders of that array see the
        /// skipped result. An object is replaced by a new instance through the ref parameter.
        /// Values, and skipRows of 0 or less, are left unchanged. Skipping as many rows as exist,
        /// or more, leaves an empty container.
        /// </summary>
        public static void SkipJsonItems(ref JToken jToken, int skipRows)
        {
            if (skipRows > 0 && (jToken is not JValue))
            {
                List<JToken> list;
                if (skipRows >= jToken.Children().Count())
                {
                    list = new List<JToken>();
                }
                else
                {
                    list = jToken.Children().Skip(skipRows).ToList();
                }

                JToken token = jToken;
                if (token is JArray jarray)
                {
                    jarray.Clear();
                    list.ForEach(s => jarray.Add(s));
                }
                else if (token is JObject)
                {
                    var jsObject = new JObject();
                    list.ForEach(s => jsObject.Add(s));
                    jToken = jsObject;
                }
            }
        }
    }
}
