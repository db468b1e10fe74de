/*
 * Defines an expression block that reads one String column, given by the data string, from an edge
 * box in an edge list. When that column is Text, LIST offers only Edge1 lists; otherwise it offers
 * all edge lists. EDGE starts with the first list's boxes and is reloaded when LIST changes.
 * GenerateCode emits data.<list>.<edge>.<column>, or an empty Lua string when a part is missing.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_edge_get_listitem_string_column", "pb_edge_get_listitem_string_column_2")]
[BlockDescription("Edge not supported")]
public class PBEdgeGetListItemStringColumnBlock : ListBlock
{
    /// <summary>
    /// The column name from the data argument. It is used in the emitted path and in the label and
    /// tooltip keys.
    /// </summary>
    private string _column;

    public PBEdgeGetListItemStringColumnBlock(Workspace workspace, string typeName, string id, string data) : base(
        workspace, typeName, id, data)
    {
        // The comparison ignores case, so text or TEXT also restricts LIST to Edge1 lists. Null or
        // empty data takes the other branch.
        if (!string.IsNullOrEmpty(data) && data.Equals("Text", StringComparison.InvariantCultureIgnoreCase))
        {
            Lists = DataHelper.GetEdgeListNames(ObdenixEdgeType.Edge1);
        }
        else
        {
            Lists = DataHelper.GetEdgeListNames();
        }

        FieldDropdown listField;
        FieldDropdown edgeField;
        string? list;
        string? edge;

        _column = data;
        // No lists, or no boxes in the first list, makes the block invalid with an empty EDGE
        // dropdown.
        if (Lists == null || Lists.Length == 0)
        {
            SetIsValid(false);
            listField = new FieldDropdown(Array.Empty<string>());
            edgeField = new FieldDropdown(Array.Empty<string>());
        }
        else
        {
            list = Lists[0];
            listField = new FieldDropdown(Lists, list);

            var boxNames = DataHelper.GetEdgeBoxNames(list);
            if (boxNames == null || boxNames.Length == 0)
            {
                SetIsValid(false);
                edgeField = new FieldDropdown(Array.Empty<string>());
            }
            else
            {
                edge = boxNames[0];
                edgeField = new FieldDropdown(boxNames, edge);
            }
        }

        ((Selector)((Field<FlatComboBox>)listField).Control).SelectionChanged += OnListFieldSelectionChanged;

        // The label text is the localised name for this column if one exists, else the column name
        // itself.
        AppendDummyInput().AppendField(Loc("_General_On")).AppendField(listField, "LIST")
            .AppendField(edgeField, "EDGE").AppendField(Loc("_General_Get_1")).AppendField(LocOrDefault("_General_GetStringColumnInListItemOnEdgeBox_" + _column, _column));

        SetColour(Constants.BlocksHueGetList);
        SetOutput(true, "String");
        SetToolTip(LocFirst("_General_GetStringColumnInListItemOnEdgeBox_" + _column + "_ToolTip", "_General_GetStringColumnInListItemOnEdgeBox_ToolTip"));
    }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");
        var edge = (string)GetFieldValue("EDGE");

        // Returns two single quotes, an empty Lua string, as the String fallback. For example,
        // list L1, edge Box3 and column Text give data.L1.Box3.Text.
        if (list.IsNullOrEmpty() || edge.IsNullOrEmpty() || _column == null)
            return ("''", Order.Atomic);

        return ($"data.{list}.{edge}.{_column}", Order.Atomic);
    }

    private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the EDGE options change here; validity keeps its earlier value.
        var newListValue = ((FieldDropdown)GetField("LIST")!).GetValue() as string;

        string[] options = newListValue.IsNullOrEmpty() ? Array.Empty<string>() : DataHelper.GetEdgeBoxNames(newListValue);

        ((FieldDropdown)GetField("EDGE")!).SetOptions(options);
    }
}
