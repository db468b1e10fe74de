/*
 * Defines a statement block that assigns a value to one column of the first or last row of a
 * chosen list and emits the matching Lua assignment. The constructor fills a LIST dropdown from
 * DataHelper's list names, loads the first list's column-to-type map, and uses the first column's
 * type to set the VALUE input's check. Two selection handlers keep that state in step: changing
 * the list reloads the map and the column options, and changing the column sets the VALUE check
 * again. GenerateCode reads the three fields and the VALUE input to build one Lua line.
 */
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks;

[BlockDescription("Sets the value of a column in the first/last element of a list.", "Statement", "LIST:Enum, COLUMN:Enum, VALUE:Any", "The datatype of the VALUE must fit to the Column type", "<block type=\"pb_set_listitem_column\" data=\"False~True\"> <field name=\"LIST\">MyList</field> <field name=\"COLUMN\">mystr</field> <field name=\"INDEX\">FIRST</field> <value name=\"VALUE\"> <block type=\"text_2\"> <field name=\"TEXT\">Hello</field> </block> </value></block>")]
[TypeName("pb_set_listitem_column")]
public class PBSetListItemColumnBlock : ListBlock
{
    /// <summary>
    /// Column name to type for the currently selected list, replaced whenever the list selection
    /// changes and read by both handlers to pick the VALUE check; it stays null when no lists
    /// exist.
    /// </summary>
    private IReadOnlyDictionary<string, Type> _columnTypeMap;

    /// <summary>
    /// Keys of _columnTypeMap, used as the COLUMN options and for the test that keeps the old
    /// column selected after the list changes.
    /// </summary>
    private string[] _columns;

    public PBSetListItemColumnBlock(Workspace workspace, string typeName, string id, string data)
        : base(workspace, typeName, id, data)
    {
        // The two flags parsed from the block's data string filter which lists are offered in the
        // dropdown.
        var (onlyValid, onlyNotReadOnly) = data.SplitData(true, true);
        Lists = DataHelper.GetListNames(onlyValid, onlyNotReadOnly);

        var list = Lists == null || Lists.Length == 0 ? string.Empty : Lists[0];

        string column = null;
        Type columnType = null;

        FieldDropdown listDropdown;
        FieldDropdown columnDropdown = null;
        // With no lists the block is marked invalid, the list dropdown is empty and neither
        // selection handler is attached.
        if (Lists == null || Lists.Length == 0)
        {
            SetIsValid(false);
            listDropdown = new FieldDropdown();
        }
        else
        {
            list = Lists[0];
            listDropdown = new FieldDropdown(Lists, list);
            listDropdown.Control.SelectionChanged += OnListFieldSelectionChanged;
            _columnTypeMap = DataHelper.GetListColumnTypeMap(list);
            _columns = _columnTypeMap.Select(kvp => kvp.Key).ToArray();

            if (_columns == null || _columns.Length == 0)
            {
                SetIsValid(false);
                columnDropdown = new FieldDropdown();
            }
            else
            {
                // The first column is preselected and its type sets the initial VALUE check; with
                // no columns, columnType stays null and that null is what reaches
                // ConvertTypeToCheckType below.
                column = _columns[0];
                columnType = _columnTypeMap[column];
                columnDropdown = new FieldDropdown(_columns, column);
            }
            columnDropdown.Control.SelectionChanged += OnColumnFieldSelectionChanged;
        }

        // LIST, COLUMN and INDEX are the names GenerateCode reads back; INDEX stores FIRST or LAST
        // whatever the localised label says.
        AppendDummyInput()
            .AppendField(Loc("_General_InList"))
            .AppendField(listDropdown, "LIST")
            .AppendField(Loc("_General_InColumn"))
            .AppendField(columnDropdown, "COLUMN")
            .AppendField(Loc("_General_Set2"))
            .AppendFieldDropdown(new OptionList
            {
                { Loc("_General_FirstRow"), "FIRST" },
                { Loc("_General_LastRow"), "LAST" }
            }, "INDEX");

        AppendValueInput("VALUE")
            .SetCheck(DataHelper.ConvertTypeToCheckType(columnType))
            .AppendField(Loc("_General_ToValue"));

        SetColour(Constants.BlocksHueSetList);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_SetColumnInTheSpecifiedList_"));
    }

    private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The COLUMN options are rebuilt for the newly selected list, and the previous column is
        // kept only if the new list also has a column of that name; otherwise null is passed as
        // the selection.
        var listName = (string)(GetField("LIST") as FieldDropdown).GetValue();
        var columnField = GetField("COLUMN") as FieldDropdown;

        var oldVal = (string)columnField.GetValue();

        _columnTypeMap = DataHelper.GetListColumnTypeMap(listName);
        _columns = _columnTypeMap.Select(kvp => kvp.Key).ToArray();

        columnField.SetOptions(_columns, _columns.Contains(oldVal) ? oldVal : null);

        // The selection is read back after SetOptions because the dropdown decides which option is
        // active when null was passed; the VALUE check changes only if that column is in the new
        // map.
        var column = (string)columnField.GetValue();
        if (column is not null && _columnTypeMap.ContainsKey(column))
        {
            var type = _columnTypeMap[column];
            GetInput("VALUE").SetCheck(DataHelper.ConvertTypeToCheckType(type));
        }
    }

    private void OnColumnFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var field = GetField("COLUMN") as FieldDropdown;
        // While SetOptions is replacing the options, this handler returns early; the list handler
        // then sets the VALUE check itself once the new map is in place.
        if (field.ResettingOptions)
        {
            return;
        }

        var column = (string)GetFieldValue("COLUMN");
        if (column is not null && _columnTypeMap.ContainsKey(column))
        {
            var type = _columnTypeMap[column];
            GetInput("VALUE").SetCheck(DataHelper.ConvertTypeToCheckType(type));
        }
    }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");
        var index = (string)GetFieldValue("INDEX");
        var column = (string)GetFieldValue("COLUMN");

        // When ValueToCode yields null for VALUE, the Lua empty string literal is used instead.
        var value = Blockx.Lua.ValueToCode(this, "VALUE", Order.Atomic) ?? "''";

        // A missing list or column produces a Lua comment line in place of the assignment.
        if (string.IsNullOrEmpty(list) || string.IsNullOrEmpty(column))
        {
            return "-- !!! The block lacks the list !!!\n";
        }

        // The INDEX value is lowercased to form the Lua member, e.g. LIST MyList, COLUMN mystr,
        // INDEX FIRST gives "data.MyList.first.mystr = " followed by the VALUE code.
        return $"data.{list}.{index.ToLowerInvariant()}.{column} = {value}\n";
    }
}
