using static Obdenix.BuildingBlocks.Blockx;
using System;
using System.Text;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// The Obdenix Hub list blocks that take one value input per column of the selected Hub list. The
/// ID column gets none, because the Hub sets the IDs; inputs are named by column position (_p0,
/// _p1, ...), ID included, as in the SharePoint list blocks.
/// </summary>
public abstract class PBHubListItemFixBlockBase : ListBlock
{
    protected PBHubListItemFixBlockBase(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
    }

    /// <summary>
    /// The LIST dropdown over the Hub lists, the first one selected; with none the block is
    /// invalid.
    /// </summary>
    protected FieldDropdown CreateListField()
    {
        Lists = DataHelper.GetHubListNames();
        FieldDropdown listField;
        if (Lists.Length == 0)
        {
            SetIsValid(false);
            listField = new FieldDropdown(Array.Empty<string>());
        }
        else
        {
            listField = new FieldDropdown(Lists, Lists[0]);
        }
        listField.Control.SelectionChanged += OnListFieldSelectionChanged;
        return listField;
    }

    protected void UpdateInputs(string list, bool raiseEvent = true)
    {
        if (list.IsNotNullOrWhiteSpace())
        {
            RemoveInputWhereNameStartsWith("_p");
            int pIndex = 0;
            foreach (ListElementColumnInfo column in DataHelper.GetListColumns(list))
            {
                if (!column.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    AppendValueInput("_p" + pIndex).SetCheck(column.DataType.ToString()).AppendField(column.Name);
                }
                pIndex++;
            }

            if (raiseEvent)
            {
                UpdateAfterContentChange();
                Events.RaiseBlockChangedCustomEvent(this, new PBHubListAddListItemFixCustomEventInfo());
            }
        }
    }

    /// <summary>
    /// The row as a Lua table, e.g. "{ Name='', Count=0 }"; an unconnected input gets '' for
    /// strings, 0 for numbers and false for booleans.
    /// </summary>
    protected string RowToCode(string list)
    {
        var sb = new StringBuilder("{ ");
        bool first = true;
        int pIndex = 0;
        foreach (ListElementColumnInfo column in DataHelper.GetListColumns(list))
        {
            if (!column.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
            {
                if (!first)
                {
                    sb.Append(", ");
                }
                first = false;
                sb.Append(column.Name).Append("=");
                var value = Lua.ValueToCode(this, "_p" + pIndex, Order.Atomic);
                if (value != null) sb.Append(value);
                else if (column.DataType == DataElementInfoTypes.Number) sb.Append("0");
                else if (column.DataType == DataElementInfoTypes.Boolean) sb.Append("false");
                else sb.Append("''");
            }
            pIndex++;
        }
        return sb.Append(" }").ToString();
    }

    protected override void UpdateDynamicInputsForMarker(Block markerBlock)
    {
        markerBlock.SetFieldValue(GetFieldValue("LIST"), "LIST");
    }

    private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateInputs((string)GetFieldValue("LIST"));
    }
}

[TypeName("pb_hublist_add_listitem_fix")]
[BlockDescription("Appends an entry with the specified values to the selected Obdenix Hub list.", "Statement", "LIST:Enum; VALUES:List")]
public class PBHubListAddListItemFixBlock : PBHubListItemFixBlockBase
{
    public PBHubListAddListItemFixBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        AppendDummyInput()
            .AppendField(Loc("_General_InHubList"))
            .AppendField(CreateListField(), "LIST")
            .AppendField(Loc("_General_AppendEntry"));
        UpdateInputs(Lists.Length > 0 ? Lists[0] : null, false);

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_AppendEntryToHubList_"));
    }

    public override CodeInfo GenerateCode()
    {
        string list = GetFieldValue<string>("LIST");
        if (list == null) return "-- !!! The block lacks the list !!!\n";

        return $"data.{list}.appendentry({RowToCode(list)})\n";
    }
}

[TypeName("pb_hublist_add_listitem_fix_with_return")]
[BlockDescription("Appends an entry with the specified values to the selected Obdenix Hub list and returns its ID.", "Number", "LIST:Enum; VALUES:List")]
public class PBHubListAddListItemFixWithReturnBlock : PBHubListItemFixBlockBase
{
    public PBHubListAddListItemFixWithReturnBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        AppendDummyInput()
            .AppendField(Loc("_General_InHubList"))
            .AppendField(CreateListField(), "LIST")
            .AppendField(Loc("_General_AppendEntry"));
        UpdateInputs(Lists.Length > 0 ? Lists[0] : null, false);

