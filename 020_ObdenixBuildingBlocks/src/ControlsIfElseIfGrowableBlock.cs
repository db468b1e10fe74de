/*
 * Builds a growable if / else-if statement block that has no ELSE input, so new branches are
 * simply appended at the bottom. The else-if count is held in _elseIfs and mirrored into State
 * under ELSEIFS. The constructor reads it back to rebuild IF0/DO0 followed by IF1/DO1 up to
 * IFn/DOn. The add and delete icons on the first row add one pair or drop the highest-numbered
 * pair. Each change refreshes the block and raises a ControlsIfElseIf2CustomEventInfo change
 * event. Code comes from the shared ControlsIfBlock generator.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks
{
    [TypeName("controls_ifelseif_growable", "controls_ifelseif_2")]
    [BlockDescription("if, elseif, with else with a dynamically growing number of branches. Each branch contains a consecutively numbered IF (<statement name=\"IF0\">) and optionally a corresponding DO (<statement name=\"DO0\">).",
        "Statement",
        "IF0:Boolean",
        "<block type=\"controls_ifelseif_growable\" ELSEIFS=\"0\"><value name=\"IF0\"><block type=\"logic_compare\"><value name=\"A\"><block type=\"math_arithmetic\"><value name=\"A\"><block type=\"pb_get_listitem_number_column_index\" data=\"False~True\"><field name=\"LIST\">CurrentAssembly</field><field name=\"COLUMN\">CurrentStep</field><value name=\"INDEX\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value></block></value><field name=\"OP\">ADD</field><value name=\"B\"><block type=\"math_number\"><field name=\"NUM\">1</field></block></value></block></value><field name=\"OP\">EQ</field><value name=\"B\"><block type=\"pb_list_count\" data=\"true~false\"><field name=\"LIST\">DF_AssemblySteps</field></block></value></block></value><statement name=\"DO0\"><block type=\"pb_set_listitem_boolean_column_index\" data=\"False~True\"><field name=\"LIST\">CurrentAssembly</field><field name=\"COLUMN\">LastStep</field><value name=\"INDEX\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value><value name=\"VALUE\"><block type=\"logic_boolean\"><field name=\"BOOL\">TRUE</field></block></value></block></statement><next><block type=\"pb_list_method\" data=\"BS_reload_list_LIST~reload~True~False~True\"><field name=\"LIST\">DF_AssemblySteps</field></block></next></block>")]
    public class ControlsIfElseIfGrowableBlock : Block
    {
        // Vector path data for the add icon; the delete icon's path follows, and both are rendered
        // by CreatePathIconField.
        private const string AddPathIcon = "M75.429,34.286H61.715v27.429H34.286v13.714h27.429v27.43h13.714v-27.43h27.429V61.715H75.429V34.286z M109.715,0H27.429    C12.28,0,0,12.281,0,27.429v82.286c0,15.149,12.28,27.429,27.429,27.429h82.286c15.149,0,27.429-12.28,27.429-27.429V27.429    C137.144,12.281,124.864,0,109.715,0z M123.43,102.858c0,11.361-9.21,20.572-20.571,20.572H34.286    c-11.361,0-20.571-9.21-20.571-20.572V34.286c0-11.361,9.21-20.572,20.571-20.572h68.573c11.361,0,20.571,9.21,20.571,20.572    V102.858z";
        private const string DeletePathIcon = "m109.715,0h-82.286c-15.149,0-27.429,12.281-27.429,27.429v82.287c0,15.148 12.28,27.428 27.429,27.428h82.286c15.148,0 27.429-12.28 27.429-27.428v-82.287c0-15.148-12.28-27.429-27.429-27.429zm13.715,102.858c0,11.362-9.21,20.572-20.572,20.572h-68.572c-11.361,0-20.571-9.21-20.571-20.572v-68.572c0-11.361 9.21-20.572 20.571-20.572h68.572c11.362,0 20.572,9.21 20.572,20.572v68.572zm-36.604-61.545l-18.254,18.254-18.255-18.254-9.127,9.127 18.254,18.254-18.254,18.254 9.127,9.126 18.254-18.253 18.254,18.253 9.127-9.126-18.253-18.254 18.254-18.254-9.127-9.127z";

        // Count of else-if branches beyond IF0/DO0; the newest pair is IF{_elseIfs}/DO{_elseIfs},
        // and each change is written to State ELSEIFS.
        private uint _elseIfs;

        public ControlsIfElseIfGrowableBlock(Workspace workspace, string typeName, string id, string data, string state) : base(workspace, typeName, id, data, state)
        {
            // Missing, non-numeric or negative stored counts become 0, and the value is written
            // back so State holds a plain number. For example "3" restores IF1 through IF3.
            if (!uint.TryParse(State.Get("ELSEIFS"), out uint elseIfs))
            {
                elseIfs = 0;
            }
            _elseIfs = elseIfs;
            State.Set("ELSEIFS", _elseIfs.ToString());

            // IF0 hosts the add icon and the delete icon named DELICO, which the handlers later
            // look up by that name to toggle its visibility.
            AppendValueInput("IF0")
                .SetCheck("Boolean")
                .AppendField(CreatePathIconField(true))
                .AppendField(CreatePathIconField(false), "DELICO")
                .AppendField(Loc("_General_If_1"));
            AppendStatementInput("DO0")
                .AppendField(Loc("_General_Do"));
            // IF0/DO0 cannot be removed, so with no else-if pairs the delete icon starts hidden.
            if (_elseIfs == 0)
            {
                GetField("DELICO").Control.Visibility = Visibility.Hidden;
            }
            // With elseIfs = 2 this appends IF1, DO1, IF2, DO2. Since no ELSE input follows, plain
            // appending keeps the pairs in order.
            for (uint i = 0; i < elseIfs; i++)
            {
                uint j = i + 1; // _IF1 and _DO1, _IF2 and _DO2 ...
                AppendValueInput($"IF{j}")
                    .SetCheck("Boolean")
                    .AppendField(Loc("_General_ElseIf"));
                AppendStatementInput($"DO{j}")
                    .AppendField(Loc("_General_Do"));
            }
            SetColour(Constants.BlocksHueLogic);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_IfAValueIsTrue_ThenDoSomeStatements_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Generation is delegated to the shared if-block routine, which receives this block
            // with its IFn and DOn inputs.
            return ControlsIfBlock.GenerateCommonCode(this);
        }

        public override bool HasDefaultQuickAddBlock(Connection connection)
        {
            return true;
        }

        public override string GetDefaultQuickAddTooltip(Connection connection)
        {
            return Loc("_General_QuickAdd_AddCompareBlock");
        }

        public override object GetDefaultQuickAddBlock(Connection connection)
        {
            return "logic_compare";
        }

        // Creates one icon field per call. The add flag picks the add path, tooltip and click
        // handler, otherwise the delete ones; the shared hover handlers dim and restore opacity.
        private FieldPath CreatePathIconField(bool add)
        {
            FieldPath field = new FieldPath(add ? AddPathIcon : DeletePathIcon, 16.0, 16.0);
            field.Control.Cursor = Cursors.Arrow;
            field.Control.ToolTip = add ? "Add new ElseIf input." : "Delete current ElseIf input.";
            field.Control.MouseEnter += OnPathIconMouseEnter;
            field.Control.MouseLeave += OnPathIconMouseLeave;
            if (add)
            {
                field.Control.MouseLeftButtonDown += OnAddPathIconMouseLeftButtonDown;
            }
            else
            {
                field.Control.MouseLeftButtonDown += OnDeletePathIconMouseLeftButtonDown;
            }
            return field;
        }

        private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 0.5;
        }

        private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 1.0;
        }

        // Adds a branch. The count is incremented before it is stored and used in the new input
        // names, so _elseIfs = 2 becomes 3 and IF3/DO3 are appended at the end of the block.
        private void OnAddPathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Viewbox viewbox)
            {
                GetField("DELICO").Control.Visibility = Visibility.Visible;

                // Create additional IF input and additional DO statement input.
                State.Set("ELSEIFS", (++_elseIfs).ToString());
                uint elseif = _elseIfs;
                AppendValueInput($"IF{elseif}")
                    .SetCheck("Boolean")
                    .AppendField(Loc("_General_ElseIf"));
                AppendStatementInput($"DO{elseif}")
                    .AppendField(Loc("_General_Do"));

                // The refresh happens once both inputs exist; the event then reports true and the
                // new branch number.
                UpdateAfterContentChange();
                Blockx.Events.RaiseBlockChangedCustomEvent(this, new ControlsIfElseIf2CustomEventInfo(true, elseif));
            }
            // The click is marked handled so the routed event stops reaching later handlers that
            // skip handled events.
            e.Handled = true;
        }

        // Removes only the newest pair. The delete icon is hidden at a count of 0 and hidden WPF
        // elements take no mouse input, so elseif here is at least 1.
        private void OnDeletePathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Viewbox viewbox)
            {
                uint elseif = _elseIfs;
                Input inputIf = GetInput($"IF{elseif}");
                Input inputDo = GetInput($"DO{elseif}");
                // If either input of that pair is absent, the count, state and inputs are left
                // untouched.
                if (inputIf != null && inputDo != null)
                {
                    // Break msg connection.
                    if (inputDo.IsConnected())
                    {
                        // Captured before Disconnect so the detached statement stack can still be
                        // bumped away from this block afterwards.
                        Connection connectionDo = inputDo.Connection.TargetConnection;
                        inputDo.Connection.Disconnect();
                        connectionDo.BumpAwayFrom(inputDo.Connection);
                    }

                    // Update state and UI (only allow deleting the last input).
                    State.Set("ELSEIFS", (--_elseIfs).ToString());
                    // A count back at 0 hides the delete icon again.
                    if (_elseIfs == 0)
                    {
                        GetField("DELICO").Control.Visibility = Visibility.Hidden;
                    }

                    // elseif still holds the number before the decrement, so the removed inputs
                    // and the event's branch number refer to the same pair, e.g. IF3/DO3 and 3.
                    RemoveInput(inputIf.Name);
                    RemoveInput(inputDo.Name);

                    UpdateAfterContentChange();

                    Blockx.Events.RaiseBlockChangedCustomEvent(this, new ControlsIfElseIf2CustomEventInfo(false, elseif));
                }
            }
            e.Handled = true;
        }
    }
}
