/*
 * One template selection condition: a column name, an operator and a value text. Each setter goes
 * through SetProperty for change notification. The rule is written as three ';'-separated fields,
 * with the value escaped by Encode so that its separators survive.
 */
using System.Diagnostics;
using System.Text;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Controls;

[DebuggerDisplay("{ColumnName}, {Operator}, {Value}")]
internal class ObdenixTemplateSelectorRule : NotifyableObject
{
    #region Fields

    private string _columnName;
    private ObdenixTemplateSelectorRuleOperators _operator;
    private string _value;

    #endregion

    #region Properties

    public string ColumnName
    {
        // The getters return empty rather than null, so serialization and comparisons never see
        // null.
        get => _columnName ?? string.Empty;
        set => SetProperty(value, ref _columnName);
    }

    public ObdenixTemplateSelectorRuleOperators Operator
    {
        get => _operator;
        set => SetProperty(value, ref _operator);
    }

    public string Value
    {
        get => _value ?? string.Empty;
        set => SetProperty(value, ref _value);
    }

    #endregion

    public string ToStringRepresentation()
    {
        var sb = new StringBuilder();
        sb.Append(ColumnName).Append(";");
        sb.Append(Operator.ToString()).Append(";");
        sb.Append(Encode(Value ?? string.Empty));
        return sb.ToString();
    }

    /// <summary>
    /// Each separator character used in the formats becomes a token, e.g. "a;b" becomes
    /// "a&amp;4*!b". Decode turns each token back into its character.
    /// </summary>
    public static string Encode(string text) => (text ?? string.Empty).Replace("|", "&1*!").Replace("#", "&2*!").Replace("~", "&3*!").Replace(";", "&4*!");
    public static string Decode(string text) => (text ?? string.Empty).Replace("&1*!", "|").Replace("&2*!", "#").Replace("&3*!", "~").Replace("&4*!", ";");
}
