/*
 * Builds designer blocks that turn dropdown choices and connected inputs into Lua code lines for
 * edge boxes, list rows, CSV export and EtherNet/IP tag writes. Each constructor fetches its
 * options from DataHelper or ConnectionHelper and builds the dropdown fields. When there are no
 * options it marks the block invalid. Where one dropdown depends on another, it hooks the list
 * dropdown's SelectionChanged to refill that dependent dropdown. GenerateCode later reads the same
 * fields by name and returns either a statement line or an (expression, Order.Atomic) pair. When
 * required fields are empty, the statement blocks emit a "--" comment line and the Boolean getters
 * emit the literal false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.Localization;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using System.Windows.Controls;
using ValidationHelper = Obdenix.BuildingBlocks.ValidationHelper;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Statement block that plays a chosen sound on one box of an Edge1 list; the box dropdown
    /// depends on the selected list.
    /// </summary>
    [TypeName("pb_edge_playsound", "pb_edge_playsound_2"), BlockDescription("Edge not supported")]
    public class PBEdgePlaySoundBlock : ListBlock
    {
        public PBEdgePlaySoundBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            // Only lists of type Edge1 are offered; the first one becomes the initial selection
            // and decides which boxes are listed.
            this.Lists = DataHelper.GetEdgeListNames(ObdenixEdgeType.Edge1);

            FieldDropdown listField;
            FieldDropdown edgeField;

            string list;
            string edge;

            // With no list the block is marked invalid and both dropdowns are built without
            // options, so GenerateCode later sees empty fields and emits the placeholder comment
            // instead of a call.
            if (this.Lists == null || this.Lists.Length == 0)
            {
                SetIsValid(false);

                list = null;
                edge = null;

                listField = new FieldDropdown();
                edgeField = new FieldDropdown();
            }
            else
            {
                list = this.Lists[0];

                listField = new FieldDropdown(this.Lists, list);

                // The box names of the preselected list fill the EDGE dropdown, and the first box
                // is preselected.
                string[] boxNames = DataHelper.GetEdgeBoxNames(list);

                if (boxNames == null || boxNames.Length == 0)
                {
                    SetIsValid(false);
                    
                    edge = null;

                    edgeField = new FieldDropdown();
                }
                else
                {
                    edge = boxNames[0];

                    edgeField = new FieldDropdown(boxNames, edge);
                }
            }

            // The handler looks up LIST and EDGE by name, so those names must stay the same in the
            // AppendField calls, the handler and GenerateCode.
            listField.Control.SelectionChanged += OnListFieldSelectionChanged;

            // The SOUND options are the names of the EdgeSoundEfxEnum members, and the chosen name
            // is placed into the generated call as it is.
            AppendDummyInput()
                .AppendField(this.Loc("_General_On"))
                .AppendField(listField, "LIST")
                .AppendField(edgeField, "EDGE")
                .AppendField(this.Loc("_General_PlaySound_2"))
                .AppendFieldDropdown(Enum.GetNames(typeof (EdgeSoundEfxEnum)), "SOUND");

            this.SetColour(Constants.BlocksHueFunctions);

            SetPreviousStatement(true);
            SetNextStatement(true);

            SetToolTip(this.Loc("_General_PlayDefinedSoundOnTheEdgeBox_"));
        }

        /// <summary>
        /// Builds one statement line: for list Boxes, box Box1 and sound Warning1 it returns
        /// data.Boxes.Box1.playsound('Warning1') followed by a newline.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string list = (string) this.GetFieldValue("LIST");
            string edge = (string) this.GetFieldValue("EDGE");
            // Both fields are empty when the constructor found no list or no boxes.
            if (list.IsNullOrEmpty() || edge.IsNullOrEmpty())
                return "-- !!! The block lacks the list !!!\n";

            // Falls back to Warning1 when no sound is selected.
            string sound = (string) this.GetFieldValue("SOUND") ?? EdgeSoundEfxEnum.Warning1.ToString();

            return $"data.{list}.{edge}.playsound('{sound}')\n";
        }

        /// <summary>
        /// Refills the EDGE dropdown from the newly selected list; an empty selection leaves it
        /// with no options.
        /// </summary>
        private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string list = (string) ((FieldDropdown) this.GetField("LIST")).GetValue();
            string[] edges = list.IsNullOrEmpty() ? new string[0] : DataHelper.GetEdgeBoxNames(list);
            ((FieldDropdown) this.GetField("EDGE")).SetOptions(edges);
        }
    }
    
    /// <summary>
    /// Statement block that drives an output of an edge box from a Boolean input; its labels, pin
    /// range and generated function follow the type of the selected list, held in _edgeType.
    /// </summary>
    [TypeName("pb_edge_setoutputpin", "pb_edge_setoutputpin_2"), BlockDescription("Edge not supported")]
    public class PBEdgeSetOutputPinBlock : ListBlock
    {
        /// <summary>
        /// Type of the currently selected list; it starts as Unknown, is updated in the constructor
        /// and on every list change, and is read by SetEdge and GenerateCode.
        /// </summary>
        private ObdenixEdgeType _edgeType;
        
        public PBEdgeSetOutputPinBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            _edgeType = ObdenixEdgeType.Unknown;
            
            // Lists of every edge type are offered here, not only Edge1.
            this.Lists = DataHelper.GetEdgeListNames();

            FieldDropdown listField;
            FieldDropdown edgeField;

            if (this.Lists == null || this.Lists.Length == 0)
            {
                SetIsValid(false);

                listField = new FieldDropdown();
                edgeField = new FieldDropdown();
            }
            else
            {
                string list = this.Lists[0];

                listField = new FieldDropdown(this.Lists, list);

                string[] boxNames = DataHelper.GetEdgeBoxNames(list);
                // The type is known before the PIN and label fields exist; SetEdge at the end of
                // the constructor applies it once they are appended.
                _edgeType = DataHelper.GetEdgeListType(list);

                if (boxNames == null || boxNames.Length == 0)
                {
                    SetIsValid(false);

                    edgeField = new FieldDropdown();
                }
                else
                {
                    string edge = boxNames[0];

                    edgeField = new FieldDropdown(boxNames, edge);
                }
            }

            listField.Control.SelectionChanged += OnListFieldSelectionChanged;

            // The labels and pins 1 to 4 set here are what remains when the type is Unknown;
            // SetEdge overrides them for Edge1 or EdgeAdc.
            AppendValueInput("VALUE")
                .SetCheck("Boolean")
                .AppendField(this.Loc("_General_On"))
                .AppendField(listField, "LIST")
                .AppendField(edgeField, "EDGE")
                .AppendField(this.Loc("_General_SetOutputPIN"), "SETPINTEXT")
                .AppendFieldDropdown(new[] {"1", "2", "3", "4"}, "PIN")
                .AppendField(this.Loc("_General_To"), "TO");

            this.SetColour(Constants.BlocksHueFunctions);

            SetPreviousStatement(true);
            SetNextStatement(true);

            SetToolTip(this.Loc("_General_ControlWhetherVoltageShouldBeAppliedToVoutOfThePort"));

            // Must run after AppendValueInput, because SetEdge1 and SetEdgeAdc fetch and cast the
            // SETPINTEXT, TO and PIN fields by name.
            SetEdge();
        }

        /// <summary>
        /// Dispatches on _edgeType; for Unknown or any other type nothing changes, so the fields
        /// keep the labels and pin options they had last.
        /// </summary>
        private void SetEdge()
        {
            switch (_edgeType)
            {
                case ObdenixEdgeType.Edge1:
                {
                    SetEdge1();
                    break;
                }
                case ObdenixEdgeType.EdgeAdc:
                {
                    SetEdgeAdc();
                    break;
                }
            }
        }

        /// <summary>
        /// Edge1 boxes number their pins 0 to 3; the tooltip and labels are reset to the output-pin
        /// wording in case an EdgeAdc list was shown before.
        /// </summary>
        private void SetEdge1()
        {
            if (_edgeType != ObdenixEdgeType.Edge1)
                return;

            SetToolTip(this.Loc("_General_SetTheSpecifiedOutputPinOnTheEdgeBox_"));

            ((FieldLabel) this.GetField("SETPINTEXT")).Text = this.Loc("_General_SetOutputPIN");
            ((FieldLabel) this.GetField("TO")).Text = this.Loc("_General_To");
            ((FieldDropdown) this.GetField("PIN")).SetOptions(new[] {"0", "1", "2", "3"});
        }

        /// <summary>
        /// EdgeAdc ports are numbered 1 to 4 and labelled as enabling an IO port, and the TO label
        /// is blanked.
        /// </summary>
        private void SetEdgeAdc()
        {
            if (_edgeType != ObdenixEdgeType.EdgeAdc)
                return;

            SetToolTip(this.Loc("_General_ControlWhetherVoltageShouldBeAppliedToVoutOfThePort"));

            ((FieldLabel) this.GetField("SETPINTEXT")).Text = this.Loc("_General_EnableIoPort");
            ((FieldLabel) this.GetField("TO")).Text = string.Empty;
            ((FieldDropdown) this.GetField("PIN")).SetOptions(new[] {"1", "2", "3", "4"});
        }

        /// <summary>
        /// Edge1 lists produce setoutputpin, and every other type, Unknown included, produces
        /// setport. Example: list Boxes, box Box1 of type Edge1, pin 2 and input true give
        /// data.Boxes.Box1.setoutputpin(2, true).
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string list = (string) this.GetFieldValue("LIST");
            string edge = (string) this.GetFieldValue("EDGE");
            if (list.IsNullOrEmpty() || edge.IsNullOrEmpty())
                return "-- !!! The block lacks the list !!!\n";

            // With no pin selected, the default is the lowest pin of the range: 0 for Edge1 and 1
            // otherwise.
            string pin = (string) this.GetFieldValue("PIN") ?? (_edgeType == ObdenixEdgeType.Edge1 ? "0" : "1");

            // An unconnected VALUE input becomes false.
            string value = Lua.ValueToCode(this, "VALUE", Order.None) ?? "false";

            if (_edgeType == ObdenixEdgeType.Edge1)
                return $"data.{list}.{edge}.setoutputpin({pin}, {value})\n";
            
            return $"data.{list}.{edge}.setport({pin}, {value})\n";
        }

        /// <summary>
        /// Updates _edgeType first so that SetEdge at the end applies the new pin range and labels;
        /// validity is recomputed from whether the new list has any boxes.
        /// </summary>
        private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string list = (string) ((FieldDropdown) this.GetField("LIST")).GetValue();
            _edgeType = DataHelper.GetEdgeListType(list);
            string[] edges = list.IsNullOrEmpty() ? new string[0] : DataHelper.GetEdgeBoxNames(list);

            FieldDropdown edgeField = (FieldDropdown) this.GetField("EDGE");
            if (edges == null || edges.Length == 0)
            {
                SetIsValid(false);
            }
            else
            {
                SetIsValid(true);
            }
            
            edgeField.SetOptions(edges);

            SetEdge();
        }
    }
    
    /// <summary>
    /// Statement block that writes a value to a PLC tag over a selected EtherNet/IP connection; the
    /// program and tag names come from value inputs.
    /// </summary>
    [TypeName("pb_ethernet_ip_write_tag_con", "pb_ethernet_ip_write_tag_con_2"), BlockDescription("Write the value of the tag in the plc.", 
    "Statement",
    "PROGRAMNAME:String; CONNECTION:Enum; TAGNAME:String; VALUE:Any",
    """
    <block type="pb_ethernet_ip_write_tag_con"><field name="CONNECTION">exAyTzOahV0aDY14IFm65FoZTVY=</field><value name="PROGRAMNAME"><block type="text_2"><field name="TEXT">MainProgram</field></block></value><value name="TAGNAME"><block type="text_2"><field name="TEXT">Int</field></block></value><value name="VALUE"><block type="math_number"><field name="NUM">200</field></block></value><next><block type="pb_list_method" data="BS_reloadandawait_list_LIST~reloadandawait~True~False~True"><field name="LIST">Rockwell</field></block></next></block>
    """)]
    public class PBEthernetIpWriteTagWithConnectionBlock : Block
    {
        public PBEthernetIpWriteTagWithConnectionBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            // Without connections the block is marked invalid, but the dropdown is still appended
            // with whatever the helper returned.
            var ethernetIpConnections = ConnectionHelper.GetEthernetIpConnections();
            if (ethernetIpConnections == null || ethernetIpConnections.Count == 0)
                SetIsValid(false);

            AppendDummyInput()
                .AppendField(this.Loc("_General_ForConnection"))
                .AppendFieldDropdown(ethernetIpConnections, "CONNECTION");

            AppendValueInput("PROGRAMNAME").SetCheck("String")
                .AppendField(this.Loc("_General_FürsProgramm"));

            AppendValueInput("TAGNAME").SetCheck("String")
                .AppendField(this.Loc("_General_SchreibeTag"));

            AppendValueInput("VALUE")
                .AppendField(this.Loc("_General_ToValue"));

            this.SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);
            
            SetToolTip(this.Loc("_General_SchreibeDenWertDesTagsAufDerSPS_"));
        }

        /// <summary>
        /// The generated form is connections.getfromid('&lt;connection&gt;').writetag(program, tag,
        /// value), and each argument is the expression produced by the connected block.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string connName = (string)GetFieldValue("CONNECTION");
            string programName = Lua.ValueToCode(this, "PROGRAMNAME", Order.None) ?? "nil";
            string tagName = Lua.ValueToCode(this, "TAGNAME", Order.None) ?? "nil";
            string value = Lua.ValueToCode(this, "VALUE", Order.None) ?? "nil";
            
            // The inputs are converted before this check, but only the connection is required; an
            // unconnected input is passed as nil.
            if (connName.IsNullOrEmpty())
                return "-- !!! The block lacks the connection !!!\n";
            
            return $"connections.getfromid('{connName}').writetag({programName}, {tagName}, {value})\n";
        }

        /// <summary>
        /// Validity is decided by ValidationHelper checking the currently selected connection
        /// value.
        /// </summary>
        protected override bool ValidateCore()
        {
            return ValidationHelper.IsEthernetIpConnectionValid((string)this.GetFieldValue("CONNECTION"));
        }
    }

    /// <summary>
    /// Statement block that makes a list export its data as CSV to a resource chosen from the
    /// exportable resources.
    /// </summary>
    [TypeName("pb_export_csv_obdenixlistelement"), BlockDescription("Exports the list data as CSV to a resource.",
    "Statement",
    "LIST:Enum, RESOURCE:Enum",
    """
    <block type="pb_export_csv_obdenixlistelement"><field name="LIST">DemoListVariable</field><field name="RESOURCE">NetworkCSVResource (Network)</field></block>
    """)]
    public class PBExportObdenixListElementToCsvBlock : ListBlock
    {
        /// <summary>
        /// Maps the text placed in the generated code (key) to the text shown in the RESOURCE
        /// dropdown (value). It is captured once, in the constructor.
        /// </summary>
        private Dictionary<string, string> _resources;

        public PBExportObdenixListElementToCsvBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            Lists = DataHelper.GetListNames(true);
            _resources = DataHelper.GetExportableResources();

            FieldDropdown listField;

            if (Lists == null || Lists.Length == 0)
            {
                SetIsValid(false);
                listField = new FieldDropdown();
            }
            else
            {
                var selected = Lists[0];
                listField = new FieldDropdown(Lists, selected);
            }

            FieldDropdown resourceField;

            if (_resources == null || !_resources.Any())
            {
                SetIsValid(false);
                resourceField = new FieldDropdown();
            }
            else
            {
                // The dropdown shows the dictionary values in enumeration order, and GenerateCode
                // maps the selected index back through Keys in that same order, so the two stay
                // aligned.
                var options = _resources.Values.ToArray();
                resourceField = new FieldDropdown(options, options[0]);
            }
            
            AppendDummyInput("VALUE")
                .AppendField("Export")
                .AppendField(listField, "LIST")
                .AppendField("to")
                .AppendField(resourceField, "RESOURCE");

            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip("Export the values of a list to a given location as CSV.");
        }

        /// <summary>
        /// Resolves the resource by its selected index rather than its shown text. For example,
        /// index 0 with key R and list DemoListVariable gives
        /// data.DemoListVariable.exporttocsv("R").
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            var list = (string)GetFieldValue("LIST");
            
            var resourceField = (FieldDropdown)GetField("RESOURCE");
            var index = resourceField.Control.SelectedIndex;

            // The list is checked before the resource, so a block missing both reports only the
            // list.
            if (list.IsNullOrEmpty()) 
                return "-- !!! The block lacks the list !!!\n";
            
            // A WPF ComboBox reports -1 when nothing is selected, for example when the resource
            // dropdown was built without options.
            if (index < 0)
                return "-- !!! The block lacks the resource !!!\n";

            var resource = _resources.Keys.ElementAt(index);
            
            return $"data.{list}.exporttocsv(\"{resource}\")\n";
        }
    }

    /// <summary>
    /// Expression block that yields a whole list; its initial selection comes from the data
    /// argument, and it notifies the block plugged into its output when the list changes.
    /// </summary>
    [TypeName("pb_get_list"), BlockDescription("Not used anymore")]
    public class PBGetListBlock : ListBlock, ISupportsListName
    {
        public PBGetListBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            this.Lists = DataHelper.GetListNames(true);

            // The data string is passed as the initially selected option.
            FieldDropdown field = new FieldDropdown(this.Lists, data);
            field.Control.SelectionChanged += OnListFieldSelectionChanged;

            AppendDummyInput()
                .AppendField(this.Loc("_General_ListElement"))
                .AppendField(field, "LIST");

            this.SetColour(Constants.BlocksHueListRelated);

            SetOutput(true, "List");
            SetToolTip(this.Loc("_General_GetTheSpecifiedListElement_"));
        }

        /// <summary>
        /// Returns data.&lt;list&gt; as an atomic expression, so callers can insert it without
        /// parentheses.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string list = (string) this.GetFieldValue("LIST");
            return ("data." + list, Order.Atomic);
        }

        public string GetSelectedListName()
        {
            return (string) this.GetFieldValue("LIST");
        }

        /// <summary>
        /// Only a connected target that implements IListChangedListener is told to update; other
        /// targets and an unconnected output are ignored.
        /// </summary>
        private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.OutputValueConnection.IsConnected())
            {
                var block = this.OutputValueConnection.TargetBlock;
                (block as IListChangedListener)?.UpdateAfterListChanged();
            }
        }
    }

    /// <summary>
    /// Expression block that yields the first or last row of a list.
    /// </summary>
    [TypeName("pb_get_listitem"), BlockDescription("Not used anymore - use pb_get_listitem_column")]
    public class PBGetListItemBlock : ListBlock
    {
        public PBGetListItemBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            this.Lists = DataHelper.GetListNames(true);

            // The shown texts are localized, while the stored values FIRST and LAST are lowercased
            // in GenerateCode to first and last.
            OptionList strings = new OptionList
            {
                {this.Loc("_General_FirstRow"), "FIRST"},
                {this.Loc("_General_LastRow"), "LAST"}
            };

            AppendDummyInput()
                .AppendField(this.Loc("_General_FromList"))
                .AppendFieldDropdown(this.Lists, "LIST")
                .AppendField(this.Loc("_General_Get_1"))
                .AppendFieldDropdown(strings, "INDEX");

            this.SetColour(Constants.BlocksHueGetList);

            SetOutput(true, "ListItem");
            SetToolTip(this.Loc("_General_GetTheSpecifiedListItem_"));
        }

        /// <summary>
        /// For list Orders and LAST it returns data.Orders.last as an atomic expression.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string list = (string) this.GetFieldValue("LIST");
            string item = (string) this.GetFieldValue("INDEX");

            return ("data." + list + "." + item.ToLowerInvariant(), Order.Atomic);
        }
    }

    /// <summary>
    /// Expression block that yields the value of a Boolean column from the first or last row of a
    /// list.
    /// </summary>
    [TypeName("pb_get_listitem_boolean_column", "pb_get_listitem_boolean_column_2"), BlockDescription("Not used anymore")]
    public class PBGetListItemBooleanColumnBlock : ListBlock
    {
        public PBGetListItemBooleanColumnBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            (bool booleanEnabled, bool numberEnabled) = DataHelper.SplitData<bool, bool>(data, true, true);

            // The two flags parsed from the data string, with true passed as the default for each,
            // choose which lists GetListNamesContainingBooleanColumns offers.
            this.Lists = DataHelper.GetListNamesContainingBooleanColumns(booleanEnabled, numberEnabled);

            string list;
            FieldDropdown listField;

            if (this.Lists == null || this.Lists.Length == 0)
            {
                SetIsValid(false);
                list = null;
                listField = new FieldDropdown();
            }
            else
            {
                list = this.Lists[0];
                listField = new FieldDropdown(this.Lists, list);
            }

            listField.Control.SelectionChanged += OnListFieldSelectionChanged;

            OptionList strings = new OptionList
            {
                {this.Loc("_General_FirstRow"), "FIRST"},
                {this.Loc("_General_LastRow"), "LAST"}
            };

            // The COLUMN options map each Boolean column name to itself, so the stored value is
            // the column name that GenerateCode uses.
            AppendDummyInput()
                .AppendField(this.Loc("_General_FromList"))
                .AppendField(listField, "LIST")
                .AppendField(this.Loc("_General_InBooleanColumn"))
                .AppendFieldDropdown(DataHelper.GetListBooleanColumnNames(list).ToDictionary(k => k, k => k), "COLUMN")
                .AppendField(this.Loc("_General_Get_1"))
                .AppendFieldDropdown(strings, "INDEX");

            this.SetColour(Constants.BlocksHueGetList);
            SetOutput(true, "Boolean");

            SetToolTip(this.Loc("_General_GetBooleanColumnInTheSpecifiedList_"));
        }

        /// <summary>
        /// An empty list or column yields false. A column name that is a valid identifier is
        /// accessed with a dot and any other with a quoted index: on LAST of Orders, Done gives
        /// data.Orders.last.Done and Is Done gives data.Orders.last['Is Done'].
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string list = (string) this.GetFieldValue("LIST");
            string item = (string) this.GetFieldValue("INDEX");
            string columnName = (string) this.GetFieldValue("COLUMN");

            if (list.IsNullOrEmpty() || columnName.IsNullOrEmpty())
                return ("false", Order.Atomic);

            if (NameHelper.IsValidIdentifierName(columnName))
                return ($"data.{list}.{item.ToLowerInvariant()}.{columnName}", Order.Atomic);
            
            return ($"data.{list}.{item.ToLowerInvariant()}['{columnName}']", Order.Atomic);
        }

        /// <summary>
        /// Refills COLUMN with the Boolean columns of the new list, or leaves it with no options
        /// when nothing is selected.
        /// </summary>
        private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string list = (string) ((FieldDropdown) this.GetField("LIST")).GetValue();
            string[] columns = list.IsNullOrEmpty() ? new string[0] : DataHelper.GetListBooleanColumnNames(list);
            ((FieldDropdown) this.GetField("COLUMN")).SetOptions(columns);
        }
    }

    /// <summary>
    /// Variant of the Boolean column getter that picks the row through a numeric INDEX input
    /// instead of first or last.
    /// </summary>
    [TypeName("pb_get_listitem_boolean_column_index", "pb_get_listitem_boolean_column_index_2"), BlockDescription("Not used anymore")]
    public class PBGetListItemBooleanColumnIndexBlock : ListBlock
    {
        public PBGetListItemBooleanColumnIndexBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            (bool booleanEnabled, bool numberEnabled) = DataHelper.SplitData<bool, bool>(data, true, true);

            this.Lists = DataHelper.GetListNamesContainingBooleanColumns(booleanEnabled, numberEnabled);

            string list;
            FieldDropdown listField;

            if (this.Lists == null || this.Lists.Length == 0)
            {
                SetIsValid(false);
                list = null;
                listField = new FieldDropdown();
            }
            else
            {
                list = this.Lists[0];
                listField = new FieldDropdown(this.Lists, list);
            }

            listField.Control.SelectionChanged += OnListFieldSelectionChanged;

            // INDEX is a Number value input, so the row number comes from another block and is
            // inserted unchanged into the brackets.
            AppendValueInput("INDEX").SetCheck("Number")
                .AppendField(this.Loc("_General_FromList"))
                .AppendField(listField, "LIST")
                .AppendField(this.Loc("_General_InBooleanColumn"))
                .AppendFieldDropdown(DataHelper.GetListBooleanColumnNames(list).ToDictionary(k => k, k => k), "COLUMN")
                .AppendField(this.Loc("_General_GetRow_"));
            
            this.SetColour(Constants.BlocksHueGetList);
            SetOutput(true, "Boolean");

            SetToolTip(this.Loc("_General_GetBooleanColumnInTheSpecifiedList_"));
        }

        /// <summary>
        /// An unconnected INDEX becomes 0. For list Orders, index 3 and column Done the result is
        /// data.Orders[3].Done; a column name that is not a valid identifier uses ['name'] instead.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string index = Lua.ValueToCode(this, "INDEX", Order.None) ?? "0";
            string list = (string) this.GetFieldValue("LIST");
            string columnName = (string) this.GetFieldValue("COLUMN");

            if (list.IsNullOrEmpty() || columnName.IsNullOrEmpty())
                return ("false", Order.Atomic);

            if (NameHelper.IsValidIdentifierName(columnName))
                return ($"data.{list}[{index}].{columnName}", Order.Atomic);
            
            return ($"data.{list}[{index}]['{columnName}']", Order.Atomic);
        }

        /// <summary>
        /// Refills COLUMN from the newly selected list, in the same way as the first and last
        /// variant.
        /// </summary>
        private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string list = (string) ((FieldDropdown) this.GetField("LIST")).GetValue();
            string[] columns = list.IsNullOrEmpty() ? new string[0] : DataHelper.GetListBooleanColumnNames(list);
            ((FieldDropdown) this.GetField("COLUMN")).SetOptions(columns);
        }
    }
}
