/*
 * Defines a statement block that assigns a value to one column of the list row at a position
 * computed by a connected INDEX block, and emits the Lua assignment for it. The constructor offers
 * the list names from DataHelper, loads the first list's column-to-type map and uses the first
 * column's type as the VALUE input's check. A list-change handler reloads the map and column
 * options, and a column-change handler re-derives the VALUE check from the shared map.
 * GenerateCode combines the INDEX and VALUE code with the LIST and COLUMN fields into one Lua
 * line, or into a Lua comment when a field is empty.
 */
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks;

[BlockDescription("Sets the value of a column in an element at a specific position in the list.", "Statement", "LIST:Enum, ROW:Number, COLUMN:Enum, VALUE:Any",
    "<block type=\"pb_set_listitem_column_index\" data=\"False~True\"><field name=\"LIST\">List_Buttons</field><field name=\"COLUMN\">Status</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">i</field></block></value><value name=\"VALUE\"><block type=\"math_convert\"><value name=\"VALUE\"><block type=\"pb_get_listitem_column\" data=\"true~false\"><field name=\"LIST\">DF_Cancel</field><field name=\"COLUMN\">buttonKey</field><field name=\"INDEX\">FIRST</field></block></value></block></value><next><block type=\"pb_set_listitem_column_index\" data=\"False~True\"><field name=\"LIST\">List_Buttons</field><field name=\"COLUMN\">StatusStartTimestamp</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">i</field></block></value><value name=\"VALUE\"><block type=\"pb_get_listitem_column\" data=\"true~false\"><field name=\"LIST\">DF_Cancel</field><field name=\"COLUMN\">date</field><field name=\"INDEX\">FIRST</field></block></value></block></next></block>")]
[TypeName("pb_set_listitem_column_index")]
public class PBSetListItemColumnIndexBlock : ListBlock
{
    /// <summary>
    /// Column name to type for the currently selected list; replaced on every list change and read
    /// by both handlers, and null when no lists exist.
    /// </summary>
    private IReadOnlyDictionary<string, Type> _columnTypeMap;

    /// <summary>
    /// Keys of _columnTypeMap, used as the COLUMN options and to decide whether the old column
    /// survives a list change.
    /// </summary>
    private string[] _columns;

    public PBSetListItemColumnIndexBlock(Workspace workspace, string typeName, string id, string data)
        : base(workspace, typeName, id, data)
    {
        // The two flags parsed from the block's data string filter which lists DataHelper returns.
        var (onlyValid, onlyNotReadOnly) = data.SplitData(true, true);
        Lists = DataHelper.GetListNames(onlyValid, onlyNotReadOnly);

        var list = Lists == null || Lists.Length == 0 ? string.Empty : Lists[0];

        string column = null;
        Type columnType = null;

        FieldDropdown listDropdown;
        FieldDropdown columnDropdown = null;
        // With no lists the block is marked invalid and gets an empty list dropdown with no
        // selection handlers attached.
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
                // The first column is preselected and its type becomes the initial VALUE check;
                // with no columns, columnType stays null and is passed on as null.
                column = _columns[0];
                columnType = _columnTypeMap[column];
                columnDropdown = new FieldDropdown(_columns, column);
            }
            columnDropdown.Control.SelectionChanged += OnColumnFieldSelectionChanged;
        }

        // INDEX is a value input, so the row position comes from a connected block; the LIST and
        // COLUMN dropdowns sit on the same row before it.
        AppendValueInput("INDEX")
            .AppendField(Loc("_General_InList"))
            .AppendField(listDropdown, "LIST")
            .AppendField(Loc("_General_InColumn"))
            .AppendField(columnDropdown, "COLUMN")
            .AppendField(Loc("_General_SetRow_"));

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
        // The COLUMN options are rebuilt for the new list, and the previous column stays selected
        // only when the new list has a column with the same name.
        var listName = (string)(GetField("LIST") as FieldDropdown).GetValue();
        var columnField = GetField("COLUMN") as FieldDropdown;

        var oldVal = (string)columnField.GetValue();

        _columnTypeMap = DataHelper.GetListColumnTypeMap(listName);
        _columns = _columnTypeMap.Select(kvp => kvp.Key).ToArray();

        columnField.SetOptions(_columns, _columns.Contains(oldVal) ? oldVal : null);

        // Read after SetOptions, since passing null leaves the choice of the active option to the
        // dropdown; the VALUE check is updated only for a column present in the new map.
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
        // While the list handler is replacing the options, this handler returns early; the list
        // handler sets the VALUE check after the new map is loaded.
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
        // If ValueToCode yields null for INDEX, "0" is used as the row expression.
        var index = Blockx.Lua.ValueToCode(this, "INDEX", Order.Atomic) ?? "0";
        var list = (string)GetFieldValue("LIST");
        var column = (string)GetFieldValue("COLUMN");

        // If ValueToCode yields null for VALUE, the Lua empty string literal is used.
        var value = Blockx.Lua.ValueToCode(this, "VALUE", Order.Atomic) ?? "''";

        // A missing list or column produces a Lua comment line instead of an assignment.
        if (string.IsNullOrEmpty(list) || string.IsNullOrEmpty(column))
        {
            return "-- !!! The block lacks the list !!!\n";
        }

        // The INDEX code goes between brackets; e.g. LIST List_Buttons, COLUMN Status and an INDEX
        // block yielding i give "data.List_Buttons[i].Status = " followed by the VALUE code.
        return $"data.{list}[{index}].{column} = {value}\n";
    }
}
