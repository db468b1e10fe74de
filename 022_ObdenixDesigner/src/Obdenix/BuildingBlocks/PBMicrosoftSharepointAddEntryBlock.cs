/*
 * Builds a statement block that appends one row to a SharePoint list data element, with one value
 * input per list column. The constructor fills a dropdown with the names of list elements of that
 * type and builds inputs for the first one; changing the selection rebuilds the inputs and raises
 * change events. Inputs are named _p plus the column's position, and columns named ID are skipped
 * while still using up a position, so GenerateCode, walking the same column list, finds each
 * column's input by the same index. The result is a Lua table constructor passed to appendentry on
 * data.<list>.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System;
using System.Text;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_microsoft_sharepoint_add_entry")]
[BlockDescription("Adds a new entry to a Microsoft SharePoint list.", "Statement", "SITE:String, LISTNAME:String, VALUES:List", 
    usageDescription: "Only possible for MicrosoftSharepointListElementInfo",
    example: "<block type=\"pb_microsoft_sharepoint_add_entry\"> <field name=\"LIST\">MySPList</field> <value name=\"_p0\"> <block type=\"logic_boolean\" inputsInline=\"False\"> <field name=\"BOOL\">TRUE</field> </block> </value> <value name=\"_p2\"> <block type=\"math_number\"> <field name=\"NUM\">12</field> </block> </value> <value name=\"_p3\"> <block type=\"text_2\"> <field name=\"TEXT\">Hello</field> </block> </value> <value name=\"_p4\"> <block type=\"text_2\"> <field name=\"TEXT\">World</field> </block> </value></block>")]
public class PBMicrosoftSharepointAddEntryBlock : ListBlock
{
    public PBMicrosoftSharepointAddEntryBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        Lists = DataHelper.GetDataElementNamesOfType<MicrosoftSharepointListElementInfo>();
        string firstListName = null;
        FieldDropdown listFieldDropdown = null;
        // With no lists the block is invalid, the dropdown is empty and firstListName stays null,
        // which makes the UpdateInputs call below add no inputs.
        if (Lists == null || Lists.Length == 0)
        {
            SetIsValid(false);
            listFieldDropdown = new FieldDropdown(Array.Empty<string>());
        }
        else
        {
            firstListName = Lists[0];
            listFieldDropdown = new FieldDropdown(Lists, firstListName);
        }

        AppendDummyInput()
            .AppendField(Loc("_General_InSharepointList"))
            .AppendField(listFieldDropdown, "LIST")
            .AppendField(Loc("_General_AppendEntry"));
        // raiseEvent is false during construction, so no change events fire before the block is
        // fully set up.
        UpdateInputs(firstListName, false);

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("SnippetsCollection_AddRowToSharepointList"));
        // The handler is attached only after the initial inputs exist, so building them does not
        // trigger a rebuild.
        listFieldDropdown.Control.SelectionChanged += OnListFieldSelectionChanged;
    }

    public override CodeInfo GenerateCode()
    {
        string listName = (string)GetFieldValue("LIST");
        // Columns are fetched again at generation time, so the output follows the list's current
        // columns.
        ListElementColumnInfo[] columns = DataHelper.GetListColumns(listName);
        StringBuilder sb = new StringBuilder();
        sb.Append("data.").Append(listName).Append(".appendentry({ ");

        int i = 0;
        foreach (ListElementColumnInfo column in columns)
        {
            // ignore ID fields
            if ("ID".Equals(column.Name, StringComparison.OrdinalIgnoreCase))
            {
                // The index still advances on a skipped ID column, keeping _p numbering aligned
                // with UpdateInputs; e.g. columns ID, Title, Count map to _p1 and _p2.
                i++;
                continue;
            }

            sb.Append(column.Name).Append("=");

            // value from block at that position
            string code = Lua.ValueToCode(this, $"_p{i}", Order.None);
            if (code != null)
            {
                sb.Append(code);
            }
            // no value from block -> generate one from input fields
            else
            {

                // Unconnected inputs get a default by type: String gives '', Number gives 0,
                // Boolean gives false; any other type leaves nothing after =.
                if (column.DataType == DataElementInfoTypes.String)
                {
                    sb.Append("'");
                }
                if (column.DataType == DataElementInfoTypes.Number)
                {
                    sb.Append("0");
                } else if (column.DataType == DataElementInfoTypes.Boolean)
                {
                    sb.Append("false");
                }
                if (column.DataType == DataElementInfoTypes.String)
                {
                    sb.Append("'");
                }
            }

            // A separator follows every column except the one at the last index, e.g. for Title
            // and Count: Title=..., Count=... .
            if (i < columns.Length - 1)
            {
                sb.Append(", ");
            }
            i++;
        }

        sb.AppendLine(" })");
        return sb.ToString();
    }

    protected virtual void UpdateInputs(string list, bool raiseEvent = true)
    {
        if (list.IsNotNullOrWhiteSpace())
        {
            // Existing _p inputs are removed first so switching lists does not leave the previous
            // list's columns behind.
            RemoveInputWhereNameStartsWith("_p", true, true);

            int i = 0;

            foreach (ListElementColumnInfo column in DataHelper.GetListColumns(list))
            {
                // ignore ID fields
                if ("ID".Equals(column.Name, StringComparison.OrdinalIgnoreCase))
                {
                    i++;
                    continue;
                }
                // The check is the column type's name, so only blocks whose output matches that
                // type connect; the label is the column name.
                AppendValueInput($"_p{i}").SetCheck(column.DataType.ToString()).AppendField(column.Name);
                i++;
            }

            if (raiseEvent)
            {
                // Only after a user-driven rebuild is the layout refreshed and a custom change
                // event raised.
                UpdateAfterContentChange();
                Events.RaiseBlockChangedCustomEvent(this, new PBHubListAddListItemFixCustomEventInfo());
            }
        }
    }

    /// <summary>
    /// Copies the selected list name onto the marker block so it shows the same list.
    /// </summary>
    protected override void UpdateDynamicInputsForMarker(Block markerBlock)
    {
        markerBlock.SetFieldValue(GetFieldValue("LIST"), "LIST");
    }

    /// <summary>
    /// Re-reads the new selection and rebuilds the inputs with events enabled.
    /// </summary>
    private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        string list = (string)GetFieldValue("LIST");
        UpdateInputs(list);
    }             
}
