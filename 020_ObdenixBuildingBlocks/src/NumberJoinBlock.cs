/*
 * Builds a Lua arithmetic expression from a growable list of number inputs joined by one chosen
 * operator. The input count is kept in _items and mirrored into the block state under ITEMS, so
 * the constructor can rebuild the same inputs ADD0..ADD{n-1} when the block is recreated. The add
 * icon on ADD0 appends a new last input, and the visible delete icon on the last extra input
 * removes it. Both handlers update the count, the ICO field visibility and the state, then refresh
 * the block and raise a change event. GenerateCode reads the count and the OP field to join the
 * inputs' generated code.
 */
namespace Obdenix.BuildingBlocks
{

    using Newtonsoft.Json.Linq;

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// number_join
    /// </summary>
    [TypeName("number_join", new string[] { }), BlockDescription("Combines several numbers with `OP` (e.g. sum).", "Number", "ADD0:Number; OP:Enum; ADD1:Number", "<block type=\"number_join\" ITEMS=\"2\"><field name=\"OP\">ADD</field><value name=\"ADD0\"><block type=\"pb_get_dataflow_parameter_item_column\" data=\"Completed~Number\" /></value><value name=\"ADD1\"><block type=\"pb_get_dataflow_parameter_item_column\" data=\"InProgress~Number\" /></value></block>")]
    public class NumberJoinBlock : Block
    {
        // ReSharper disable InconsistentNaming
        private const string AddPathIcon = "M75.429,34.286H61.715v27.429H34.286v13.714h27.429v27.43h13.714v-27.43h27.429V61.715H75.429V34.286z M109.715,0H27.429" +
                                           "    C12.28,0,0,12.281,0,27.429v82.286c0,15.149,12.28,27.429,27.429,27.429h82.286c15.149,0,27.429-12.28,27.429-27.429V27.429" +
                                           "    C137.144,12.281,124.864,0,109.715,0z M123.43,102.858c0,11.361-9.21,20.572-20.571,20.572H34.286" +
                                           "    c-11.361,0-20.571-9.21-20.571-20.572V34.286c0-11.361,9.21-20.572,20.571-20.572h68.573c11.361,0,20.571,9.21,20.571,20.572" +
                                           "    V102.858z";

        // Path markup for the delete icon, drawn by FieldPath in CreatePathIconField at 16 by 16
        // for each input from ADD2 on.
        private const string DeletePathIcon = "m109.715,0h-82.286c-15.149,0-27.429,12.281-27.429,27.429v82.287c0,15.148 12.28,27.428 27.429,27.428" +
                                              "h82.286c15.148,0 27.429-12.28 27.429-27.428v-82.287c0-15.148-12.28-27.429-27.429-27.429zm13.715,102.858c0,11.362-9.21,20.572-20.572,20.572" +
                                              "h-68.572c-11.361,0-20.571-9.21-20.571-20.572v-68.572c0-11.361 9.21-20.572 20.571-20.572h68.572c11.362,0 20.572,9.21 20.572,20.572v68.572zm-36.604-61.545l-18.254,18.254-18.255-18.254" +
                                              "-9.127,9.127 18.254,18.254-18.254,18.254 9.127,9.126 18.254-18.253 18.254,18.253 9.127-9.126-18.253-18.254 18.254-18.254" +
                                              "-9.127-9.127z";
        // ReSharper restore InconsistentNaming


        private uint _items;

