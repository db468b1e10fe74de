using static Obdenix.BuildingBlocks.Blockx;
using System.Text;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// Inserts a row at an index of the selected list, with one value input per column named like
/// those of the add-row block (pb_add_listitem_fix).
/// </summary>
[TypeName("pb_insert_listitem_fix")]
[BlockDescription("Inserts a line at the specified index of the list", "Statement", "INDEX:Number; VALUE:List")]
public class PBInsertListItemFixBlock : ListBlock
{
    // The data string holds the filter settings that decide which lists the dropdown offers.
    public PBInsertListItemFixBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
    {
        var (withFilterData, withRowFilter) = DataHelper.SplitData(data, true, true);

        Lists = DataHelper.GetListNames(withFilterData, withRowFilter);

        string preSelection = null;
        FieldDropdown listDropdown;
        if (Lists == null || Lists.Length == 0)
        {
            SetIsValid(false);

            listDropdown = new FieldDropdown();
        }
        else
        {
            preSelection = Lists[0];
            listDropdown = new FieldDropdown(Lists, preSelection);
        }

        listDropdown.Control.SelectionChanged += OnListFieldSelectionChanged;

        AppendValueInput("INDEX")
            .SetCheck("Number")
            .AppendField(Loc("_General_InList"))
            .AppendField(listDropdown, "LIST")
            .AppendField(Loc("_General_InsertItemAtIndex"));

        UpdateInputs(preSelection, false);

        SetColour(Constants.BlocksHueListRelated);
        SetPreviousStatement(true);
        SetNextStatement(true);

        SetToolTip(Loc("_General_InsertItemToSelectedList_"));
    }

    protected override void UpdateDynamicInputsForMarker(Block markerBlock)
    {
        markerBlock.SetFieldValue(GetFieldValue("LIST"), "LIST");
    }

    protected virtual void UpdateInputs(string list, bool raiseEvent = true)
    {
        if (list.IsNotNullOrWhiteSpace())
        {
            RemoveInputWhereNameStartsWith(DataHelper.LIST_ELEMENT_INPUT_PREFIX);

            foreach (ListElementColumnInfo column in DataHelper.GetListColumns(list))
            {
                AppendValueInput(DataHelper.LIST_ELEMENT_INPUT_PREFIX + column.Name)
                    .SetCheck(column.DataType.ToString())
                    .AppendField(column.Name);
            }

            if (raiseEvent)
            {
                UpdateAfterContentChange();
                Events.RaiseBlockChangedCustomEvent(this, new PBAddListItemCustomEventInfo());
            }
        }
    }

    // Emits "data.Parts.insert(0, { ID=5, Name='x' })"; an unconnected index inserts at 0.
    public override CodeInfo GenerateCode()
    {
        string list = GetFieldValue<string>("LIST");
        if (list == null) return "-- !!! The block lacks the list !!!\n";

        string index = Lua.ValueToCode(this, "INDEX", Order.None) ?? "0";
        ListElementColumnInfo[] columns = DataHelper.GetListColumns(list);

        var code = new StringBuilder();
        code.Append("data.").Append(list).Append(".insert(").Append(index).Append(", { ");
        for (int i = 0; i < columns.Length; i++)
        {
            ListElementColumnInfo column = columns[i];
            if (i > 0)
            {
                code.Append(", ");
            }
            code.Append(column.Name).Append("=");

            string lua = Lua.ValueToCode(this, DataHelper.LIST_ELEMENT_INPUT_PREFIX + column.Name, Order.Atomic);
            if (lua != null) code.Append(lua);
            else if (column.DataType == DataElementInfoTypes.String) code.Append("''");
            else if (column.DataType == DataElementInfoTypes.Number) code.Append("0");
            else if (column.DataType == DataElementInfoTypes.Boolean) code.Append("false");
        }
        code.AppendLine(" })");

        return code.ToString();
    }

    private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateInputs((string)((FieldDropdown)GetField("LIST"))?.GetValue());
    }
}
