/*
 * Defines a loop-exit statement block whose generated code is a bare break keyword followed by a
 * newline. Its enabled state depends on where it sits. The state is re-checked when the block's
 * connections change, and also, through the handler registered in the constructor, when the
 * workspace loads or a block is added or removed. The block is disabled whenever no enclosing loop
 * block is found.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("controls_break")]
    [BlockDescription("Ends the current loop immediately.",
        "Statement",
        "—",
        "<block type=\"controls_whileUntil\" id=\"ac0a962e9ee440a98e1000d0d6c1b4f7\" x=\"60\" y=\"40\"><field name=\"MODE\">WHILE</field><value name=\"BOOL\"><block type=\"logic_boolean\" id=\"3d6c1626e956422d96d998e84a5b98d1\" inputsInline=\"False\"><field name=\"BOOL\">TRUE</field></block></value><statement name=\"DO\"><block type=\"controls_break\" id=\"805a813feb7947d4940c645c98fd7cc0\" /></statement></block>")]
    internal class ControlsBreakBlock : Block
    {
        public ControlsBreakBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendDummyInput()
                .AppendField(Loc("_General_TerminateLoop"));
            SetColour(Constants.BlocksHueLoops);
            SetPreviousStatement(true);
            SetToolTip(Loc("_General_TerminatesTheCurrentLoopImmediately_"));
            // Registering OnChange lets workspace-wide events re-run the loop check, not only
            // changes to this block's own connections.
            SetOnChange(OnChange);
        }

        public override CodeInfo GenerateCode()
        {
            string code = "break\n";
            return code;
        }

        public override void UpdateAfterConnectionChanged()
        {
            DisableBlockIfOutsideOfLoop();
        }

        protected virtual void OnChange(System.EventArgs e)
        {
            // Only load, add and remove events trigger the check; every other change event is
            // ignored here.
            if (e is WorkspaceLoadedEventArgs
                || e is BlockAddedEventArgs
                || e is BlockRemovedEventArgs)
            {
                DisableBlockIfOutsideOfLoop();
            }
        }
        private void DisableBlockIfOutsideOfLoop()
        {
            // A block in the trashcan stays enabled. Anywhere else it is enabled only when
            // GetSurroundLoopBlock returns a loop, so a break dragged out of every loop becomes
            // disabled.
            if (IsInTrashcan()
                || GetSurroundLoopBlock() != null)
            {
                SetEnabled(true);
            }
            else
            {
                SetEnabled(false);
            }
        }
    }
}
