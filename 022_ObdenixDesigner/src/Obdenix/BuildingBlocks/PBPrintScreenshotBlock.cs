
/*
 * Statement block with no inputs that emits the single Lua line runtime.printscreenshot() plus a
 * newline. It chains with the blocks above and below it.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_print_screenshot")]
    [BlockDescription("TBD")]
    public class PBPrintScreenshotBlock : Block
    {
        public PBPrintScreenshotBlock(Workspace workspace, string typeName, string id) : 
            base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("_General_PrintScreenshot"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetPreviousStatement(true);
            SetNextStatement(true);
            // The tooltip reuses the label key, so the hover text repeats the block's caption.
            SetToolTip(Loc("_General_PrintScreenshot"));
        }
        public override CodeInfo GenerateCode()
        {
            return ($"runtime.printscreenshot()\n");
        }
    }
}
