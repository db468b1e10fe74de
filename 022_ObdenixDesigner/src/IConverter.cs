/*
 * Defines the serializable shape of conditional formatting. A model holds rules, and each rule
 * holds and-conditions, or-blocks that each hold their own and-conditions, and then-items that
 * assign a property value. Short JSON names keep the stored text compact, computed flags are
 * excluded from JSON, and RowIndex defaults to -1, meaning no row.
 */
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer;

public class ConditionalFormattingModel
{
    [JsonProperty("t")]
    public bool IsDataTemplateControl { get; set; }

    [JsonProperty("td")]
    public string TemplateDataSourceName { get; set; }

    /// <summary>
    /// The lists have no setter, so Json.NET deserialization fills the initialized instance rather
    /// than replacing it.
    /// </summary>
    [JsonProperty("r")]
    public List<RuleModel> Rules { get; } = new List<RuleModel>();
}

public class RuleModel
{
    [JsonProperty("t")]
    public string Title { get; set; }

    [JsonProperty("ab")]
    public List<ContitionBlockItemModel> AndBlockConditionItems { get; } = new List<ContitionBlockItemModel>();

    [JsonProperty("ob")]
    public List<OrBlockItemModel> OrBlockItems { get; } = new List<OrBlockItemModel>();

    [JsonProperty("tb")]
    public List<ThenBlockItemModel> ThenBlockItems { get; } = new List<ThenBlockItemModel>();
}

public class ContitionBlockItemModel
{
    [JsonProperty("o")]
    public ObdenixRuleChangerDataOperators Operator { get; set; }

    [JsonProperty("l")]
    public ConditionBlockValueDataModel LeftValue { get; set; }

    [JsonProperty("r")]
    public ConditionBlockValueDataModel RightValue { get; set; }
}

public class OrBlockItemModel
{
    [JsonProperty("ab")]
    public List<ContitionBlockItemModel> AndBlockConditionItems { get; } = new List<ContitionBlockItemModel>();
}

public class ThenBlockItemModel
{
    [JsonProperty("p")]
    public string PropertyName { get; set; }

    [JsonProperty("v")]
    public string Value { get; set; }

    /// <summary>
    /// True only when both names are non-empty and the row index is 0 or more. For example,
    /// "Orders", "Price" and -1 give false.
    /// </summary>
    [JsonIgnore()]
    public bool IsListType => !string.IsNullOrEmpty(DataSourceName) && !string.IsNullOrEmpty(DataSourceColumnName) && RowIndex >= 0;

    [JsonIgnore()]
    public bool IsParsed => !string.IsNullOrEmpty(DataSourceName);  // used to detect of the DesignerBinding was parsed from the original json

    [JsonProperty("d")]
    public string DataSourceName { get; set; }

    [JsonProperty("c")]
    public string DataSourceColumnName { get; set; }

    /// <summary>
    /// -1 marks a value without a row. The converter stores a parsed index here when a binding
    /// resolves.
    /// </summary>
    [JsonProperty("ri")]
    public int RowIndex { get; set; } = -1;
}

public class ConditionBlockValueDataModel
{
    [JsonIgnore()]
    public bool IsListType => !string.IsNullOrEmpty(DataSourceName) && !string.IsNullOrEmpty(DataSourceColumnName) && RowIndex >= 0;

    [JsonIgnore()]
    public bool IsParsed => !string.IsNullOrEmpty(DataSourceName); // used to detect of the DesignerBinding was parsed from the original json

    [JsonProperty("d")]
    public string DataSourceName { get; set; }

    [JsonProperty("c")]
    public string DataSourceColumnName { get; set; }

    /// <summary>
    /// Read-only after construction. The converter keeps this text and rebuilds the other fields
    /// from it.
    /// </summary>
    [JsonProperty("rv")]
    public string RawValue { get; }

    /// <summary>
    /// Also starts at -1. TrySetRowValue rewrites only values still at -1 and gives them row 0.
    /// </summary>
    [JsonProperty("ri")]
    public int RowIndex { get; set; } = -1;

    public ConditionBlockValueDataModel(string rawValue)
    {
        this.RawValue = rawValue;
    }
}
