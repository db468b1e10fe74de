/*
 * Builds an if / else-if / else statement block whose number of else-if branches can be grown and
 * shrunk with two icons on the first row. The branch count lives in _elseIfs and is mirrored into
 * State under ELSEIFS. The constructor reads that value back to rebuild IF0/DO0, then IF1/DO1 up
 * to IFn/DOn, then ELSE. The add icon inserts the next numbered pair just above ELSE, and the
 * delete icon removes the highest-numbered pair. After either change the block is refreshed and a
 * custom change event is raised. Code generation goes through ControlsIfBlock.GenerateCommonCode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks
{
    [TypeName("controls_ifelse_growable", "controls_ifelse_2")]
    [BlockDescription("if, elseif without else with a dynamically growing number of branches. Each branch contains a consecutively numbered IF (<statement name=\"IF0\">) and optionally a corresponding DO (<statement name=\"DO0\">).",
        "Statement",
        "IF0:Boolean",
        "<block type=\"controls_ifelse_growable\" ELSEIFS=\"0\"><value name=\"IF0\"><block type=\"logic_compare\"><value name=\"A\"><block type=\"pb_list_count\" data=\"true~false\"><field name=\"LIST\">DF_CurrentAssemblyStep</field></block></value><field name=\"OP\">GT</field><value name=\"B\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value></block></value><statement name=\"DO0\"><block type=\"pb_set_screen_control_property\" data=\"Assembly~AssemblyImage~_General_Source~source~String\"><value name=\"VALUE\"><block type=\"pb_get_listitem_string_column_index\" data=\"True~False\"><field name=\"LIST\">DF_CurrentAssemblyStep</field><field name=\"COLUMN\">Image</field><value name=\"INDEX\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value></block></value><next><block type=\"pb_run_func_ctrl\" data=\"Assembly~AssemblyImage~Refresh~refresh~~~\" /></next></block></statement><statement name=\"ELSE\"><block type=\"pb_set_screen_control_property\" data=\"Assembly~AssemblyImage~_General_Source~source~String\"><value name=\"VALUE\"><block type=\"text_2\"><field name=\"TEXT\">ImagePlaceholder.png</field></block></value><next><block type=\"pb_run_func_ctrl\" data=\"Assembly~AssemblyImage~Refresh~refresh~~~\" /></next></block></statement><next><block type=\"controls_ifelse_growable\" ELSEIFS=\"0\"><value name=\"IF0\"><block type=\"logic_compare\"><value name=\"A\"><block type=\"pb_list_count\" data=\"true~false\"><field name=\"LIST\">DF_CurrentAssemblyStep</field></block></value><field name=\"OP\">GT</field><value name=\"B\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value></block></value><statement name=\"DO0\"><block type=\"pb_set_screen_control_property\" data=\"Assembly~AssemblyDrawing~_General_Source~source~String\"><value name=\"VALUE\"><block type=\"pb_get_listitem_string_column_index\" data=\"True~False\"><field name=\"LIST\">DF_CurrentAssemblyStep</field><field name=\"COLUMN\">Drawing</field><value name=\"INDEX\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value></block></value><next><block type=\"pb_run_func_ctrl\" data=\"Assembly~AssemblyDrawing~Refresh~refresh~~~\" /></next></block></statement><statement name=\"ELSE\"><block type=\"pb_set_screen_control_property\" data=\"Assembly~AssemblyDrawing~_General_Source~source~String\"><value name=\"VALUE\"><block type=\"text_2\"><field name=\"TEXT\">ImagePlaceholder.png</field></block></value><next><block type=\"pb_run_func_ctrl\" data=\"Assembly~AssemblyDrawing~Refresh~refresh~~~\" /></next></block></statement></block></next></block>")]
    public class ControlsIfElseGrowableBlock : Block
    {
        // Vector path data for the add icon; the delete icon's path follows, and both are rendered
        // at 16 by 16 by CreatePathIconField.
        private const string AddPathIcon = "M75.429,34.286H61.715v27.429H34.286v13.714h27.429v27.43h13.714v-27.43h27.429V61.715H75.429V34.286z M109.715,0H27.429    C12.28,0,0,12.281,0,27.429v82.286c0,15.149,12.28,27.429,27.429,27.429h82.286c15.149,0,27.429-12.28,27.429-27.429V27.429    C137.144,12.281,124.864,0,109.715,0z M123.43,102.858c0,11.361-9.21,20.572-20.571,20.572H34.286    c-11.361,0-20.571-9.21-20.571-20.572V34.286c0-11.361,9.21-20.572,20.571-20.572h68.573c11.361,0,20.571,9.21,20.571,20.572    V102.858z";
        private const string DeletePathIcon = "m109.715,0h-82.286c-15.149,0-27.429,12.281-27.429,27.429v82.287c0,15.148 12.28,27.428 27.429,27.428h82.286c15.148,0 27.429-12.28 27.429-27.428v-82.287c0-15.148-12.28-27.429-27.429-27.429zm13.715,102.858c0,11.362-9.21,20.572-20.572,20.572h-68.572c-11.361,0-20.571-9.21-20.571-20.572v-68.572c0-11.361 9.21-20.572 20.571-20.572h68.572c11.362,0 20.572,9.21 20.572,20.572v68.572zm-36.604-61.545l-18.254,18.254-18.255-18.254-9.127,9.127 18.254,18.254-18.254,18.254 9.127,9.126 18.254-18.253 18.254,18.253 9.127-9.126-18.253-18.254 18.254-18.254-9.127-9.127z";

        // Count of else-if branches beyond IF0/DO0, so the newest pair is named
        // IF{_elseIfs}/DO{_elseIfs}. Each change is written to State ELSEIFS so the count is kept
        // with the block.
        private uint _elseIfs;

        public ControlsIfElseGrowableBlock(Workspace workspace, string typeName, string id, string data, string state) : base(workspace, typeName, id, data, state)
        {
            // A missing, non-numeric or negative stored value falls back to 0, and the result is
            // written back so State holds a normalized count. For example "2" rebuilds two else-if
            // pairs, while an unparsable value yields none.
            if (!uint.TryParse(State.Get("ELSEIFS"), out uint elseIfs))
            {
                elseIfs = 0;
            }
            _elseIfs = elseIfs;
            State.Set("ELSEIFS", _elseIfs.ToString());

            // IF0 carries both icons; the delete icon is registered under the name DELICO so the
            // click handlers can find it later to show or hide it.
            AppendValueInput("IF0")
                .SetCheck("Boolean")
                .AppendField(CreatePathIconField(true))
                .AppendField(CreatePathIconField(false), "DELICO")
                .AppendField(Loc("_General_If_1"));
            AppendStatementInput("DO0")
                .AppendField(Loc("_General_Do"));
            // IF0/DO0 cannot be removed, so with no else-if branches the delete icon has nothing
            // to act on and starts hidden.
            if (_elseIfs == 0)
            {
                GetField("DELICO").Control.Visibility = Visibility.Hidden;
            }
            // Pairs are numbered from 1 so they do not clash with IF0/DO0. With elseIfs = 2 this
            // appends IF1, DO1, IF2, DO2 in that order, all before ELSE is added.
            for (uint i = 0; i < elseIfs; i++)
            {
                uint j = i + 1; // _IF1 and _DO1, _IF2 and _DO2 ...
                AppendValueInput($"IF{j}")
                    .SetCheck("Boolean")
                    .AppendField(Loc("_General_ElseIf"));
                AppendStatementInput($"DO{j}")
                    .AppendField(Loc("_General_Do"));
            }
            // ELSE is appended last so it ends up below every branch; the add handler keeps that
            // order by inserting new pairs before ELSE.
            AppendStatementInput("ELSE")
                .AppendField(Loc("_General_Else"));
            SetColour(Constants.BlocksHueLogic);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_IfAValueIsTrue_ThenDoSomeStatements_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Generation is delegated to the shared if-block routine, which receives this block
            // with the IFn, DOn and ELSE inputs built here.
            return ControlsIfBlock.GenerateCommonCode(this);
        }

        // Quick add is offered for any connection, and the tooltip and proposed logic_compare
        // block below are the same whichever connection is passed.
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

        // Each call creates a new icon field. The add flag selects the add path, tooltip and click
        // handler; otherwise the delete ones are used. Both kinds share the hover handlers.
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

        // Hover feedback: the icon is dimmed to half opacity on enter and restored to full opacity
        // on leave.
        private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 0.5;
        }

        private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 1.0;
        }

        // Adds one else-if branch: it shows the delete icon, increases the count, inserts the new
        // pair above ELSE, refreshes the block and raises the change event. For example, with
        // _elseIfs = 1 the count becomes 2 and IF2 and DO2 are inserted.
        private void OnAddPathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Viewbox viewbox)
            {
                GetField("DELICO").Control.Visibility = Visibility.Visible;

                // Create additional IF input and additional DO statement input.
                State.Set("ELSEIFS", (++_elseIfs).ToString());
                // The prefix increment above updates _elseIfs before it is stored, so State and
                // the new input names agree on the same number.
                uint elseif = _elseIfs;
                AppendValueInputBefore($"IF{elseif}", "ELSE", true)
                    .SetCheck("Boolean")
                    .AppendField(Loc("_General_ElseIf"));
                AppendStatementInputBefore($"DO{elseif}", "ELSE", true)
                    .AppendField(Loc("_General_Do"));

                // Runs only after both new inputs exist; the event then reports true for an add
                // together with the new branch number.
                UpdateAfterContentChange();
                Blockx.Events.RaiseBlockChangedCustomEvent(this, new ControlsIfElse2CustomEventInfo(true, elseif));
            }
            // Marking the click handled stops the routed mouse event from reaching later handlers
            // that skip handled events.
            e.Handled = true;
        }

        // Removes only the newest branch. The delete icon is hidden while _elseIfs is 0, and
        // hidden WPF elements receive no mouse input, so this targets IF{n}/DO{n} with n of at
        // least 1. For example, it targets IF2/DO2 when _elseIfs is 2.
        private void OnDeletePathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Viewbox viewbox)
            {
                uint elseif = _elseIfs;
                Input inputIf = GetInput($"IF{elseif}");
                Input inputDo = GetInput($"DO{elseif}");
                // If either input of the newest pair cannot be found, nothing is changed, though
                // the click is still marked handled.
                if (inputIf != null && inputDo != null)
                {
                    // Break msg connection.
                    if (inputDo.IsConnected())
                    {
                        // The target is captured before Disconnect because it is still needed
                        // afterwards to bump the detached statement stack away from this block.
                        Connection connectionDo = inputDo.Connection.TargetConnection;
                        inputDo.Connection.Disconnect();
                        connectionDo.BumpAwayFrom(inputDo.Connection);
                    }

                    // Update state and UI (only allow deleting the last input).
                    State.Set("ELSEIFS", (--_elseIfs).ToString());
                    // Once the count is back to 0 the delete icon is hidden again, matching the
                    // rule used in the constructor.
                    if (_elseIfs == 0)
                    {
                        GetField("DELICO").Control.Visibility = Visibility.Hidden;
                    }

                    // Inputs are removed by name after the count drops. elseif still holds the
                    // pre-decrement number, so the event reports false with the number of the
                    // branch that was removed.
                    RemoveInput(inputIf.Name);
                    RemoveInput(inputDo.Name);
                    UpdateAfterContentChange();
                    Blockx.Events.RaiseBlockChangedCustomEvent(this, new ControlsIfElse2CustomEventInfo(false, elseif));
                }
            }
            e.Handled = true;
        }
    }
}
