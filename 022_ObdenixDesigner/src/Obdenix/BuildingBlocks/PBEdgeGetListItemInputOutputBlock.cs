/*
 * Defines an expression block, marked as no longer used, that reads a port or pin value from an
 * edge box. The block's shape depends on the type of the selected edge list, held in _edgeType.
 * For Edge1, SetEdge switches COLUMN to eight pin names with a Boolean output; for EdgeAdc, to
 * four port entries with a Number output. The constructor builds the port version first, then
 * calls SetEdge for the first list's type. Changing LIST reloads EDGE, updates validity, rereads
 * the type and calls SetEdge again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.BuildingBlocks;

using Designer.Core.Edge;

[TypeName("pb_edge_get_listitem_inputoutput", "pb_edge_get_listitem_inputoutput_2")]
[BlockDescription("Not used anymore")]
public class PBEdgeGetListItemInputOutputBlock : ListBlock
{
    /// <summary>
    /// Type of the currently selected edge list. It keeps its default value when there are no edge
    /// lists at construction.
    /// </summary>
    private ObdenixEdgeType _edgeType;

    public PBEdgeGetListItemInputOutputBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        Lists = DataHelper.GetEdgeListNames();

        FieldDropdown listField;
        FieldDropdown edgeField;
        string? list;
        string? edge;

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
            _edgeType = DataHelper.GetEdgeListType(list);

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

        // COLUMN starts with the port entries, keyed by display label. SetEdge, called at the end
        // of the constructor, may replace them, so it has to run after this field exists.
        AppendDummyInput()
            .AppendField(Loc("_General_On")).AppendField(listField, "LIST")
            .AppendField(edgeField, "EDGE")
            .AppendField(Loc("_General_Get_1")).AppendFieldDropdown(new Dictionary<string, string>
            {
                { "Port 1", "port1" },
                { "Port 2", "port2" },
                { "Port 3", "port3" },
                { "Port 4", "port4"},
            }, "COLUMN");

        SetColour(Constants.BlocksHueGetList);
        SetOutput(true, "Number");
        SetToolTip(Loc("_General_RetrievePortValueAtTheEdge"));

        SetEdge();
    }

    private void SetEdge()
    {
        // Any other edge type leaves COLUMN, the output type and the tooltip as they are.
        switch (_edgeType)
        {
            case ObdenixEdgeType.Edge1:
                SetEdge1();
                break;

            case ObdenixEdgeType.EdgeAdc:
                SetEdgeAdc();
                break;
        }
    }

    private void SetEdge1()
    {
        // The guard makes the method a no-op unless the current type is Edge1.
        if (_edgeType != ObdenixEdgeType.Edge1)
            return;
        
        SetToolTip(Loc("_General_RetrieveInputOrOutputPinAtTheEdgeBox_"));

        ((FieldDropdown)GetField("COLUMN")!).SetOptions(new[] { "IN0", "IN1", "IN2", "IN3", "OUT0", "OUT1", "OUT2", "OUT3" });
        // Switches the output check to Boolean, so while an Edge1 list is selected the block fits
        // only Boolean inputs.
        SetOutput(true, "Boolean");
    }

    private void SetEdgeAdc()
    {
        // The guard makes the method a no-op unless the current type is EdgeAdc.
        if (_edgeType != ObdenixEdgeType.EdgeAdc)
            return;

        SetToolTip(Loc("_General_RetrievePortValueAtTheEdge"));

        ((FieldDropdown)GetField("COLUMN")!).SetOptions(new Dictionary<string, string>
        {
            { "Port 1", "port1" },
            { "Port 2", "port2" },
            { "Port 3", "port3" },
            { "Port 4", "port4" },
        });
        
        // Restores the Number output, undoing SetEdge1 when the selection moves from an Edge1 list
        // back to an ADC list.
        SetOutput(true, "Number");
    }

    public override CodeInfo GenerateCode()
    {
       var list = (string)GetFieldValue("LIST");
       var edge = (string)GetFieldValue("EDGE");
       // When COLUMN has no value, the first option of the current type is used: IN0 for Edge1,
       // port1 otherwise. For example, list Lines, edge Box2 and no choice under Edge1 give
       // data.Lines.Box2.IN0.
       var column = (string)GetFieldValue("COLUMN") ?? (_edgeType == ObdenixEdgeType.Edge1 ? "IN0" : "port1");

        // A missing list or edge yields the literal false.
        if (list.IsNullOrEmpty() || edge.IsNullOrEmpty())
            return ("false", Order.Atomic);

        return ($"data.{list}.{edge}.{column}", Order.Atomic);
    }

    private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var newListValue = ((FieldDropdown)GetField("LIST")!).GetValue() as string;

        string[] options = newListValue.IsNullOrEmpty() ? Array.Empty<string>() : DataHelper.GetEdgeBoxNames(newListValue);

        var edgeField = ((FieldDropdown)GetField("EDGE")!);
        // Without boxes, the block becomes invalid. Otherwise it is marked valid again and EDGE
        // preselects the first box.
        if (options == null || options.Length == 0)
        {
            SetIsValid(false);
            edgeField.SetOptions(options);
        }
        else
        {
            SetIsValid(true);
            edgeField.SetOptions(options, options[0]);
        }

        // The type is reread after EDGE is updated, and SetEdge then reshapes COLUMN and the
        // output for it.
        _edgeType = DataHelper.GetEdgeListType(newListValue);
        SetEdge();
    }
}
