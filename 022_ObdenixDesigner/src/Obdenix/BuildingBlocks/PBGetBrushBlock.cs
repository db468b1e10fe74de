/*
 * Defines a brush-valued block whose dropdown lists ScreenHelper's colour names, with data as the
 * initial selection, and emits brushes followed by the name.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_brush")]
    [BlockDescription("Not used anymore")]
    public class PBGetBrushBlock : Block
    {
        public PBGetBrushBlock(Workspace workspace, string typeName, string id, string data) :
             base(workspace, typeName, id, data)
        {
            AppendDummyInput()
                .AppendField(Loc("_General_Color_1"))
                .AppendFieldDropdown(ScreenHelper.GetColorNames(), data, "COLOR");

            SetColour(Constants.BlocksHueBrushControl);
            SetOutput(true, DataType.Brush);
            SetToolTip(Loc("_General_CreateBrushFromSelectedColor_"));
        }

        public override CodeInfo GenerateCode()
        {
            // A selected name is lowercased, so Gold becomes brushes.gold; a null value falls back
            // to AliceBlue.
            string color = ((string)GetFieldValue("COLOR"))?.ToLowerInvariant() ?? "AliceBlue";
            return ($"brushes.{color}", Order.Atomic);
        }
    }
}
