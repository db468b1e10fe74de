using Newtonsoft.Json;
using Obdenix.Runtime.Controls;
using System.Collections.Generic;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents the model for managing conditional formatting rules.
    /// </summary>
    public class ConditionalFormattingModel
    {
        /// <summary>
        /// A flag indicating whether this instance is part of a data template control.
        /// </summary>
         [JsonProperty("t")]
        public bool IsDataTemplateControl { get; set; }

        /// <summary>
        /// Name of the data source used in the data template, if any.
        /// </summary>
        [JsonProperty("td")]
        public string TemplateDataSourceName { get; set; }

        /// <summary>
        /// Collection of formatting rules.
        /// </summary>
        [JsonProperty("r")]
        public List<RuleModel> Rules { get; } = [];
    }

    /// <summary>
    /// Represents a single rule within the conditional formatting.
    /// </summary>
    public class RuleModel
    {
        /// <summary>
        /// Title of this formatting rule.
        /// </summary>
        [JsonProperty("t")]
        public string Title { get; set; }

        /// <summary>
        /// List of condition items combined with AND logic.
        /// </summary>
        [JsonProperty("ab")]
        public List<ContitionBlockItemModel> AndBlockConditionItems { get; } = [];

        /// <summary>
        /// List of OR-blocks, each potentially containing multiple AND conditions.
        /// </summary>
        [JsonProperty("ob")]
        public List<OrBlockItemModel> OrBlockItems { get; } = [];

        /// <summary>
        /// List of "Then" actions to apply if conditions are met.
        /// </summary>
        [JsonProperty("tb")]
        public List<ThenBlockItemModel> ThenBlockItems { get; } = [];
    }

    /// <summary>
    /// Represents a single comparison or operator within a condition block.
    /// </summary>
    public class ContitionBlockItemModel
    {
        /// <summary>
        /// The operator to apply (e.g., Equals, NotEquals, etc.).
        /// </summary>
        [JsonProperty("o")]
        public ObdenixRuleChangerDataOperators Operator { get; set; }

        /// <summary>
        /// Left operand of the comparison.
        /// Might reference another data source or item.
        /// </summary>
        [JsonProperty("l")]
        public ConditionBlockValueDataModel LeftValue { get; set; }

        /// <summary>
        /// Right operand of the comparison.
        /// Might also come from another data item.
        /// </summary>
        [JsonProperty("r")]
        public ConditionBlockValueDataModel RightValue { get; set; }
    }

    /// <summary>
    /// A grouping of multiple AND-block items under an OR-block.
    /// </summary>
    public class OrBlockItemModel
    {
        /// <summary>
        /// List of condition items combined with AND logic.
        /// </summary>
        [JsonProperty("ab")]
        public List<ContitionBlockItemModel> AndBlockConditionItems { get; } = [];
    }

    /// <summary>
    /// Represents a "Then" action if a rule's conditions match.
    /// </summary>
    public class ThenBlockItemModel
    {
        /// <summary>
        /// Name of the property to modify.
        /// </summary>
        [JsonProperty("p")]
        public string PropertyName { get; set; }

        /// <summary>
        /// Value to assign to the property.
        /// </summary>
        [JsonProperty("v")]
        public string Value { get; set; }

        /// <summary>
        /// Indicates whether this is a list-based data operation,
        /// based on DataSourceName/DataSourceColumnName/RowIndex.
        /// </summary>
        [JsonIgnore]
        public bool IsListType
        {
            // True only when name and column are set and RowIndex is 0 or more; the default -1
            // makes it false.
            get
            {
                // Means this references a specific column and row inside a list.
                if (!string.IsNullOrEmpty(DataSourceName) && !string.IsNullOrEmpty(DataSourceColumnName) && RowIndex >= 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Indicates whether a designer binding is present, 
        /// meaning we have a data source name.
        /// </summary>
        [JsonIgnore]
        public bool IsParsed
        {
            get
            {
                // Means we have some data source reference.
                if (!string.IsNullOrEmpty(DataSourceName))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// The data source name, e.g. "MyDataSource".
        /// </summary>
        [JsonProperty("d")]
        public string DataSourceName { get; set; }

        /// <summary>
        /// The column name within the data source, e.g. "Column3".
        /// </summary>
        [JsonProperty("c")]
        public string DataSourceColumnName { get; set; }

        /// <summary>
        /// Row index if this data source is a list, e.g. 0, 1, 2...
        /// </summary>                                                                                                            
        [JsonProperty("ri")]
        public int RowIndex { get; set; } = -1;
    }

    /// <summary>
    /// Represents a single value in a condition block. 
    /// This might be a simple constant or a reference to data within a data source.
    /// </summary>
    public class ConditionBlockValueDataModel
    {
        /// <summary>
        /// Indicates whether this is a list-based data operation,
        /// based on DataSourceName/DataSourceColumnName/RowIndex.
        /// </summary>
        [JsonIgnore]
        public bool IsListType
        {
            get
            {
                // Means this references a specific column and row inside a list.
                if (!string.IsNullOrEmpty(DataSourceName) && !string.IsNullOrEmpty(DataSourceColumnName) && RowIndex >= 0)
                    return true;

                return false;
            }
        }


        /// <summary>
        /// Indicates whether a designer binding is present, 
        /// meaning we have a data source name.
        /// </summary>
        [JsonIgnore]
        public bool IsParsed
        {
            get
            {
                // Means we have some data source reference.
                if(!string.IsNullOrEmpty(DataSourceName))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// The data source name, e.g. "MyDataSource".
        /// </summary>
        [JsonProperty("d")]
        public string DataSourceName { get; set; }

        /// <summary>
        /// The column name within the data source, e.g. "Column3".
        /// </summary>
        [JsonProperty("c")]
        public string DataSourceColumnName { get; set; }

        /// <summary>
        /// The raw value provided by the user. 
        /// Could be a constant, a reference, or other textual representation.
        /// </summary>
        [JsonProperty("rv")]
        public string RawValue { get; }


        /// <summary>
        /// Row index if this data source is a list, e.g. 0, 1, 2...
        /// </summary>                                                                                                            
        [JsonProperty("ri")]
        public int RowIndex { get; set; } = -1;

        /// <summary>
        /// RawValue has no setter, so Json.NET has to supply it through this constructor by
        /// matching the parameter name.
        /// </summary>
        public ConditionBlockValueDataModel(string rawValue)
        {
            RawValue = rawValue;
        }
    }



}