        // Rebuilds the inputs from the saved ITEMS count, so a block restored with ITEMS "4" gets
        // ADD0 to ADD3, with delete icons on ADD2 and ADD3.
        public NumberJoinBlock(Workspace workspace, string typeName, string id, string data, string state) : base(workspace, typeName, id, data, state)
        {
            uint items = 0;

            // A missing or unparsable count, or one below 2, falls back to 2, so the two fixed
            // inputs are always built.
            if (!uint.TryParse(this.State.Get("ITEMS"), out items) || items < 2)
            {
                items = 2;
            }
            this._items = items;
            // Writes the normalised count back so the state matches the inputs actually built; a
            // saved "1" becomes "2".
            this.State.Set("ITEMS", _items.ToString());

            // ADD0 carries the add icon and the OP dropdown; its icon field is appended without a
            // field name, unlike the ICO fields of the extra inputs.
            AppendValueInput("ADD0")
                .SetCheck(new[] { "Number" })
                .AppendField(this.CreatePathIconField(true, 0), null)
                .AppendField(this.Loc("_General_CreateNumber")) 
                .AppendFieldDropdown(new OptionList { {"+", "ADD"}, { "-", "MINUS" }, { "*", "MULTIPLY" } }, "OP")
                .AppendField(this.Loc("_General_CreateNumberWith")); 

            AppendValueInput("ADD1")
                .SetCheck(new[] { "Number" });

            // From here items counts only the extra inputs beyond ADD0 and ADD1.
            items -= 2;
            // additional items - create inputs with a delete icon, only the last icon is visible
            for (uint i = 0; i < items; i++)
            {
                // Extra inputs are numbered from 2, so with ITEMS 4 the loop creates ADD2/ICO2 and
                // ADD3/ICO3.
                uint n = i + 2;
                var delIcon = this.CreatePathIconField(false, n);
                // Only the highest-numbered delete icon is shown; with two extras ICO2 is hidden
                // and ICO3 visible.
                delIcon.Control.Visibility = (i == items - 1) ? Visibility.Visible : Visibility.Hidden;

                AppendValueInput($"ADD{n}")
                    .AppendField(delIcon, $"ICO{n}")
                    .SetCheck(new[] { "Number" });
            }

            this.SetColour(Constants.BlocksHueMath);
            this.SetOutput(true, new[] { "Number" });
            this.SetToolTip(this.Loc("_General_CreateANumberByJoiningTogetherAnyNumberOfItems_"));
        }

        // Produces the joined expression together with the precedence of its outermost operator.
        public override CodeInfo GenerateCode()
        {
            // With no inputs the result is the literal 0.
            if (_items == 0)
            {
                return ("0", Order.Atomic);
            }

            var operations = new Dictionary<string, Tuple<string, Order>>
            {
                { "ADD", new Tuple<string, Order>("+", Order.Additive) },
                { "MINUS", new Tuple<string, Order>("-", Order.Additive) },
                { "MULTIPLY", new Tuple<string, Order>("*", Order.Multiplicative) },
                { "DIVIDE", new Tuple<string, Order>("/", Order.Multiplicative) },
                { "POWER", new Tuple<string, Order>("^", Order.Exponentiation) }
            };

            // The dictionary indexer throws KeyNotFoundException if OP holds a value that is not
            // one of these five keys.
            var op = operations[(string)GetFieldValue("OP")];
            string operation = op.Item1;
            Order strongest = op.Item2;

            // A single input is requested with no surrounding precedence and the result is
            // reported as High.
            if (_items == 1)
            {
                return (Blockx.Lua.ValueToCode(this, "ADD0", Order.None) ?? "0", Order.High);
            }

            if (_items == 2)
            {
                // Both operands are requested at the operator's own precedence, so a child binding
                // as loose or looser gets parenthesised. The whole expression
                // reports the operator's precedence.
                var firstParameter = Blockx.Lua.ValueToCode(this, "ADD0", strongest) ?? "0";
                var secondParameter = Blockx.Lua.ValueToCode(this, "ADD1", strongest) ?? "0";
                // E.g. OP ADD with inputs a and b gives "a + b" at Order.Additive; an empty ADD1
                // gives "a + 0".
                return ($"{firstParameter} {operation} {secondParameter}", strongest);
            }

            // One slot per input, filled in input order from ADD0 upward.
            string[] parameters = new string[_items];
            for (int i = 0; i < _items; i++)
            {
                // With three or more inputs the operands are requested at the operator's precedence
                // and joined, e.g. "a - b - c". An empty input becomes "0".
                parameters[i] = Blockx.Lua.ValueToCode(this, $"ADD{i}", strongest) ?? "0";
            }

            // With MULTIPLY and inputs x, y, z this joins to "x * y * z", reported at
            // Order.Multiplicative.
            var expr = string.Join($" {operation} ", parameters);
            return (expr ?? "", strongest);
        }

