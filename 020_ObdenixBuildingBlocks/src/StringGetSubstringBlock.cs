/*
 * Builds the visual block that extracts part of a text and emits a Lua string.sub call. Two
 * dropdowns, WHERE1 and WHERE2, choose how the start and end are measured, and each has an AT
 * number input beside it. That input is hidden when the dropdown picks the first or last letter.
 * The constructor restores both dropdown choices from a '~'-separated data string and sets the AT
 * inputs' visibility without raising events. Later dropdown changes go through the selection
 * handlers into UpdateInputs, which shows or hides the input and raises a custom change event.
 * GenerateCode turns each choice into a Lua index, using negative numbers for positions counted
 * from the end.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Block for get sub string of string
    /// </summary>
    [BlockDescription(Description = "substring `AT1..AT2`.",
        ReturnType = "String",
        InputType = "VALUE:String; AT1:Number; AT2:Number",
        XmlExample = @"<block type=""text_getSubstring"">
  <value name=""VALUE"">
    <block type=""pb_get_dataflow_parameter_item_column"" data=""Timestamp~String"" />
  </value>
  <field name=""WHERE1"">FROM_START</field>
  <value name=""AT1"">
    <block type=""math_number"">
      <field name=""NUM"">12</field>
    </block>
  </value>
  <field name=""WHERE2"">FROM_END</field>
  <value name=""AT2"">
    <block type=""math_number"">
      <field name=""NUM"">1</field>
    </block>
  </value>
</block>"
        )]
    [TypeName("text_getSubstring")]
    public class StringGetSubstringBlock : Block
    {
        public StringGetSubstringBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // The start dropdown offers "FIRST" instead of "LAST"; its selection handler keeps AT1
            // in step with the chosen mode.
            FieldDropdown fieldWhere1 = new FieldDropdown(new OptionList
                {
                    { Loc(Localization.Keys.StringCharAtBlock_FromStart), "FROM_START" },
                    { Loc(Localization.Keys.StringCharAtBlock_FromEnd), "FROM_END" },
                    { Loc(Localization.Keys.StringCharAtBlock_FirstLetter), "FIRST" }
                });
            ((Selector)fieldWhere1.Control).SelectionChanged += OnWhere1FieldSelectionChanged;

            // The end dropdown mirrors the start one, but its fixed option is "LAST", which
            // GenerateCode maps to index -1.
            FieldDropdown fieldWhere2 = new FieldDropdown(new OptionList
                {
                    { Loc(Localization.Keys.StringCharAtBlock_FromStart), "FROM_START" },
                    { Loc(Localization.Keys.StringCharAtBlock_FromEnd), "FROM_END" },
                    { Loc(Localization.Keys.StringCharAtBlock_LastLetter), "LAST" }
                });
            ((Selector)fieldWhere2.Control).SelectionChanged += OnWhere2FieldSelectionChanged;

            AppendValueInput("VALUE")
                .SetCheck("String")
                .AppendField(Loc(Localization.Keys._General_InText));

            AppendDummyInput()
                .AppendField(Loc(Localization.Keys._General_GetSubstringFrom))
                .AppendField(fieldWhere1, "WHERE1");

            // AT1 sits after the WHERE1 row so the number follows its mode; UpdateInputs looks it
            // up by the name "AT" + "1".
            AppendValueInput("AT1")
                .SetCheck("Number");

            AppendDummyInput()
                .AppendField(Loc(Localization.Keys._General_To3))
                .AppendField(fieldWhere2, "WHERE2");

            AppendValueInput("AT2")
                .SetCheck("Number");

            // Both positions default to "FROM_START", so a missing or empty data string leaves
            // both AT inputs visible.
            string[] whereSet = { "FROM_START", "FROM_START" };
            // The data string holds WHERE1 and WHERE2 separated by '~', e.g. "FROM_END~LAST" gives
            // whereSet {"FROM_END", "LAST"}; empty parts keep the default.
            string[] dataSet = (data ?? string.Empty).Split('~');
            if (dataSet.Length >= 1 && dataSet[0].IsNotNullOrEmpty())
            {
                whereSet[0] = dataSet[0];
            }
            if (dataSet.Length >= 2 && dataSet[1].IsNotNullOrEmpty())
            {
                whereSet[1] = dataSet[1];
            }

            // raiseEvent is false here because the block is still being built, so no change event
            // is raised for the initial state.
            UpdateInputs(whereSet[0], "1", false);
            UpdateInputs(whereSet[1], "2", false);

            SetColour(Constants.BlocksHueText);
            SetOutput(true, "String");
            SetToolTip(Loc(Localization.Keys._General_ReturnsASpecifiedPortionOfTheText_));
        }

        /// <summary>
        /// Copies both dropdown choices onto the marker block, so it shows the same start and end
        /// modes as this block.
        /// </summary>
        protected override void UpdateDynamicInputsForMarker(Block markerBlock)
        {
            markerBlock.SetFieldValue(GetFieldValue("WHERE1") as string, "WHERE1");
            markerBlock.SetFieldValue(GetFieldValue("WHERE2") as string, "WHERE2");
        }

        private void UpdateInputs(string @where, string number, bool raiseEvent)
        {
            if (string.IsNullOrWhiteSpace(@where))
            {
                @where = "FROM_START";
            }

            var atInput = GetInput("AT" + number);
            var isVisible = false;
            // FIRST and LAST need no number, so the input is hidden; a block still plugged into it
            // is first disconnected and bumped away so it is not left attached to a hidden input.
            if (@where == "FIRST" || @where == "LAST")
            {
                if (atInput != null)
                {
                    if (atInput.IsConnected())
                    {
                        var oldConnection = atInput.Connection.TargetConnection;
                        atInput.Connection.Disconnect();
                        oldConnection.BumpAwayFrom(atInput.Connection);
                    }

                    atInput.SetVisible(false);
                }
            }
            else
            {
                if (atInput != null)
                {
                    // isVisible becomes true only when the AT input exists and is shown; that
                    // value is what the change event reports.
                    isVisible = true;
                    atInput.SetVisible(true);
                }
            }

            if (raiseEvent)
            {
                // The event records the new visibility and which AT input it concerns, so other
                // listeners can replay the change.
                Blockx.Events.RaiseBlockChangedCustomEvent(this, new StringGetSubstringCustomEventInfo(isVisible, number));
            }
        }


        public override CodeInfo GenerateCode()
        {
            // An unconnected VALUE input becomes the empty Lua string '', and an unconnected AT
            // input becomes 1.
            string text = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "''";
            string where1 = GetFieldValue("WHERE1") as string;
            // In FROM_END mode the AT code gets a "-" in front, so it is requested at unary
            // precedence and treated as the operand of that minus.
            Order order1 = where1 == "FROM_END" ? Order.Unary : Order.None;
            string at1 = Blockx.Lua.ValueToCode(this, "AT1", order1) ?? "1";
            string start = string.Empty;
            // Lua string.sub counts from 1, and negative indices count back from the end, so FIRST
            // maps to 1 and FROM_END n maps to -n.
            if (where1 == "FIRST")
            {
                start = "1";
            }
            else if (where1 == "FROM_START")
            {
                start = at1;
            }
            else if (where1 == "FROM_END")
            {
                start = "-" + at1;
            }

            string where2 = GetFieldValue("WHERE2") as string;
            Order order2 = where2 == "FROM_END" ? Order.Unary : Order.None;
            string at2 = Blockx.Lua.ValueToCode(this, "AT2", order2) ?? "1";
            string end = string.Empty;
            // LAST maps to -1, which string.sub reads as the final character.
            if (where2 == "LAST")
            {
                end = "-1";
            }
            else if (where2 == "FROM_START")
            {
                end = at2;
            }
            else if (where2 == "FROM_END")
            {
                end = "-" + at2;
            }

            // Example from the block description: FROM_START 12 and FROM_END 1 give
            // string.sub(text, 12, -1), i.e. from the 12th character to the end.
            return ($"string.sub({text}, {start}, {end})", Order.High);
        }

        /// <summary>
        /// Fires when the user picks a new start mode; it reads the field back and lets
        /// UpdateInputs show or hide AT1 and raise the event.
        /// </summary>
        private void OnWhere1FieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateInputs(GetFieldValue("WHERE1") as string, "1", true);
        }

        /// <summary>
        /// Same as the start handler, but for the end mode and AT2.
        /// </summary>
        private void OnWhere2FieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateInputs(GetFieldValue("WHERE2") as string, "2", true);
        }

    }
}
