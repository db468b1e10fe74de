/*
 * Builds a statement block that appends a row to a selected box list and generates
 * data.<list>.appendentry({ col=value, ... }). Unlike the named-column variant, its inputs are
 * named by position, prefix+0, prefix+1 and so on, so input i always pairs with the i-th column.
 * The constructor preselects the first list and builds the inputs. A dropdown change rebuilds them
 * and raises the custom change event, and the marker block receives the same list value.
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
    [BlockDescription("Adds a line with the specified values to the selected ObdenixDsListElementInfo.", "Statement", "LIST:Enum",
         "Only used for type ObdenixDsListElementInfo",
         "<block type=\"pb_box_add_listitem_fix\"> <field name=\"LIST\">MyPBD</field> <value name=\"_p0\"> <block type=\"logic_boolean\" inputsInline=\"False\"> <field name=\"BOOL\">TRUE</field> </block> </value> <value name=\"_p1\"> <block type=\"math_number\"> <field name=\"NUM\">123</field> </block> </value> <value name=\"_p2\"> <block type=\"text_2\"> <field name=\"TEXT\">Hello</field> </block> </value></block>")]
    [TypeName("pb_box_add_listitem_fix", "pb_box_add_listitem_fix_2")]
    public class PBBoxListAddListItemFixBlock : ListBlock
    {
        public PBBoxListAddListItemFixBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            //All List Elements
            Lists = DataHelper.GetPBBoxNamesForList();

            string preSelection = null;
            FieldDropdown listDropdown;
            // With no lists the block is invalid, the dropdown is empty and preSelection stays
            // null, so no column inputs are created.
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

            AppendDummyInput()
                .AppendField(Loc("_General_InList"))
                .AppendField(listDropdown, "LIST")
                .AppendField(Loc("_General_AddItem"));

            // The inputs are built silently here; only later dropdown changes raise the update and
            // the event.
            UpdateInputs(preSelection, false);

            SetColour(ColorConstants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);

            SetToolTip(Loc("_General_AddItemToSelectedList_"));
        }

        protected override void UpdateDynamicInputsForMarker(Block markerBlock)
        {
            markerBlock.SetFieldValue(GetFieldValue("LIST"), "LIST");
        }

        /// <summary>
        /// Skips null or whitespace list names. Otherwise it replaces all prefixed inputs with one
        /// per column, numbered from 0 in column order and labelled with the column name. For
        /// example, columns a, b and c give prefix+0, prefix+1 and prefix+2.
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

        /// <summary>
        /// Returns a Lua comment line when no list is selected. Columns are read again here, and
        /// each one takes the code of the input at the same position.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string list = GetFieldValue<string>("LIST");
            if (list == null) return "-- !!! The block lacks the list !!!\n";

            ListElementColumnInfo[] columns = DataHelper.GetListColumns(list);

            var code = new StringBuilder();
            code.Append("data.").Append(list).Append(".appendentry({ ");

            int input_counter = 0;
            foreach (ListElementColumnInfo column in columns)
            {
                code.Append(column.Name).Append("=");


                // The lookup is by position, so a renamed column keeps its connection, while
                // reordered columns take whatever is connected at their new position.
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

                // The post-increment compares the old counter with the last index. With 3 columns
                // the values are 0<2 and 1<2, which add a comma, then 2<2, which does not, so no
                // trailing comma is written.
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
