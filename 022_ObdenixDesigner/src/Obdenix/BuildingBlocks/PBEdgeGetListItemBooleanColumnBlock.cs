/*
 * Defines an expression block that reads one Boolean column, fixed by the data string at
 * construction, from an edge box in an edge list. The constructor fills LIST with edge list names
 * and EDGE with the box names of the first list; changing LIST reloads EDGE. The column label and
 * tooltip come from localisation keys built from the column name, falling back to the raw name or
 * a generic tooltip. GenerateCode emits data.<list>.<edge>.<column>.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_edge_get_listitem_boolean_column", "pb_edge_get_listitem_boolean_column_2")]
[BlockDescription("Edge not supported")]
public class PBEdgeGetListItemBooleanColumnBlock : ListBlock
{
    /// <summary>
    /// The column name taken from the data argument. It is used in the emitted path and in the
    /// localisation keys.
    /// </summary>
    private string? _column;

    public PBEdgeGetListItemBooleanColumnBlock(Workspace workspace, string typeName, string id, string data) : base(
        workspace, typeName, id, data)
    {
        Lists = DataHelper.GetEdgeListNames();

        FieldDropdown listField;
        FieldDropdown edgeField;
        string? list;
        string? edge;

        _column = data;

        // The block is invalid when there are no edge lists or when the first list has no boxes.
        // In either case EDGE starts empty.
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

        AppendDummyInput().AppendField(Loc("_General_On")).AppendField(listField, "LIST")
            .AppendField(edgeField, "EDGE").AppendField(Loc("_General_Get_1")).AppendField(LocOrDefault("_General_GetBooleanColumnInListItemOnEdgeBox_" + _column, _column!));

        SetColour(Constants.BlocksHueGetList);
        SetOutput(true, "Boolean");
        SetToolTip(LocFirst("_General_GetBooleanColumnInListItemOnEdgeBox_" + _column + "_ToolTip", "_General_GetBooleanColumnInListItemOnEdgeBox_ToolTip"));
    }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");
        var edge = (string)GetFieldValue("EDGE");
        
        // Falls back to the literal false when any part of the path is missing. For example, list
        // Line1, edge BoxA and column Alarm give data.Line1.BoxA.Alarm.
        if (list.IsNullOrEmpty() || edge.IsNullOrEmpty() || _column == null)
            return ("false", Order.Atomic);

        return ($"data.{list}.{edge}.{_column}", Order.Atomic);
    }

    private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Replaces the EDGE options with the boxes of the new list, or with none when nothing is
        // selected. Validity is not updated here.
        var newListValue = ((FieldDropdown)GetField("LIST")!).GetValue() as string;

        string[] options = newListValue.IsNullOrEmpty() ? Array.Empty<string>() : DataHelper.GetEdgeBoxNames(newListValue);

        ((FieldDropdown)GetField("EDGE")!).SetOptions(options);
    }
}
