
/*
 * Defines a visibility-valued block whose dropdown picks visible or collapsed, and emits the
 * matching Lua visibility constant.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_visibility")]
    [BlockDescription("Not used anymore")]
    public class PBVisibilityBlock : Block
    {
        public PBVisibilityBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            // The dropdown shows localized labels but stores VISIBLE or COLLAPSED as values, with
            // data as the initial choice.
            AppendDummyInput()
                .AppendFieldDropdown(
                    new OptionList
                    {
                        { Loc("PBVisibilityBlock_Visible"), "VISIBLE" },
                        { Loc("PBVisibilityBlock_Collapsed"), "COLLAPSED" }
                    },
                    data,
                    "VISIBILITY"
                );

            SetColour(Constants.BlocksHueBrushControl);
            SetInputsInline(false);
            SetOutput(true, DataType.Visibility);
            SetToolTip(Loc("_General_GetVisibilityValue_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Any value other than VISIBLE, including null, maps to collapsed.
            string visibility = (string)GetFieldValue("VISIBILITY") == "VISIBLE" ? "visible" : "collapsed";
            return ($"visibility.{visibility}", Order.Atomic);
        }
    }
}
