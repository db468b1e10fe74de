/*
 * Builds the join block, which concatenates a variable number of String or Number inputs into one
 * Lua text expression. The input count is kept in _items and mirrored to the block state key
 * "ITEMS". The constructor rebuilds ADD0..ADD(n-1) from that value, with a minimum of two. A plus
 * icon on the first row appends a new input. Delete icons sit on inputs from ADD2 upward, and only
 * the highest-numbered one is visible. Both click handlers update _items and State, refresh the
 * layout and raise a custom change event with the affected index. GenerateCode picks the Lua form
 * by item count: `..` for two, table.concat for more. The context menu adds quick-wrap actions
 * around the joined text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Block for create a single text from multiple items
    /// </summary>
    [BlockDescription(Description = "Links items to text.",
        ReturnType = "String",
        InputType = "ADD0:String|Number; ADD1:String|Number",
        XmlExample = "<block type=\"text_join\" ITEMS=\"4\">\n" +
        "  <value name=\"ADD0\">\n" +
        "    <block type=\"text_convert\">\n" +
        "      <value name=\"VALUE\">\n" +
        "        <block type=\"pb_get_listitem_number_column_index\" data=\"True~False\">\n" +
        "          <field name=\"LIST\">DF_CurrentMaterials</field>\n" +
        "          <field name=\"COLUMN\">Number</field>\n" +
        "          <value name=\"INDEX\">\n" +
        "            <block type=\"variables_get\" data=\"index~Number\">\n" +
        "              <field name=\"VAR\" variabletype=\"Number\">index</field>\n" +
        "            </block>\n" +
        "          </value>\n" +
        "        </block>\n" +
        "      </value>\n" +
        "    </block>\n" +
        "  </value>\n" +
        "  <value name=\"ADD1\">\n" +
        "    <block type=\"text_2\">\n" +
        "      <field name=\"TEXT\"> </field>\n" +
        "    </block>\n" +
        "  </value>\n" +
        "  <value name=\"ADD2\">\n" +
        "    <block type=\"pb_get_listitem_string_column_index\" data=\"True~False\">\n" +
        "      <field name=\"LIST\">DF_CurrentMaterials</field>\n" +
        "      <field name=\"COLUMN\">Name</field>\n" +
        "      <value name=\"INDEX\">\n" +
        "        <block type=\"variables_get\" data=\"index~Number\">\n" +
        "          <field name=\"VAR\" variabletype=\"Number\">index</field>\n" +
        "        </block>\n" +
        "      </value>\n" +
        "    </block>\n" +
        "  </value>\n" +
        "  <value name=\"ADD3\">\n" +
        "    <block type=\"text_2\">\n" +
        "      <field name=\"TEXT\"> was ordered from the warehouse.</field>\n" +
        "    </block>\n" +
        "  </value>\n" +
        "</block>"
        )]
    [TypeName("text_join")]
    public class StringJoinBlock : Block
    {
        // SVG-style path geometry for the icon that CreatePathIconField uses when add is true.
        private const string AddPathIcon = "M75.429,34.286H61.715v27.429H34.286v13.714h27.429v27.43h13.714v-27.43h27.429V61.715H75.429V34.286z" +
            " M109.715,0H27.429    C12.28,0,0,12.281,0,27.429v82.286c0,15.149,12.28,27.429,27.429,27.429h82.286c15.149,0,27.429-12.28,27.429-27.429V27.429    C137.144,12.281,124.864,0,109.715,0z M123.43,102.858c0,11.361-9.21,20.572-20.571,20.572H34.286    c-11.361,0-20.571-9.21-20.571-20.572V34.286c0-11.361,9.21-20.572,20.571-20.572h68.573c11.361,0,20.571,9.21,20.571,20.572    V102.858z";
        // Path geometry for the delete icon used on inputs ADD2 and above.
        private const string DeletePathIcon = "m109.715,0h-82.286c-15.149,0-27.429,12.281-27.429,27.429v82.287c0,15.148 12.28,27.428 27.429,27.428h82.286c15.148,0 27.429-12.28 27.429-27.428v-82.287c0-15.148-12.28-27.429-27.429-27.429zm13.715,102.858c0,11.362-9.21,20.572-20.572,20.572h-68.572c-11.361,0-20.571-9.21-20.571-20.572v-68.572c0-11.361 9.21-20.572 20.571-20.572h68.572c11.362,0 20.572,9.21 20.572,20.572v68.572zm-36.604-61.545l-18.254,18.254-18.255-18.254-9.127,9.127 18.254,18.254-18.254,18.254 9.127,9.126 18.254-18.253 18.254,18.253 9.127-9.126-18.253-18.254 18.254-18.254-9.127-9.127z";

        // Number of ADD inputs currently on the block; every change is written to State "ITEMS"
        // alongside it.
        private uint _items;

        public StringJoinBlock(Workspace workspace, string typeName, string id, string data, string state) 
          : base(workspace, typeName, id, data, state)
        {
            uint number = 0;
            // A missing, non-numeric or too small ITEMS value is replaced by 2, e.g. ITEMS="1" or
            // ITEMS="x" both yield two inputs.
            if (!uint.TryParse(State.Get("ITEMS"), out number) || number < 2)
            {
                number = 2;
            }

            _items = number;
            // The normalised count is written back so the saved state matches the inputs actually
            // built.
            State.Set("ITEMS", _items.ToString());

            // The first row carries the add icon; number 0 only sets its Tag, which the add
            // handler never reads.
            var pathIcon = CreatePathIconField(true, 0);
            AppendValueInput("ADD0")
                .SetCheck("String", "Number")
                .AppendField(pathIcon)
                .AppendField(Loc(Localization.Keys._General_CreateTextWith));

            AppendValueInput("ADD1")
                .SetCheck("String", "Number");

            // From here, number counts only the extra inputs beyond ADD0 and ADD1. With ITEMS="4"
            // the loop runs for k = 2 and 3, creates ICO2 hidden and ICO3 visible.
            number = number - 2;
            for (uint j = 0; j < number; j = j + 1)
            {
                var k = j + 2;
                var dIconField = CreatePathIconField(false, k);
                // Only the last extra input shows its delete icon, so the user can delete just
                // that input, which keeps the names ADD0..ADD(n-1) in sequence.
                dIconField.Control.Visibility = (j == number - 1) ? Visibility.Visible : Visibility.Hidden;

                AppendValueInput("ADD" + k)
                    .AppendField(dIconField, "ICO" + k)
                    .SetCheck("String", "Number");
            }

            SetColour(Constants.BlocksHueText);
            SetOutput(true, "String");
            SetToolTip(Loc(Localization.Keys._General_CreateAPieceOfTextByJoiningTogetherAnyNumberOfItems_));
        }

        public override CodeInfo GenerateCode()
        {
            // The two lowest counts have their own forms: zero items yields the empty literal, and
            // one item is wrapped in tostring so a Number input still gives text.
            if (_items == 0)
            {
                return ("''", Order.Atomic);
            }
            else if (_items == 1)
            {
                string text = Blockx.Lua.ValueToCode(this, "ADD0", Order.None) ?? "''";
                return ($"tostring({text})", Order.High);
            }
            else if (_items == 2)
            {
                // Each side is requested at concatenation precedence because it becomes an operand
                // of Lua's `..`, e.g. a .. ' ' .. b for two items.
                string left = Blockx.Lua.ValueToCode(this, "ADD0", Order.Concatenation) ?? "''";
                string right = Blockx.Lua.ValueToCode(this, "ADD1", Order.Concatenation) ?? "''";

                return ($"{left} .. {right}", Order.Concatenation);
            }
            else
            {
                // Three or more items are collected as ADD0..ADD(_items-1) into one table.concat
                // call. Unconnected slots become '', e.g. table.concat({a, ' ', b, '.'}).
                string[] texts = new string[this._items];
                for (int i = 0; i < this._items; i++)
                {
                    texts[i] = Blockx.Lua.ValueToCode(this, "ADD" + i, Order.None) ?? "''";
                }

                return ("table.concat({" + string.Join(", ", texts) + "})", Order.High);
            }
        }

        // Opts this block into the wrapping-block options for its context menu.
        protected override bool UseWrappingBlockOptionsForContextMenu()
        {
            return true;
        }

        protected override ContextMenuOptions GetWrappingBlockOptionsForContextMenu()
        {
            // Adds length-of, to-number and replace quick-wrap entries to the base wrapping
            // options.
            var options = base.GetWrappingBlockOptionsForContextMenu();
            return CreateDefaultQuickWrapActions(
                options,
                new[] { QuickWrapLengthOf, QuickWrapToNumber, QuickWrapReplaceString }
            );
        }

        protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            // A quick-wrap action ID is handled first; the base handler then runs for every click,
            // so the default menu items keep working.
            var actionId = GetContextMenuActionID(sender);
            HandleDefaultQuickWrapActionID(actionId);
            base.OnContextMenuItemClicked(sender, e);
        }

        // The Tag records the name of the input that owns the icon; the delete handler reads it to
        // know which input to remove.
        private FieldPath CreatePathIconField(bool add, uint number)
        {
            var pathField = new FieldPath(add ? AddPathIcon : DeletePathIcon, 16, 16);
            pathField.Control.Tag = "ADD" + number;
            // An arrow cursor and a hover opacity change mark the icon as clickable; the click
            // handler depends on whether it is an add or a delete icon.
            pathField.Control.Cursor = Cursors.Arrow;
            pathField.Control.ToolTip = add ? Loc(Localization.Keys._General_AddNewInputForTheJoinFunction) : Loc(Localization.Keys._General_DeleteCurrentInput);
            pathField.Control.MouseEnter += OnPathIconMouseEnter;
            pathField.Control.MouseLeave += OnPathIconMouseLeave;

            if (add)
            {
                pathField.Control.MouseLeftButtonDown += OnAddPathIconMouseLeftButtonDown;
            }
            else
            {
                pathField.Control.MouseLeftButtonDown += OnDeletePathIconMouseLeftButtonDown;
            }

            return pathField;
        }

        // The handlers cast sender to Viewbox, so they assume FieldPath's control is a Viewbox.
        private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 0.5;
        }

        private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 1;
        }

        private void OnAddPathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hides every current delete icon (ICO2..ICO(_items-1)) before appending, so only the
            // new last input's icon stays visible. Example: with 4 items, ICO2 and ICO3 are
            // hidden, _items becomes 5, and ADD4 with ICO4 is added.
            if (sender is Viewbox)
            {
                for (uint i = 2; i < this._items; i++)
                {
                    var pathField = GetField("ICO" + i);
                    pathField.Control.Visibility = Visibility.Hidden;
                }

                // The compound assignment increments _items and stores the new count in one step,
                // so the field and the state stay equal.
                State.Set("ITEMS", (this._items += 1).ToString());

                uint addIndex = this._items - 1;
                var pathIcon = CreatePathIconField(false, addIndex);
                // New inputs get the same String/Number check as the fixed ones.
                AppendValueInput("ADD" + addIndex)
                    .SetCheck("String", "Number")
                    .AppendField(pathIcon, "ICO" + addIndex);

                // Refreshes the layout first, then raises the event with true (added) and the new
                // input's index.
                UpdateAfterContentChange();
                Blockx.Events.RaiseBlockChangedCustomEvent(this, new StringJoinCustomEventInfo(true, addIndex));
            }
            // Marks the click handled so the routed mouse event does not go on to the block
            // underneath.
            e.Handled = true;
        }

        private void OnDeletePathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var viewbox = sender as Viewbox;
            if (viewbox != null)
            {
                var data = viewbox.Tag as string;
                if (data != null)
                {
                    var input = GetInput(data);
                    if (input != null)
                    {
                        // A connected block is detached and bumped away before its input is
                        // removed.
                        if (input.IsConnected())
                        {
                            var oldConnection = input.Connection.TargetConnection;
                            input.Connection.Disconnect();
                            oldConnection.BumpAwayFrom(input.Connection);
                        }

                        // Decrements and stores the count, then shows the delete icon of the new
                        // last input. Example: deleting ADD4 from 5 items gives 4 items and shows
                        // ICO3. With 2 items left, no delete icon remains.
                        State.Set("ITEMS", (this._items -= 1).ToString());
                        if (this._items > 2)
                        {
                            var pathField = GetField("ICO" + (this._items - 1));
                            pathField.Control.Visibility = Visibility.Visible;
                        }

                        RemoveInput(data, true);
                        // The index is parsed from the Tag after the "ADD" prefix, e.g. "ADD4"
                        // gives 4, and is sent with false (removed) in the event.
                        uint event_index = uint.Parse(data.Substring(3));
                        UpdateAfterContentChange();
                        Blockx.Events.RaiseBlockChangedCustomEvent(this, new StringJoinCustomEventInfo(false, event_index));
                    }
                }
            }
            e.Handled = true;
        }
    }
}