        // Builds the 16 by 16 icon used either as the add button on ADD0 or as a delete button;
        // the Tag records the owning input name, which the delete handler uses to find and number
        // the input.
        private FieldPath CreatePathIconField(bool @add, uint number)
        {
            var pathIcon = new FieldPath(@add ? AddPathIcon : DeletePathIcon, 16, 16);
            pathIcon.Control.Tag = $"ADD{number}";
            pathIcon.Control.Cursor = Cursors.Arrow;
            pathIcon.Control.ToolTip = @add ? this.Loc("_General_AddNewInputForTheJoinFunction") : this.Loc("_General_DeleteCurrentInput");
            pathIcon.Control.MouseEnter += this.OnPathIconMouseEnter;
            pathIcon.Control.MouseLeave += this.OnPathIconMouseLeave;
            if (@add)
            {
                pathIcon.Control.MouseLeftButtonDown += this.OnAddPathIconMouseLeftButtonDown;
            }
            else
            {
                pathIcon.Control.MouseLeftButtonDown += this.OnDeletePathIconMouseLeftButtonDown;
            }

            return pathIcon;
        }

        // Dims the icon to half opacity while the pointer is over it; the sender is the icon
        // control, cast to Viewbox.
        private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 0.5;
        }

        // Restores full opacity when the pointer leaves.
        private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 1;
        }

        // Appends a new last input with its own delete icon; e.g. with _items 3, ICO2 is hidden,
        // the count becomes 4 and ADD3 with ICO3 is added.
        private void OnAddPathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Viewbox)
            {
                // hide prev field icon
                for (uint i = 2; i < _items; i++)
                {
                    // Hides every existing delete icon so that the one about to be added is the
                    // only visible one.
                    this.GetField($"ICO{i}").Control.Visibility = Visibility.Hidden;
                }

                // create new input
                this.State.Set("ITEMS", (++_items).ToString());
                // The count was incremented first, so the new input's index is one less than it.
                var number = _items - 1;
                AppendValueInput($"ADD{number}")
                    .SetCheck(new[] { "Number" })
                    .AppendField(this.CreatePathIconField(false, number), $"ICO{number}");

                this.UpdateAfterContentChange();
                // Reports the added input's number to listeners after the layout refresh.
                this.RaiseBlockChangedCustomEvent(new NumberJoinCustomEventInfo(true, number));
            }
            // Marks the click as handled so the routed mouse event is not processed further along
            // its route.
            e.Handled = true;
        }

        private void OnDeletePathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The tag set in CreatePathIconField names the input this icon belongs to, such as
            // "ADD3".
            if (sender is Viewbox viewbox && viewbox.Tag is string tag)
            {
                var input = this.GetInput(tag);
                if (input != null)
                {
                    // detach potential connected block
                    if (input.IsConnected())
                    {
                        // A connected child block is disconnected and bumped away from this input
                        // before the input is removed.
                        var connection = input.Connection.TargetConnection;
                        input.Connection.Disconnect();
                        connection.BumpAwayFrom(input.Connection);
                    }

                    // Only the last delete icon is visible, so the removed input is the
                    // highest-numbered one and decrementing keeps the names ADD0..ADD{_items-1}
                    // contiguous.
                    this.State.Set("ITEMS", (--_items).ToString());

                    // show new last icon
                    if (_items > 2)
                    {
                        // The new last extra input's icon becomes visible; at a count of 2 no
                        // extra inputs remain, so none is shown.
                        this.GetField($"ICO{_items - 1}").Control.Visibility = Visibility.Visible;
                    }

                    // remove input
                    this.RemoveInput(tag);

                    // Skips the three-letter "ADD" prefix to recover the input number, e.g. "ADD3"
                    // gives 3, which is reported in the change event.
                    uint n = uint.Parse(tag.Substring(3));
                    this.UpdateAfterContentChange();
                    this.RaiseBlockChangedCustomEvent(new NumberJoinCustomEventInfo(false, n));
                }
            }
            e.Handled = true;
        }
    }
}
