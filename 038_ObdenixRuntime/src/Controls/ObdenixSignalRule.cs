/*
 * Holds one condition of a signal: data type, comparison operator, value text and resulting signal
 * type. It writes them as four ';'-separated fields that ObdenixSignalRuleCollection.Parse reads
 * back.
 */
using Obdenix.Runtime.Controls;
using System.Diagnostics;

namespace Obdenix.Runtime.Controls;

[DebuggerDisplay("{DataType}, {Operator}, {Value}, {Type}")]
public class ObdenixSignalRule
{
    #region properties

    public ObdenixSignalDataTypes DataType { get; set; }

    public ObdenixSignalOperator Operator { get; set; }

    public string Value { get; set; }

    public ObdenixSignalTypes Type { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// A new rule is a Number rule that tests EQ against "1" and yields On.
    /// </summary>
    public ObdenixSignalRule()
    {
        DataType = ObdenixSignalDataTypes.Number;
        Operator = ObdenixSignalOperator.EQ;
        Value = "1";
        Type = ObdenixSignalTypes.On;
    }

    #endregion

    #region class serialization

    public string ToStringRepresentation()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // Only the first letter of the data type name is written, for example Number becomes "N".
        // Those letters are what Parse matches.
        sb.Append(DataType.ToString().Substring(0, 1)).Append(";");
        sb.Append(Operator.ToString()).Append(";");
        // A null Value is written as the encoding of an empty string, so the field is never
        // missing.
        sb.Append(ObdenixSignalBlock.Encode(Value ?? string.Empty));
        sb.Append(";");
        sb.Append(Type.ToString());
        return sb.ToString();
    }

    #endregion
}
