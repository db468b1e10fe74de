/*
 * One condition of a signal: a data type, a comparison operator, a value text and the signal type
 * it yields. A new rule starts as Number, EQ, "1", On. It is written as four ';'-separated fields
 * that ObdenixSignalRuleCollection.Parse reads back.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Obdenix.Designer.Controls;

[DebuggerDisplay("{DataType}, {Operator}, {Value}, {Type}")]
public class ObdenixSignalRule
{
    public ObdenixSignalRule()
    {
        DataType = ObdenixSignalDataTypes.Number;
        Operator = ObdenixSignalOperator.EQ;
        Value = "1";
        Type = ObdenixSignalTypes.On;
    }

    public ObdenixSignalDataTypes DataType { get; set; }
    public ObdenixSignalOperator Operator { get; set; }
    public string Value { get; set; }
    public ObdenixSignalTypes Type { get; set; }

    public string ToStringRepresentation()
    {
        StringBuilder res = new StringBuilder();
        // Only the first letter of the enum name is written, e.g. Number gives "N", which is the
        // letter Parse matches.
        res.Append(DataType.ToString().Substring(0, 1)).Append(";");
        res.Append(Operator.ToString()).Append(";");
        // A null Value is written as empty; Parse reverses ObdenixSignalBlock.Encode with Decode.
        res.Append(ObdenixSignalBlock.Encode(Value ?? string.Empty)).Append(";");
        res.Append(Type.ToString());
        return res.ToString();
    }
}
