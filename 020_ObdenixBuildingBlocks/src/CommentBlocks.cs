/*
 * Defines three statement blocks that emit Lua: a comment block, an error-raising block and a
 * return block. The comment block holds two text inputs, a single-line one and a multi-line one,
 * and shows only one of them. The "MLTI" entry in the block's State chooses which: "1" means
 * multi-line, and any other value, including no entry, means single-line. Clicking the icon beside
 * the visible input, or the context-menu entry, flips that entry, copies the text across in the
 * other input's format and swaps which input is visible. Code generation reads only the active
 * field and yields a "--" line comment, a long-bracket comment, or nothing when the text is empty.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Statement block whose whole code output is a Lua comment built from the active text field;
    /// it implements ICommentBlock and chains above and below like any statement.
    /// </summary>
    [TypeName("add_comment")]
    [BlockDescription(
        description: "Writes the specified text as a comment (does not affect the logic).",
        output: "Statement",
        fields: "TEXT:String",
        examples: @"<block type=""pb_log_text""><value name=""VALUE""><block type=""text""><field name=""TEXT"">Das ist ein Log</field></block></value><next><block type=""add_comment""><field name=""TEXT"">Das ist ein Kommentar</field><next><block type=""pb_set_variable""><field name=""VAR"">mynum</field><value name=""VALUE""><block type=""math_number""><field name=""NUM"">0</field></block></value></block></next></block></next></block>"
    )]
    internal class AddCommentBlock : Block, ICommentBlock
    {
        /// <summary>
        /// Icon geometry that CreatePathIconField places beside the multi-line input, where
        /// clicking it switches to single-line mode.
        /// </summary>
        private const string SingleLinePathIcon = "M16 2C8.3 2 2 8.3 2 16s6.3 14 14 14 14-6.3 14-14S23.7 2 16 2zM22 17H10c-.6 0-1-.4-1-1s.4-1 1-1h12c.6 0 1 .4 1 1S22.6 17 22 17Z";

        /// <summary>
        /// Icon geometry placed beside the single-line input, where clicking it switches to
        /// multi-line mode.
        /// </summary>
        private const string MultiLinesPathIcon = "M16,2C8.3,2,2,8.3,2,16s6.3,14,14,14s14-6.3,14-14S23.7,2,16,2z M22,21H10c-0.6,0-1-0.4-1-1s0.4-1,1-1h12c0.6,0,1,0.4,1,1S22.6,21,22,21z M22,17H10c-0.6,0-1-0.4-1-1s0.4-1,1-1h12c0.6,0,1,0.4,1,1S22.6,17,22,17z M22,13H10c-0.6,0-1-0.4-1-1s0.4-1,1-1h12c0.6,0,1,0.4,1,1S22.6,13,22,13z";

        private double _savedMultilinesHeight = double.NaN;

        /// <summary>
        /// Builds both inputs with their icons, then calls UpdateTextInput once. That hides the
        /// input that does not match the current MLTI entry and brings the active field in line
        /// with the other one.
        /// </summary>
        public AddCommentBlock(Workspace workspace, string typeName, string id, string data, string state)
            : base(workspace, typeName, id, data, state)
        {
            // "SLINP"/"TEXTSL" is the single-line pair and "MLINP"/"TEXTML" the multi-line pair.
            // Both inputs always exist; the rest of the class only toggles their visibility and
            // copies text between the two fields.
            AppendDummyInput(name: "SLINP").AppendFieldTextInput(defaultValue: string.Empty, name: "TEXTSL")
                                           .AppendField(CreatePathIconField(isMultilineTextInput: false));

            AppendDummyInput(name: "MLINP").AppendFieldMultilineTextInput(defaultValue: string.Empty, name: "TEXTML")
                                           .AppendField(CreatePathIconField(isMultilineTextInput: true));

            // Must come after both inputs are appended, because UpdateTextInput does nothing
            // unless it finds both inputs, both fields and both controls.
            UpdateTextInput();

            SetColour(
                value: (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#C8C8C8")
            );

            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("AddCommentBlock_ToolTip"));
        }

        protected override void UpdateAfterCollapsedChanged()
        {
            // The inputs are only shown again when the block is expanded. While
            // collapsed they stay as they are.
            if (Collapsed == false)
            {
                // The mode is read again on every expand, so the visibility follows the current
                // MLTI entry rather than whatever was shown before collapsing.
                bool isMultilineTextInput = IsMultilineTextInput();

                // The null-conditional calls skip a missing input instead of throwing.
                GetInput("MLINP")?.SetVisible(isMultilineTextInput);
                GetInput("SLINP")?.SetVisible(!isMultilineTextInput);
            }
        }

        /// <summary>
        /// Only the active mode's field is used, so text left in the hidden field never reaches the
        /// output. Empty text yields an empty string, so an empty comment block adds no line at
        /// all.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            if (IsMultilineTextInput())
            {
                string multilineCommentContent = (string)GetFieldValue("TEXTML") ?? string.Empty;

                // A null field value has already become empty here. The conversion trims the text
                // and turns stored literal "\n" pairs into real line breaks, so "  a\nb \n" with a
                // literal backslash-n becomes "a", newline, "b".
                multilineCommentContent = ConvertForMultiLines(multilineCommentContent);

                // Picks a long-bracket level that the content cannot close early. For "x]]y" the
                // level is "=", so the result is "--[=[", newline, "x]]y", newline, "--]=]",
                // newline. The "--" before the closing bracket stays inside the comment.
                string level = GetLongBracketLevel(multilineCommentContent);

                string result = (multilineCommentContent.IsNullOrEmpty() ? string.Empty
                                                                         : "--[" + level + "[\n" + multilineCommentContent + "\n--]" + level + "]\n");

                return result;
            }
            else
            {
                // Single-line mode escapes any real line breaks as literal backslash-n, so the
                // text cannot spill onto a second Lua line. For example "a", newline, "b" yields
                // "-- a\nb" with a literal backslash-n, followed by one newline.
                string lineBeginCommentContent = (string)GetFieldValue("TEXTSL") ?? string.Empty;

                lineBeginCommentContent = ConvertForSingleLine(lineBeginCommentContent);

                string result = (lineBeginCommentContent.IsNullOrEmpty() ? string.Empty
                                                                         : "-- " + lineBeginCommentContent + "\n");

                return result;
            }
        }

        /// <summary>
        /// Adds the mode toggle only at the BeforeDebugItems position. The "SWITCHTOMLTI" tag lets
        /// UpdateContextMenu and OnContextMenuItemClicked find the entry again, and its initial
        /// header is replaced by UpdateContextMenu according to the mode.
        /// </summary>
        protected override void CreateContextMenu(ContextMenu contextMenu, ContextMenuBlockPositions position)
        {
            if (position == ContextMenuBlockPositions.BeforeDebugItems)
            {
                var switchMenuEntry = new MenuItem();

                switchMenuEntry.Header = Loc("Block_SwitchToMultilineTextInput");
                switchMenuEntry.Tag = "SWITCHTOMLTI";
                switchMenuEntry.Click += OnContextMenuItemClicked;

                contextMenu.Items.Add(switchMenuEntry);
            }
        }

        /// <summary>
        /// Base runs first. Then each MenuItem tagged "SWITCHTOMLTI" is relabelled to name the mode
        /// it would switch to: MLTI "1" shows the switch-to-default text, any other value the
        /// switch-to-multi-line text.
        /// </summary>
        protected override void UpdateContextMenu()
        {
            base.UpdateContextMenu();

            if (ContextMenu != null)
            {
                foreach (var item in ContextMenu.Items.OfType<MenuItem>())
                {
                    if (item.Tag as string == "SWITCHTOMLTI")
                    {
                        bool isMultilineTextInput = (State.Get("MLTI") == "1");

                        item.Header = Loc((isMultilineTextInput ? "Block_SwitchToDefaultTextInput" : "Block_SwitchToMultilineTextInput"));
                    }
                }
            }
        }

        /// <summary>
        /// Base handling runs first, and only the tagged entry toggles the mode, reading MLTI at
        /// click time. An exception thrown while switching is logged through LogHelper and not
        /// rethrown out of the click handler.
        /// </summary>
        protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            base.OnContextMenuItemClicked(sender, e);

            try
            {
                var item = sender as MenuItem;

                if (item != null)
                {
                    if (item.Tag as string == "SWITCHTOMLTI")
                    {
                        if (State.Get("MLTI") == "1")
                        {
                            SwitchToSingleLineTextInput();
                        }
                        else
                        {
                            SwitchToMultilineTextInput();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Builds the clickable 18x18 icon for one input. The flag names the input it sits beside,
        /// and both the icon and the tooltip describe the other mode: the multi-line input gets the
        /// single-line icon and tooltip, and the reverse. The hover and click handlers are attached
        /// to the field's Control, and the icon is aligned to the top of its row.
        /// </summary>
        private FieldPath CreatePathIconField(bool isMultilineTextInput)
        {
            string iconData = isMultilineTextInput ? SingleLinePathIcon :
                                                     MultiLinesPathIcon;

            var fieldPath = new FieldPath(data: iconData, width: 18d, height: 18d);

            fieldPath.Control.ToolTip = Loc(isMultilineTextInput ? "AddCommentBlock_SingleLineTextInput_ToolTip" :
                                                                   "AddCommentBlock_MultilineTextInput_ToolTip");

            fieldPath.Control.Cursor = System.Windows.Input.Cursors.Arrow;
            fieldPath.Control.MouseEnter += OnPathIconMouseEnter;
            fieldPath.Control.MouseLeave += OnPathIconMouseLeave;
            fieldPath.Control.MouseLeftButtonDown += OnPathIconMouseLeftButtonDown;

            fieldPath.SetVAligment(FieldVAlignment.TopOfRow);

            return fieldPath;
        }

        /// <summary>
        /// Hover feedback: opacity drops to 0.5 on enter and returns to 1 on leave. Both handlers
        /// cast the sender to Viewbox and mark the event handled.
        /// </summary>
        private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
        {
            Viewbox viewbox = sender as Viewbox;

            viewbox.Opacity = 0.5;
            e.Handled = true;
        }

        private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
        {
            Viewbox viewbox = sender as Viewbox;

            viewbox.Opacity = 1;
            e.Handled = true;
        }

        /// <summary>
        /// Toggles from the current mode. Marking the press handled stops the routed event from
        /// reaching handlers on parent elements that do not listen for handled events.
        /// </summary>
        private void OnPathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsMultilineTextInput())
            {
                SwitchToSingleLineTextInput();
            }
            else
            {
                SwitchToMultilineTextInput();
            }

            e.Handled = true;
        }

        /// <summary>
        /// The only place the mode is read for code and icon clicks; only the exact string "1"
        /// counts as multi-line.
        /// </summary>
        private bool IsMultilineTextInput()
        {
            return (State.Get("MLTI") == "1");
        }

        /// <summary>
        /// State is set first because UpdateTextInput reads the mode to decide which field to
        /// overwrite and which input to show. Here TEXTSL receives the converted multi-line text,
        /// then layout is refreshed and a Field change event is raised.
        /// </summary>
        private void SwitchToSingleLineTextInput()
        {
            State.Set("MLTI", "0");

            UpdateTextInput();
            UpdateAfterContentChange();

            Blockx.Events.RaiseBlockChangedEvent(this, EventIDs.Field);

            // Make sure the block is still selected after switching...
            Dispatcher.BeginInvoke(() =>
            {
                // The reselect is queued at Background priority, so it runs only after
                // higher-priority dispatcher work from the switch, such as rendering, has been
                // processed.
                if (IsSelected == false)
                {
                    Select();
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Mirror of SwitchToSingleLineTextInput with MLTI "1". UpdateTextInput then fills TEXTML
        /// from the converted single-line text, replacing whatever TEXTML held before.
        /// </summary>
        private void SwitchToMultilineTextInput()
        {
            State.Set("MLTI", "1");

            UpdateTextInput();
            UpdateAfterContentChange();

            Blockx.Events.RaiseBlockChangedEvent(this, EventIDs.Field);

            // Make sure the block is still selected after switching...
            Dispatcher.BeginInvoke(() =>
            {
                if (IsSelected == false)
                {
                    Select();
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Brings text and visibility in line with the current mode, and silently does nothing if
        /// any input, field (as FieldTextInput) or control is missing. The active field receives
        /// the other field's text converted to its format. It is written only when that differs
        /// from its current value, which avoids a needless SetValue.
        /// </summary>
        private void UpdateTextInput()
        {
            bool isMultilineTextInput = IsMultilineTextInput();

            var lineInput = GetInput("SLINP");

            if (lineInput != null)
            {
                var lineTextInputField = GetField("TEXTSL") as FieldTextInput;

                if (lineTextInputField != null)
                {
                    FlatEditableTextBlock lineTextInputControl = lineTextInputField.Control;

                    if (lineTextInputControl != null)
                    {
                        var multilinesInput = GetInput("MLINP");

                        if (multilinesInput != null)
                        {
                            var multilinesTextInputField = GetField("TEXTML") as FieldTextInput;

                            if (multilinesTextInputField != null)
                            {
                                FlatEditableTextBlock multilinesTextInputControl = multilinesTextInputField.Control;

                                if (multilinesTextInputControl != null)
                                {
                                    var lineText = (lineTextInputField.GetValue() as string) ?? string.Empty;
                                    var multilinesText = (multilinesTextInputField.GetValue() as string) ?? string.Empty;

                                    // Example: going to multi-line with TEXTSL "a\nb" (literal
                                    // backslash-n) sets TEXTML to "a", newline, "b"; going back to
                                    // single-line restores "a\nb".
                                    if (isMultilineTextInput)
                                    {
                                        string convertedText = ConvertForMultiLines(lineText);

                                        if (convertedText != multilinesText)
                                        {
                                            multilinesTextInputField.SetValue(convertedText);
                                        }
                                    }
                                    else
                                    {
                                        string convertedText = ConvertForSingleLine(multilinesText);

                                        if (convertedText != lineText)
                                        {
                                            lineTextInputField.SetValue(convertedText);
                                        }
                                    }

                                    // MinWidth 150 doubles as a marker that the size limits are
                                    // already applied, so they are set once. Both controls get
                                    // widths from 150 to 500, and the multi-line control gets a
                                    // 200 height cap.
                                    if (lineTextInputControl.MinWidth != 150)
                                    {
                                        lineTextInputControl.MinWidth = 150;
                                        lineTextInputControl.MaxWidth = 500;

                                        multilinesTextInputControl.MinWidth = 150;
                                        multilinesTextInputControl.MaxWidth = 500;
                                        multilinesTextInputControl.MaxHeight = 200;
                                    }

                                    multilinesInput.SetVisible(isMultilineTextInput);
                                    lineInput.SetVisible(!isMultilineTextInput);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Trims whitespace, drops every carriage return and replaces each real newline with the
        /// two characters backslash and n; for example "a", CR, LF, "b", LF becomes "a\nb".
        /// </summary>
        private string ConvertForSingleLine(string text)
        {
            // The actual line breaks need to be converted back to literal ones, so they can be exported into an XML string as a single line...
            return text.Trim().TrimEnd('\n').Replace("\r", string.Empty).Replace("\n", "\\n");
        }

        /// <summary>
        /// Mirrors ConvertForSingleLine: it removes literal backslash-r pairs, turns literal
        /// backslash-n pairs into real newlines, then strips trailing newlines, so "x\n\n" written
        /// literally becomes just "x".
        /// </summary>
        private string ConvertForMultiLines(string text)
        {
            // The literal line breaks need to be converted back to actual ones, so they can be displayed as multiple lines...
            return text.Trim().Replace("\\r", string.Empty).Replace("\\n", "\n").TrimEnd('\n');
        }

        /// <summary>
        /// Appends one "=" at a time until "]" + level + "]" no longer occurs, giving the shortest
        /// safe level. For "a]]b]=]c": "]]" is present so the level becomes "=", "]=]" is present
        /// so it becomes "==", and "]==]" is absent, so "==" is returned. Text with no "]]" gets
        /// the empty level.
        /// </summary>
        private static string GetLongBracketLevel(string text)
        {
            string level = string.Empty;

            while (text.Contains("]" + level + "]"))
            {
                level += "=";
            }

            return level;
        }
    }

    /// <summary>
    /// Statement block that emits a Lua error(...) call with the MESSAGE value.
    /// </summary>
    [TypeName("controls_error_raise")]
    [BlockDescription(
        description: "Triggers an error with a message.",
        output: "Statement",
        fields: "MESSAGE:Any",
        examples: @"<block type=""controls_error_raise""><value name=""MESSAGE""><block type=""text""><field name=""TEXT"">A problem occurred!</field></block></value></block>"
    )]
    public class ControlsErrorRaiseBlock : Block
    {
        public ControlsErrorRaiseBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            base.AppendValueInput("MESSAGE").AppendField(this.Loc("ControlsErrorRaiseBlock_RaiseError"));

            base.SetColour(Constants.BlocksHueLoops);
            base.SetPreviousStatement(true);
            base.SetNextStatement(true);
            base.SetToolTip(this.Loc("ControlsTryCatchFnBlock_ToolTip"));
        }

        public override CodeInfo GenerateCode()
        {
            // An empty MESSAGE input falls back to the Lua empty-string literal, giving error('').
            // The value is requested at Order.None because it sits alone inside the call's
            // parentheses.
            string value = Blockx.Lua.ValueToCode(this, "MESSAGE", Order.None) ?? "''";
            return "error(" + value + ")\n";
        }
     
        /// <summary>
        /// Quick add is offered on every connection; the tooltip names "text" and the block
        /// returned is the identifier "text_2".
        /// </summary>
        public override bool HasDefaultQuickAddBlock(Connection connection)
        {
            return true;
        }

        public override string GetDefaultQuickAddTooltip(Connection connection)
        {
            return Loc("Block_QuickAdd_AddSimple_0_Block", "text");
        }

        public override object GetDefaultQuickAddBlock(Connection connection)
        {
            return "text_2";
        }
    }

    /// <summary>
    /// Statement block that emits a Lua return, with or without a value.
    /// </summary>
    [TypeName("controls_return")]
    [BlockDescription(
        description: "Sets the return value of the script and ends it.",
        output: "Statement",
        fields: "RETVAL:Any",
        examples: @"<block type=""controls_return""><value name=""RETVAL""><block type=""number_join"" ITEMS=""2""><field name=""OP"">ADD</field><value name=""ADD0""><block type=""pb_get_dataflow_parameter_item_column"" data=""Completed~Number"" /></value><value name=""ADD1""><block type=""pb_get_dataflow_parameter_item_column"" data=""InProgress~Number"" /></value></block></value></block>"
    )]
    internal class ControlsReturnBlock : Block
    {
        /// <summary>
        /// Only SetPreviousStatement is called here; this constructor enables no next connection.
        /// </summary>
        public ControlsReturnBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("RETVAL").AppendField(Loc("_General_Return_1"));

            SetColour(Constants.BlocksHueLogic);
            SetPreviousStatement(true);
            SetToolTip(Loc("_General_TerminatesTheCurrentFunctionImmediately_"));
        }

        /// <summary>
        /// A missing RETVAL gives a bare "return", otherwise "return x". The value is requested at
        /// Order.None since it is a whole expression after the keyword.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string returnValue = Blockx.Lua.ValueToCode(this, "RETVAL", Order.None);

            if (returnValue == null)
            {
                return "return\n";
            }
            else
            {
                return "return " + returnValue + "\n";
            }
        }
    }
}
