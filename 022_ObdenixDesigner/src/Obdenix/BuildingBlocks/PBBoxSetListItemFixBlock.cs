/*
 * Defines a statement block that overwrites a whole entry of a box list at a given index and emits
 * Lua for it. The constructor fills LIST with box list names, and UpdateInputs appends one value
 * input per column of the chosen list, named _p0, _p1 and so on in column order. Changing LIST
 * reruns UpdateInputs, which also raises a change event. GenerateCode walks the same column order,
 * so each _pN input lines up with the Nth column in the emitted setentry table.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obdenix.Designer;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_box_set_listitem_fix", "pb_box_set_listitem_fix_2")]
[BlockDescription("Sets the values in the specified line.", "Statement", "INDEX:dynamic; LIST:Enum", "<block type=\"pb_box_set_listitem_fix\"><field name=\"LIST\">BoxListVariableData</field><value name=\"INDEX\"><block type=\"math_convert\"><value name=\"VALUE\"><block type=\"pb_get_screen_control_property\" data=\"Screen1~RowIndex_Textbox~_General_Text_1~text~String~TONUMBER~LENGTHOF#TONUMBER\" /></value></block></value></block>")]
public class PBBoxSetListItemFixBlock : ListBlock
{
    public PBBoxSetListItemFixBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName,
        id)
    {
       Lists = DataHelper.GetPBBoxNamesForList();

        FieldDropdown listField;

        string? list = null;
        // Without any box list, the block is invalid, LIST is empty and list stays null.
        if (Lists == null || Lists.Length == 0)
        {
            SetIsValid(false);
            listField = new FieldDropdown(Array.Empty<string>());
        }
        else
        {
            list = Lists[0];
            listField = new FieldDropdown(Lists, list);
        }
        ((Selector)((Field<FlatComboBox>)listField).Control).SelectionChanged += OnListFieldSelectionChanged;

        AppendValueInput("INDEX").AppendField(Loc("_General_InList")).AppendField(listField, "LIST")
            .AppendField(Loc("_General_SetItemAtIndex"));

        // Builds the column inputs without raising events while the block is still being
        // constructed. With a null list, nothing is appended.
        UpdateInputs(list, false);
    
        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_SetItemInSelectedList_"));
    }

    /// <summary>
    /// Does nothing for a null or blank list name. Otherwise it first removes every existing _p
    /// input, so switching lists replaces the inputs rather than adding to them. It then appends
    /// one input per column, using the column's DataType name as the input check.
    /// </summary>
    protected virtual void UpdateInputs(string list, bool raiseEvent = true)
    {
        if (list.IsNotNullOrWhiteSpace())
        {
            RemoveInputWhereNameStartsWith("_p");

            var pIndex = 0;
            foreach (var listColumnInfo in DataHelper.GetListColumns(list))
            {
                AppendValueInput("_p" + pIndex++).SetCheck(listColumnInfo.DataType.ToString())
                    .AppendField(listColumnInfo.Name);
            }

            if (raiseEvent)
            {
                UpdateAfterContentChange();
                Events.RaiseBlockChangedCustomEvent(this, new PBAddListItemCustomEventInfo());
            }
        }
    }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");

        if (list == null)
            return "-- !!! The block lacks the list !!!\n";

        // INDEX defaults to 0 when nothing is connected.
        var index = Lua.ValueToCode(this, "INDEX", Order.None) ?? "0";
        var columns = DataHelper.GetListColumns(list);

        var sbLine = new StringBuilder();
        sbLine.Append("data.").Append(list).Append(".setentry(").Append(index).Append(", { ");

        int i = 0;
        foreach (var column in columns)
        {
            sbLine.Append(column.Name);
            sbLine.Append("=");
            // Reads _p0, _p1 and so on in the same order UpdateInputs created them, so i must
            // advance once per column.
            var paramCode = Lua.ValueToCode(this, "_p" + i, Order.Additive);
            if (paramCode != null)
            {
                sbLine.Append(paramCode);
            }
            else
            {
                // An unconnected column input gets a typed default: '' for String, 0 for Number,
                // false for Boolean. Any other type gets nothing after the equals sign.
                if (column.DataType == DataElementInfoTypes.String)
                    sbLine.Append("'");
                if (column.DataType == DataElementInfoTypes.Number)
                {
                    sbLine.Append("0");
                }
                else if (column.DataType == DataElementInfoTypes.Boolean)
                {
                    sbLine.Append("false");
                }
                if (column.DataType == DataElementInfoTypes.String)
                    sbLine.Append("'");
            }

            // Adds a comma after every column but the last. With three columns, i is 0 and 1 for
            // the first two (both below 2) and 2 for the last.
            if (i++ < (columns.Length - 1))
            {
                sbLine.Append(", ");
            }
        }

        // For list Items with columns Name (String) and Qty (Number), INDEX giving 3 and nothing
        // else connected, the result is data.Items.setentry(3, { Name='', Qty=0 }).
        sbLine.AppendLine(" })");

        return sbLine.ToString();
    }

    private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A changed list rebuilds the column inputs and raises the change event.
        var listValue = ((FieldDropdown)GetField("LIST")!).GetValue() as string;
        UpdateInputs(listValue);
    }
}
