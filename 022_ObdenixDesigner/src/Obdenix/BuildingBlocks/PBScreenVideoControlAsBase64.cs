/*
 * Defines a string-output block that emits a Lua expression taking a screenshot of one control on
 * one screen, sized by the WIDTH and HEIGHT sockets, and returning it as base64. The screen and
 * control names come from the block's data string rather than from fields, and the control name is
 * also shown as a label.
 */
namespace Obdenix.BuildingBlocks;

[TypeName("pb_screen_video_control_to_base64", typeof(Constants), nameof(Constants.TypeKeyPbScreenVideoControlAsBase64))]
[BlockDescription("Creates a screenshot from a video control and turns it into a base64 string.", "String", "GROUP:Enum")]
internal class PBScreenVideoControlAsBase64: Block
{
    private string _screen;
    private string _controlName;
    
    public PBScreenVideoControlAsBase64(Workspace workspace, string typeName, string id, string? data) : base(workspace, typeName, id, data)
    {
        if (!string.IsNullOrEmpty(data))
        {
            // Data is expected as "screen~control"; any other number of parts leaves both names
            // unset.
            var list = data.Split('~');
            if (list.Length == 2)
            {
                _screen = list[0];
                _controlName = list[1];
            }
        }

        this.AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_ConvertScreenshotOf"))
            .AppendField(_controlName)
            .AppendField(Loc("SnippetsCollection_ToBase64"));

        this.AppendValueInput("WIDTH")
            .SetCheck("Number")
            .SetAlign(FieldAlignment.Centre)
            .AppendField(Loc("_General_Resolution_Width").ToLower());
        this.AppendValueInput("HEIGHT")
            .SetCheck("Number")
            .SetAlign(FieldAlignment.Centre)
            .AppendField(Loc("_General_Resolution_Height").ToLower());
        
        SetColour(Constants.BlocksHueFunctions);
        SetOutput(true, "String");
        
        SetToolTip(Loc("SnippetsCollection_ScreenshotToBase64Desc"));
    }
    
    public override CodeInfo GenerateCode()
    {
        var width = Blockx.Lua.ValueToCode(this, "WIDTH", Order.None) ?? "''";
        var height = Blockx.Lua.ValueToCode(this, "HEIGHT", Order.None) ?? "''";

        // Example: data "Main~Cam1" with sockets giving 640 and 480 yields
        // screens['Main'].Cam1.to64image(640, 480); an empty socket becomes ''.
        return ($"screens['{_screen}'].{_controlName}.to64image({width}, {height})", Order.Atomic);
    }
}
