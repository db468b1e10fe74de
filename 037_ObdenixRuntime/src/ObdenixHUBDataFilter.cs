/*
 * Turns a compact JSON filter definition, which uses short keys, into a model. The model holds a
 * list of AND conditions and a list of OR blocks, and each OR block holds its own AND conditions.
 * Each condition pairs an operator with a left and a right value. A value either refers to a data
 * source column, and optionally a row, or carries a raw value. The converter is the only entry
 * point, and any parsing failure becomes null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Obdenix.Runtime
{
    public static class ObdenixHUBDataFilterConverter
    {
        public static ObdenixHUBDataFilterModel FromJsonRepresentation(String jsonData)
        {
            try
            {
                // The input is wrapped in braces, so callers pass the object's members without the
                // outer braces. For example, "\"ab\":[]" becomes {"ab":[]}.
                ObdenixHUBDataFilterModel executableModel = JsonConvert.DeserializeObject<ObdenixHUBDataFilterModel> ("{" + jsonData + "}", CreateSettings());
                return executableModel;
            }
            catch
            {
                // Every deserialization error gives null, so a null result covers both malformed
                // input and an unsupported shape.
                return null;
            }
        }

        private static JsonSerializerSettings CreateSettings()
        {
            return new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.None
            };
        }
    }

    public class ObdenixHUBDataFilterModel
    {
        /// <summary>
        /// These lists have no setter, so Json.NET fills the existing lists instead of replacing
        /// them.
        /// </summary>
        [JsonProperty("ab")]
        public List<HubContitionBlockItemModel> AndBlockConditionItems { get; } = new List<HubContitionBlockItemModel>();
        [JsonProperty("ob")]
        public List<HubOrBlockItemModel> OrBlockItems { get; } = new List<HubOrBlockItemModel>();
    }

    public class HubContitionBlockItemModel
    {
        [JsonProperty("o")]
        public ObdenixHubDataFilterChangerOperators Operator { get; set; }
        [JsonProperty("l")]
        public HubConditionBlockValueDataModel LeftValue { get; set; }
        [JsonProperty("r")]
        public HubConditionBlockValueDataModel RightValue { get; set; }
    }

    public class HubOrBlockItemModel
    {
        [JsonProperty("ab")]
        public List<HubContitionBlockItemModel> AndBlockConditionItems { get; } = new List<HubContitionBlockItemModel>();
    }

    /// <summary>
    /// IsListType requires a data source, a column and a RowIndex of 0 or more. IsParsed only
    /// requires a data source name.
    /// </summary>
    public class HubThenBlockItemModel
    {
        [JsonProperty("p")]
        public string PropertyName { get; set; }
        [JsonProperty("v")]
        public string Value { get; set; }
        [JsonProperty("d")]
        public string DataSourceName { get; set; }
        [JsonProperty("c")]
        public string DataSourceColumnName { get; set; }
        [JsonProperty("ri")]
        public int RowIndex { get; set; } = -1;
        [JsonIgnore]
        public bool IsListType
        {
            get
            {
                if (!String.IsNullOrEmpty(DataSourceName) && !String.IsNullOrEmpty(DataSourceColumnName) && RowIndex >= 0)
                {
                    return true;
                }
                return false;
            }
        }

        [JsonIgnore]
        public bool IsParsed
        {
            get
            {
                if (!String.IsNullOrEmpty(DataSourceName))
                {
                    return true;
                }
                return false;
            }
        }
    }

    public class HubConditionBlockValueDataModel
    {
        private string _id;

        [JsonIgnore]
        public bool IsListType
        {
            get
            {
                if (!String.IsNullOrEmpty(DataSourceName) && !String.IsNullOrEmpty(DataSourceColumnName) && RowIndex >= 0)
                {
                    return true;
                }
                return false;
            }
        }

        [JsonIgnore]
        public bool IsParsed
        {
            get
            {
                if (!String.IsNullOrEmpty(DataSourceName))
                {
                    return true;
                }
                return false;
            }
        }

        [JsonProperty("d")]
        public string DataSourceName { get; set; }
        [JsonProperty("c")]
        public string DataSourceColumnName { get; set; }
        /// <summary>
        /// Get-only, so its value comes only from the constructor argument.
        /// </summary>
        [JsonProperty("rv")]
        public string RawValue { get; }
        [JsonProperty("is")]
        public bool IsScript { get; set; }
        [JsonProperty("ri")]
        public int RowIndex { get; set; } = -1;

        public HubConditionBlockValueDataModel(String rawValue)
        {
            RawValue = rawValue;
        }

        /// <summary>
        /// Generated as a new GUID on first read and then kept for this instance. It is excluded
        /// from JSON.
        /// </summary>
        [JsonIgnore]
        public string ID
        {
            get
            {
                if (String.IsNullOrEmpty(_id))
                {
                    _id = Guid.NewGuid().ToString();
                }
                return _id;
            }
        }

        [JsonProperty("rtv")]
        public string RuntimeValue { get; set; }
    }
}
