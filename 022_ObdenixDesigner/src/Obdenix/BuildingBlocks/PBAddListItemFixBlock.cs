/*
 * Builds a statement block that appends one row to a list picked from a dropdown, and generates
 * Lua of the form data.<list>.add({ col=value, ... }). The constructor decides which list names to
 * offer from the block's data string, preselects the first one and creates one typed value input
 * per column. Changing the dropdown rebuilds those inputs and raises a custom change event, and
 * the marker block receives the same list value. Code generation reads the columns again, so the
 * emitted keys follow the list's current columns rather than the inputs created earlier.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Collections.Generic;
using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.Common;
using Obdenix.Designer.DataModels;
using ColorConstants = Obdenix.BuildingBlocks.Constants;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Block zum Hinzufügen einer Zeile im Datensatz.
    /// Es kann nur eine Liste angegeben werden.
    /// </summary>
    [BlockDescription("Adds a line to the end of the list", "Statement", "VALUE:List",
        "<block type=\"pb_add_listitem_fix\" data=\"false~true\"><field name=\"LIST\">PartsOrdered</field><value name=\"_p0\"><block type=\"pb_get_listitem_number_column_index\" data=\"True~False\"><field name=\"LIST\">DF_CurrentMaterials</field><field name=\"COLUMN\">MaterialID</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"index~Number\"><field name=\"VAR\" variabletype=\"Number\">index</field></block></value></block></value><value name=\"_p1\"><block type=\"pb_get_listitem_string_column_index\" data=\"True~False\"><field name=\"LIST\">DF_CurrentMaterials</field><field name=\"COLUMN\">Name</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"index~Number\"><field name=\"VAR\" variabletype=\"Number\">index</field></block></value></block></value><next><block type=\"pb_show_notification\"><value name=\"MESSAGE\"><block type=\"text_join\" ITEMS=\"4\"><value name=\"ADD0\"><block type=\"text_convert\"><value name=\"VALUE\"><block type=\"pb_get_listitem_number_column_index\" data=\"True~False\"><field name=\"LIST\">DF_CurrentMaterials</field><field name=\"COLUMN\">Number</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"index~Number\"><field name=\"VAR\" variabletype=\"Number\">index</field></block></value></block></value></block></value><value name=\"ADD1\"><block type=\"text_2\"><field name=\"TEXT\"> </field></block></value><value name=\"ADD2\"><block type=\"pb_get_listitem_string_column_index\" data=\"True~False\"><field name=\"LIST\">DF_CurrentMaterials</field><field name=\"COLUMN\">Name</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"index~Number\"><field name=\"VAR\" variabletype=\"Number\">index</field></block></value></block></value><value name=\"ADD3\"><block type=\"text_2\"><field name=\"TEXT\"> was ordered from the warehouse.</field></block></value></block></value><field name=\"TYPE\">INFO</field></block></next></block>")]
    [TypeName("pb_add_listitem_fix", "pb_add_listitem_fix_2")]
    public class PBAddListItemFixBlock : ListBlock
    {
        public PBAddListItemFixBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            // The two parts of the split data string are passed straight to GetListNames and
            // decide which list names the dropdown offers.
            var (withFilterData, withRowFilter) = DataHelper.SplitData(data, true, true);

            Lists = DataHelper.GetListNames(withFilterData, withRowFilter);

            string preSelection = null;
            FieldDropdown listDropdown;
            // With no lists the block is marked invalid and gets an empty dropdown, and
            // preSelection stays null, so the UpdateInputs call below adds no column inputs.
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

            // From here on, every selection change rebuilds the column inputs through
            // OnListFieldSelectionChanged.
            listDropdown.Control.SelectionChanged += OnListFieldSelectionChanged;

            AppendDummyInput()
                .AppendField(Loc("_General_InList"))
                .AppendField(listDropdown, "LIST")
                .AppendField(Loc("_General_AddItem"));

            // raiseEvent is false because during construction the inputs are only built; no
            // content update or custom event is sent.
            UpdateInputs(preSelection, false);

            SetColour(ColorConstants.BlocksHueListRelated);
            SetPreviousStatement(true);
            SetNextStatement(true);

            SetToolTip(Loc("_General_AddsItemToSelectedList_"));
        }

        protected override void UpdateDynamicInputsForMarker(Block markerBlock)
        {
            // Copies this block's selected list into the marker block so both show the same list.
            markerBlock.SetFieldValue(GetFieldValue("LIST"), "LIST");
        }

        // Does nothing for a null or whitespace list, which leaves the existing inputs in place.
        // Otherwise it removes every input whose name starts with the list-element prefix and
        // appends one per column, named prefix + column name and checked against the column's data
        // type. For example, columns MaterialID (Number) and Name (String) give inputs
        // prefix+"MaterialID" and prefix+"Name".
        protected virtual void UpdateInputs(string list, bool raiseEvent = true)
        {
            if (list.IsNotNullOrWhiteSpace())
            {
                RemoveInputWhereNameStartsWith(DataHelper.LIST_ELEMENT_INPUT_PREFIX);

                ListElementColumnInfo[] columns = DataHelper.GetListColumns(list);
                // Spalten des Datensatz als Inputs anlegen.
                foreach (ListElementColumnInfo column in columns)
                {
                    AppendValueInput(DataHelper.LIST_ELEMENT_INPUT_PREFIX + column.Name)
                        .SetCheck(column.DataType.ToString())
                        .AppendField(column.Name);
                }

                // Only calls from the dropdown handler reach this point with raiseEvent true, so
                // only they refresh the block and fire the custom event.
                if (raiseEvent)
                {
                    UpdateAfterContentChange();
                    Events.RaiseBlockChangedCustomEvent(this, new PBAddListItemCustomEventInfo());
                }
            }
        }

        #region Code Generation

        // Returns a Lua comment line when no list is selected. Otherwise it emits one key=value
        // pair per current column, separated by ", ", inside data.<list>.add({ ... }).
        public override CodeInfo GenerateCode()
        {
            string list = GetFieldValue<string>("LIST");
            if (list == null) return "-- !!! The block lacks the list !!!\n";

            ListElementColumnInfo[] columns = DataHelper.GetListColumns(list);

            var code = new StringBuilder();
            code.Append("data.").Append(list).Append(".add({ ");

            // first puts the separator before every entry except the first.
            bool first = true;
            // Counts the columns handled so far and forms the fallback input name. For example, on
            // the third column, when no input carries that column's name, the code of input
            // prefix+"2" is used instead.
            int lastInputIndex = 0;
            foreach (ListElementColumnInfo column in columns)
            {
                if (first == false)
                {
                    code.Append(", ");
                }
                first = false;

                code.Append(column.Name).Append("=");


                // Looks up the input named after the column, with Order.Atomic as the surrounding
                // precedence.
                string lua = Lua.ValueToCode(this, DataHelper.LIST_ELEMENT_INPUT_PREFIX + column.Name, Order.Atomic);

                if (lua == null)
                    //If the column does not exist any longer (because of renaming) a fallback to get the input is done.
                    lua = Lua.ValueToCode(this, $"{DataHelper.LIST_ELEMENT_INPUT_PREFIX}{lastInputIndex}", Order.Atomic);
                // Code from either lookup is used as the value, and the default literal below is
                // skipped.
                if (lua != null)
                {
                    code.Append(lua);
                    lastInputIndex++;
                    continue;
                }

                // With no connected value a default literal follows by type: '' for String (two
                // quote appends around nothing), 0 for Number and false for Boolean. For example,
                // an unconnected Name column gives Name=''.
                if (column.DataType == DataElementInfoTypes.String) code.Append("'");
                if (column.DataType == DataElementInfoTypes.Number) code.Append("0");
                if (column.DataType == DataElementInfoTypes.Boolean) code.Append("false");
                if (column.DataType == DataElementInfoTypes.String) code.Append("'");
                lastInputIndex++;
            }
            // Closes the table and the call, and ends the statement with a newline.
            code.AppendLine(" })");

            return code.ToString();
        }

        #endregion


        // Reads the current LIST value, or null when the field is absent, and rebuilds the inputs
        // with the change event raised.
        private void OnListFieldSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string list = (string)((FieldDropdown)GetField("LIST"))?.GetValue();

            UpdateInputs(list);
        }
    }
}
