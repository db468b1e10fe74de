/*
 * Defines a value block that produces a shift duration number by emitting a call to
 * date.calculateshiftduration with a shift start, a shift end and a variable number of pause
 * start/end pairs. The pause count lives in the block's State under PAUSES. The constructor
 * restores the count and builds one pair of inputs per pause. The add and delete icons on the
 * first input grow or shrink the count one pair at a time, and GenerateCode reads the same count
 * to walk PAUSE1 through PAUSEn. Each change to the pause inputs updates State, _pauses and the
 * inputs together and raises a block-changed custom event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Shapes = System.Windows.Shapes;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_date_calculate_shift_duration")]
    [BlockDescription("Calculates the time in seconds between SHIFTSTART and SHIFTEND minus the times of the pauses.",
        "Number",
        "SHIFTSTART:String; SHIFTEND:String",
        "<block type=\"pb_date_calculate_shift_duration\" PAUSES=\"2\"><value name=\"SHIFTSTART\"><block type=\"text_2\"><field name=\"TEXT\">08:00</field></block></value><value name=\"SHIFTEND\"><block type=\"text_2\"><field name=\"TEXT\">16:00</field></block></value><value name=\"PAUSE1START\"><block type=\"text_2\"><field name=\"TEXT\">09:20</field></block></value><value name=\"PAUSE1END\"><block type=\"text_2\"><field name=\"TEXT\">09:40</field></block></value><value name=\"PAUSE2START\"><block type=\"text_2\"><field name=\"TEXT\">12:00</field></block></value><value name=\"PAUSE2END\"><block type=\"text_2\"><field name=\"TEXT\">12:45</field></block></value></block>")]
    internal class PBCalculateShiftDurationBlock : Block
    {
        /// <summary>
        /// Path geometry for the add icon, handed to FieldPath by CreatePathIconField.
        /// </summary>
        private const string AddPathIcon = "M75.429,34.286H61.715v27.429H34.286v13.714h27.429v27.43h13.714v-27.43h27.429V61.715H75.429V34.286z M109.715,0H27.429    C12.28,0,0,12.281,0,27.429v82.286c0,15.149,12.28,27.429,27.429,27.429h82.286c15.149,0,27.429-12.28,27.429-27.429V27.429    C137.144,12.281,124.864,0,109.715,0z M123.43,102.858c0,11.361-9.21,20.572-20.571,20.572H34.286    c-11.361,0-20.571-9.21-20.571-20.572V34.286c0-11.361,9.21-20.572,20.571-20.572h68.573c11.361,0,20.571,9.21,20.571,20.572    V102.858z";
        /// <summary>
        /// Path geometry for the delete icon; the field built from it is registered as DELICO so
        /// its visibility can be switched later.
        /// </summary>
        private const string DeletePathIcon = "m109.715,0h-82.286c-15.149,0-27.429,12.281-27.429,27.429v82.287c0,15.148 12.28,27.428 27.429,27.428h82.286c15.148,0 27.429-12.28 27.429-27.428v-82.287c0-15.148-12.28-27.429-27.429-27.429zm13.715,102.858c0,11.362-9.21,20.572-20.572,20.572h-68.572c-11.361,0-20.571-9.21-20.571-20.572v-68.572c0-11.361 9.21-20.572 20.571-20.572h68.572c11.362,0 20.572,9.21 20.572,20.572v68.572zm-36.604-61.545l-18.254,18.254-18.255-18.254-9.127,9.127 18.254,18.254-18.254,18.254 9.127,9.126 18.254-18.253 18.254,18.253 9.127-9.126-18.253-18.254 18.254-18.254-9.127-9.127z";
        /// <summary>
        /// Number of pause pairs on the block; pair N is the inputs PAUSE{N}START and PAUSE{N}END,
        /// numbered from 1 without gaps, and the value is mirrored in State under PAUSES.
        /// </summary>
        private uint _pauses;

        public PBCalculateShiftDurationBlock(Workspace workspace, string typeName, string id, string data, string state)
            : base(workspace, typeName, id, data, state)
        {
            // A missing, non-numeric or negative PAUSES entry fails the unsigned parse and falls
            // back to zero; for example "abc" or "-1" give 0, while "2" gives two pairs.
            if (!uint.TryParse(State.Get("PAUSES"), out var value))
            {
                value = 0;
            }

            _pauses = value;
            // Writes the parsed value back so State holds the normalized count even when the entry
            // was absent or invalid.
            State.Set("PAUSES", _pauses.ToString());

            // Both icons sit on the first input ahead of its label: the add icon unnamed, the
            // delete icon under DELICO.
            AppendValueInput("SHIFTSTART")
                .SetCheck("String")
                .AppendField(CreatePathIconField(true))
                .AppendField(CreatePathIconField(false), "DELICO")
                .AppendField(Loc("PBCalculateShiftDurationBlock_ShiftFrom"));
            AppendValueInput("SHIFTEND")
                .SetCheck("String")
                .AppendField(Loc("PBCalculateShiftDurationBlock_Until"));

            // With no pauses there is nothing to remove, so the delete icon starts hidden.
            if (_pauses == 0)
            {
                GetField("DELICO").Control.Visibility = Visibility.Collapsed;
            }

            // Inputs are built for pauses 1 through _pauses in order, so a count of 2 yields
            // PAUSE1START, PAUSE1END, PAUSE2START and PAUSE2END, the same names GenerateCode
            // reads.
            for (uint i = 0; i < _pauses; i++)
            {
                var pauseNumber = i + 1;
                AppendValueInput($"PAUSE{pauseNumber}START")
                    .SetCheck("String")
                    .AppendField(Loc("PBCalculateShiftDurationBlock_Pause_0_From", pauseNumber));
                AppendValueInput($"PAUSE{pauseNumber}END")
                    .SetCheck("String")
                    .AppendField(Loc("PBCalculateShiftDurationBlock_Until"));
            }
            
            this.SetColour(Constants.BlocksHueDate);
            SetOutput(true, "Number");

            SetToolTip(Loc("General_ReturnsTheLengthOfAShiftWithoutPausesInSeconds"));
        }

        /// <summary>
        /// Builds the call from the shift bounds followed by each pause pair in number order, and
        /// any empty input becomes '00:00'. With one pause and nothing attached the result is
        /// date.calculateshiftduration('00:00', '00:00', '00:00', '00:00').
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            var shiftStart = Blockx.Lua.ValueToCode(this, "SHIFTSTART", Order.None) ?? "'00:00'";
            var shiftEnd = Blockx.Lua.ValueToCode(this, "SHIFTEND", Order.None) ?? "'00:00'";
            var code = $"date.calculateshiftduration({shiftStart}, {shiftEnd}";
            for (int i = 0; i < _pauses; i++)
            {
                var pauseNumber = i + 1;
                var pauseStart = Blockx.Lua.ValueToCode(this, $"PAUSE{pauseNumber}START", Order.None) ?? "'00:00'";
                var pauseEnd = Blockx.Lua.ValueToCode(this, $"PAUSE{pauseNumber}END", Order.None) ?? "'00:00'";
                code += $", {pauseStart}, {pauseEnd}";
            }
            code += ")";
            return (code, Order.None);
        }

        /// <summary>
        /// Creates a 16 by 16 icon field for either the add or the remove action; both share the
        /// hover handlers and differ only in geometry, tooltip and click handler.
        /// </summary>
        private FieldPath CreatePathIconField(bool add)
        {
            var pathIcon = new FieldPath(add ? AddPathIcon : DeletePathIcon, 16, 16);
            pathIcon.Control.Cursor = Cursors.Arrow;
            pathIcon.Control.ToolTip = add
                ? ResourcesHelper.GetValue("PBCalculateShiftDurationBlock_AddPause")
                : ResourcesHelper.GetValue("PBCalculateShiftDurationBlock_RemovePause");
            pathIcon.Control.MouseEnter += OnPathIconMouseEnter;
            pathIcon.Control.MouseLeave += OnPathIconMouseLeave;

            if (add)
            {
                pathIcon.Control.MouseLeftButtonDown += OnAddPathIconMouseLeftButtonDown;
            }
            else
            {
                pathIcon.Control.MouseLeftButtonDown += OnDeletePathIconMouseLeftButtonDown;
            }

            return pathIcon;
        }

        /// <summary>
        /// Dims the icon to half opacity while the pointer is over it; the sender is the icon's
        /// Viewbox control.
        /// </summary>
        private void OnPathIconMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 0.5;
        }

        /// <summary>
        /// Restores full opacity when the pointer leaves the icon.
        /// </summary>
        private void OnPathIconMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 1.0;
        }

        /// <summary>
        /// Appends one more pause pair after the existing ones and makes the delete icon available.
        /// </summary>
        private void OnAddPathIconMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is Viewbox)
            {
                GetField("DELICO").Control.Visibility = Visibility.Visible;
                
                // The count is incremented before the inputs are named, so going from 2 to 3
                // pauses creates PAUSE3START and PAUSE3END and State then reads 3.
                State.Set("PAUSES", (++_pauses).ToString());

                var pauseNumber = _pauses;
                
                AppendValueInput($"PAUSE{pauseNumber}START")
                    .SetCheck("String")
                    .AppendField(Loc("PBCalculateShiftDurationBlock_Pause_0_From", pauseNumber));
                AppendValueInput($"PAUSE{pauseNumber}END")
                    .SetCheck("String")
                    .AppendField(Loc("PBCalculateShiftDurationBlock_Until"));
                
                // Relayout and the change event come after the new inputs exist; the event carries
                // true and the number of the pair that was added.
                UpdateAfterContentChange();
                Blockx.Events.RaiseBlockChangedCustomEvent(this, new CalculateShiftDurationCustomEventInfo(true, pauseNumber));
            }

            // Marks the routed click as handled so it does not bubble on to elements that contain
            // the icon.
            e.Handled = true;
        }

        /// <summary>
        /// Removes only the highest-numbered pause pair, which keeps the remaining pairs numbered 1
        /// through n.
        /// </summary>
        private void OnDeletePathIconMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is Viewbox)
            {
                var pauseNumber = _pauses;
                
                var startInput = GetInput($"PAUSE{pauseNumber}START");
                var endInput = GetInput($"PAUSE{pauseNumber}END");

                // The count is lowered only when both inputs of the last pair are found; otherwise
                // the click changes nothing beyond being marked handled.
                if (startInput != null && endInput != null)
                {
                    // Decrementing first means that at one pause the delete icon is hidden in the
                    // same click that removes PAUSE1START and PAUSE1END.
                    State.Set("PAUSES", (--_pauses).ToString());

                    if (_pauses == 0)
                    {
                        GetField("DELICO").Control.Visibility = Visibility.Collapsed;
                    }
                    
                    RemoveInput(startInput.Name, true);
                    RemoveInput(endInput.Name, true);

                    UpdateAfterContentChange();
                    // The event reports false and the number of the removed pair, captured before
                    // the decrement.
                    Blockx.Events.RaiseBlockChangedCustomEvent(this, new CalculateShiftDurationCustomEventInfo(false, pauseNumber));
                }
            }

            e.Handled = true;
        }
    }
}