        SetColour(Constants.BlocksHueFunctions);
        SetOutput(true, "Number");
        SetToolTip(Loc("_General_AppendEntryToHubList_"));
    }

    public override CodeInfo GenerateCode()
    {
        string list = GetFieldValue<string>("LIST");
        // appendentry returns the ID the Hub gave the new entry, or -1.
        return ($"data.{list}.appendentry({RowToCode(list)})", Order.High);
    }
}

[TypeName("pb_hublist_set_listitem_fix")]
[BlockDescription("Sets the values of the entry with the specified ID in the selected Obdenix Hub list.", "Statement", "INDEX:Number; LIST:Enum; VALUES:List")]
public class PBHubListSetListItemFixBlock : PBHubListItemFixBlockBase
{
    public PBHubListSetListItemFixBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        AppendValueInput("INDEX")
            .SetCheck("Number")
            .AppendField(Loc("_General_InHubList"))
            .AppendField(CreateListField(), "LIST")
            .AppendField(Loc("_General_SetItemAtIndex"));
        UpdateInputs(Lists.Length > 0 ? Lists[0] : null, false);

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_SetEntryInHubList_"));
    }

    public override CodeInfo GenerateCode()
    {
        string list = GetFieldValue<string>("LIST");
        if (list == null) return "-- !!! The block lacks the list !!!\n";

        var index = Lua.ValueToCode(this, "INDEX", Order.None) ?? "0";
        return $"data.{list}.setentry({index}, {RowToCode(list)})\n";
    }
}

[TypeName("pb_hublist_remove_listitem_fix")]
[BlockDescription("Removes the entry with the specified ID from the selected Obdenix Hub list.", "Statement", "INDEX:Number; LIST:Enum")]
public class PBHubListRemoveListItemFixBlock : ListBlock
{
    public PBHubListRemoveListItemFixBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        Lists = DataHelper.GetHubListNames();
        if (Lists.Length == 0)
        {
            SetIsValid(false);
        }

        AppendValueInput("INDEX")
            .SetCheck("Number")
            .AppendField(Loc("_General_InHubList"))
            .AppendFieldDropdown(Lists, "LIST")
            .AppendField(Loc("_General_RemoveItemAtIndex"));

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_RemoveEntryFromHubList_"));
    }

    public override CodeInfo GenerateCode()
    {
        string list = GetFieldValue<string>("LIST");
        if (list == null) return "-- !!! The block lacks the list !!!\n";

        var index = Lua.ValueToCode(this, "INDEX", Order.None) ?? "0";
        return $"data.{list}.removeentry({index})\n";
    }
}

[TypeName("pb_hublist_clear_list")]
[BlockDescription("Removes all entries from the selected Obdenix Hub list.", "Statement", "LIST:Enum")]
public class PBHubListClearListBlock : ListBlock
{
    public PBHubListClearListBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        Lists = DataHelper.GetHubListNames();
        if (Lists.Length == 0)
        {
            SetIsValid(false);
        }

        AppendDummyInput()
            .AppendField(Loc("_General_InHubList"))
            .AppendFieldDropdown(Lists, "LIST")
            .AppendField(Loc("_General_RemoveAllItems"));

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_RemoveAllItemsFromSelectedList_"));
    }

    public override CodeInfo GenerateCode()
    {
        string list = GetFieldValue<string>("LIST");
        if (list == null) return "-- !!! The block lacks the list !!!\n";

        return $"data.{list}.clearentries()\n";
    }
}

[TypeName("pb_hublist_add_variablelist")]
[BlockDescription("Appends all rows of the selected list to the selected Obdenix Hub list.", "Statement", "SOURCE:Enum; LIST:Enum")]
public class PBHubListAddVariableListBlock : ListBlock
{
    public PBHubListAddVariableListBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        Lists = DataHelper.GetHubListNames();
        if (Lists.Length == 0)
        {
            SetIsValid(false);
        }

        AppendDummyInput()
            .AppendField(Loc("_General_AddList"))
            .AppendFieldDropdown(DataHelper.GetListNames(), "SOURCE")
            .AppendField(Loc("_General_To4"))
            .AppendFieldDropdown(Lists, "LIST");

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_AddVariableListToHubList_"));
    }

    public override CodeInfo GenerateCode()
    {
        string list = GetFieldValue<string>("LIST");
        if (list == null) return "-- !!! The block lacks the list !!!\n";

        return $"data.{list}.addtohublist(data.{GetFieldValue<string>("SOURCE")})\n";
    }
}
