/*
 * Builds a Number-output block that lets the user pick a list with number columns, one of its
 * number columns and an aggregate (min, max, sum or distinct count), and emits a Lua call on that
 * list. The constructor fills the list dropdown and seeds the column dropdown from the first list.
 * Changing the list rebuilds the column options through OnListFieldSelectionChanged. GenerateCode
 * reads the three fields back and falls back to the literal 0 when the list or the column is
 * empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks;

[BlockDescription("Retrieves the desired minimum, maximum, sum or unique count of the specified column.", "Number", "LIST:Enum; COLUMN:Enum (Number column); FUNC:Enum (MIN|MAX|SUM|COUNTDISTINCT)", "<block type=\"pb_log_text\"> <value name=\"VALUE\"> <block type=\"text_2\"> <field name=\"TEXT\">The minimum value of MyList in column mynum is: </field> <value name=\"VALUE\"> <block type=\"pb_list_aggregate_method_fix\" data=\"false~true\"> <field name=\"LIST\">MyList</field> <field name=\"COLUMN\">mynum</field> <field name=\"FUNC\">MIN</field> </block> </value> </block> </value></block>")]
[TypeName("pb_list_aggregate_method_fix", "pb_list_aggregate_method_fix_2")]
class PBListAggregateMethodFixBlock : ListBlock
{
    public PBListAggregateMethodFixBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
    {
        (bool showOnlyDataSources, bool showOnlyInternalLists) = DataHelper.SplitData(data, true, true);

        Lists = DataHelper.GetListNamesContainingNumberColumns(showOnlyDataSources, showOnlyInternalLists);

        string? selectListName = null;
        FieldDropdown listDropdown;
        // With no eligible list the block is marked invalid and gets an empty dropdown, so no list
        // is preselected for the column lookup below.
        if (Lists == null || Lists.Length == 0)
        {
            SetIsValid(false);
            listDropdown = new FieldDropdown([]);
        }
        else
        {
            selectListName = Lists[0];
            listDropdown = new FieldDropdown(Lists, selectListName);
        }

        // Column options are set once below from selectListName; this handler keeps them in step
        // with later list changes.
        listDropdown.Control.SelectionChanged += OnListFieldSelectionChanged;

        AppendDummyInput()
            .AppendField(Loc("_General_FromList"))
            .AppendField(listDropdown, "LIST")
            .AppendField(Loc("_General_InColumn"))
            .AppendFieldDropdown(DataHelper.GetListNumberColumnNames(selectListName!), "COLUMN")
            .AppendField(Loc("_General_Get_1"))
            .AppendFieldDropdown(new OptionList
            {
                { Loc("_General_Min"), "MIN" },
                { Loc("_General_Max"), "MAX" },
                { Loc("_General_Sum"), "SUM" },
                { Loc("PBListAggregateMethodFixBlock_CountDistinct"), "COUNTDISTINCT" }
            }, "FUNC");


        SetColour(Constants.BlocksHueGetList);
        SetOutput(true, DataHelper.DataTypeNumber);
        SetToolTip(Loc("_General_CallAnAggregateFunctionOnTheListAndReturnValue_"));
    }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");
        var field = (string)GetFieldValue("COLUMN");
        var function = (string)GetFieldValue("FUNC");

        if (list.IsNullOrEmpty() || field.IsNullOrEmpty())
            return ("0", Order.Atomic);

        // FUNC is lower-cased to form the Lua method name: LIST MyList, COLUMN mynum and FUNC MIN
        // give data.MyList.min('mynum').
        return ($"data.{list}.{function?.ToLowerInvariant()}('{field}')", Order.Atomic);
    }

    private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selectedList = (string?)((FieldDropdown?)GetField("LIST"))?.GetValue();
        // An empty selection gives an empty option set and skips the column lookup.
        var columnNames = selectedList.IsNullOrEmpty() ? [] : DataHelper.GetListNumberColumnNames(selectedList);
        ((FieldDropdown?)GetField("COLUMN"))?.SetOptions(columnNames);
    }
}
