/*
 * Builds a statement block that inserts a row at a given index into a selected box list and
 * generates data.<list>.insertentry(<index>, { col=value, ... }). The INDEX value input carries
 * the list dropdown. The column inputs are named by position from prefix+0 and rebuilt whenever
 * the dropdown changes, which also raises the custom change event. The marker block receives the
 * same list value.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Collections.Generic;
using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.Common;
using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit;
using ColorConstants = Obdenix.BuildingBlocks.Constants;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Block zum Hinzufügen einer Zeile im Adapter Datensatz.
    /// Es kann nur eine Liste angegeben werden.
    /// </summary>
    [BlockDescription("Add line to the selected ObdenixDsListElementInfo at the specified index.", "Statement", "INDEX:dynamic; LIST:Enum",
        "Only used for type ObdenixDsListElementInfo",
        "<block type=\"pb_box_insert_listitem_fix\"> <field name=\"LIST\">MyPBD</field> <value name=\"INDEX\"> <block type=\"math_number\"> <field name=\"NUM\">0</field> </block> </value> <value name=\"_p0\"> <block type=\"logic_boolean\" inputsInline=\"False\"> <field name=\"BOOL\">TRUE</field> </block> </value> <value name=\"_p1\"> <block type=\"math_number\"> <field name=\"NUM\">123</field> </block> </value> <value name=\"_p2\"> <block type=\"text_2\"> <field name=\"TEXT\">Hello</field> </block> </value></block>")]
    [TypeName("pb_box_insert_listitem_fix", "pb_box_insert_listitem_fix_2")]
    public class PBBoxListInsertListItemFixBlock : ListBlock
    {
        public PBBoxListInsertListItemFixBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            //All List Elements
            Lists = DataHelper.GetPBBoxNamesForList();

            string preSelection = null;
            FieldDropdown listDropdown;
            // With no lists the block is invalid, the dropdown is empty and no column inputs are
            // built.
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

            // INDEX has no type check, so any value block can supply the position.
            AppendValueInput("INDEX")
                .AppendField(Loc("_General_InList"))
                .AppendField(listDropdown, "LIST")
                .AppendField(Loc("_General_InsertItemAtIndex"));

            // Inputs are built without the update or the event during construction.
            UpdateInputs(preSelection, false);

            SetColour(ColorConstants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);

            SetToolTip(Loc("_General_InsertItemToSelectedList_"));
        }

        protected override void UpdateDynamicInputsForMarker(Block markerBlock)
        {
            markerBlock.SetFieldValue(GetFieldValue("LIST"), "LIST");
        }

        /// <summary>
        /// Skips null or whitespace list names. Otherwise it replaces all prefixed inputs with one
        /// per column, numbered from 0 in column order, checked against the column's data type and
        /// labelled with its name.
        /// </summary>
        protected virtual void UpdateInputs(string list, bool raiseEvent = true)
        {
            if (list.IsNotNullOrWhiteSpace())
            {
                RemoveInputWhereNameStartsWith(DataHelper.LIST_ELEMENT_INPUT_PREFIX);

                int input_counter = 0;

                ListElementColumnInfo[] columns = DataHelper.GetListColumns(list);
                // Spalten des Datensatz als Inputs anlegen.
                foreach (ListElementColumnInfo column in columns)
                {
                    AppendValueInput($"{DataHelper.LIST_ELEMENT_INPUT_PREFIX}{input_counter++}")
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

        #region Code Generation

        public override CodeInfo GenerateCode()
        {
            string list = GetFieldValue<string>("LIST");
            if (list == null) return "-- !!! The block lacks the list !!!\n";

            // When no index is connected, the index is 0.
            string index = Lua.ValueToCode(this, "INDEX", Order.None) ?? "0";

            ListElementColumnInfo[] columns = DataHelper.GetListColumns(list);

            var code = new StringBuilder();
            code.Append("data.").Append(list).Append(".insertentry(").Append(index).Append(", { ");

            int input_counter = 0;
            foreach (ListElementColumnInfo column in columns)
            {
                code.Append(column.Name).Append("=");


                // Input i pairs with the i-th column by position, so a column rename keeps its
                // connection.
                string lua = Lua.ValueToCode(this, $"{DataHelper.LIST_ELEMENT_INPUT_PREFIX}{input_counter}", Order.Atomic);
                if (lua != null)
                {
                    code.Append(lua);
                }
                else
                {
                    // An unconnected input gets a default by type: '' for String, 0 for Number and
                    // false for Boolean.
                    if (column.DataType == DataElementInfoTypes.String) code.Append("'");
                    if (column.DataType == DataElementInfoTypes.Number) code.Append("0");
                    if (column.DataType == DataElementInfoTypes.Boolean) code.Append("false");
                    if (column.DataType == DataElementInfoTypes.String) code.Append("'");
                }

                // The comma follows every entry except the last, because the counter is compared
                // before it is incremented.
                if (input_counter++ < columns.Length - 1)
                {
                    code.Append(", ");
                }
            }
            code.AppendLine(" })");

            return code.ToString();
        }

        #endregion


        /// <summary>
        /// Reads the current LIST value, or null when the field is absent, and rebuilds the inputs
        /// with the event raised.
        /// </summary>
        private void OnListFieldSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string list = (string)((FieldDropdown)GetField("LIST"))?.GetValue();

            UpdateInputs(list);
        }
    }
}
