/*
 * Defines a statement block that emits a Lua call sending a screenshot of one screen control by
 * email. Recipient, subject, body, width and height come from value sockets, and the mail
 * connection comes from a dropdown. The screen and control names are read from the block's data
 * string, split at "~" into exactly two parts, and the control name is shown as a label.
 */
using Obdenix.Common;
using Obdenix.Designer;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_send_screen_video_control_email", typeof(Constants), nameof(Constants.TypeKeyPbSendScreenVideoControlEmail))]
[BlockDescription("—", "Statement", "CONTENT:dynamic; GROUP:Enum; RECEIVER:dynamic; TITLE:dynamic")]
internal class PBSendScreenVideoControlEmailBlock : Block
{
    private string _screen;
    private string _controlName;
    
    
    public PBSendScreenVideoControlEmailBlock(Workspace workspace, string typeName, string id, string? data) : base(workspace, typeName, id, data)
    {
        if (!string.IsNullOrEmpty(data))
        {
            // Only data with exactly two "~"-separated parts sets the screen and control names.
            var list = data.Split('~');
            if (list.Length == 2)
            {
                _screen = list[0];
                _controlName = list[1];
            }
        }
        // The dropdown lists the known mail connections plus one extra entry whose value is empty;
        // choosing that entry makes GenerateCode leave out the connection argument.
        var mailConnectionDD = ConnectionHelper.GetMailConnections();
        mailConnectionDD.Add("Obdenix", "");
        var dropdownField = new FieldDropdown(mailConnectionDD);

        this.AppendDummyInput()
            .AppendField(Loc("PBSendScreenControlGroupEmailBlock_SendScreenshotOf"))
            .AppendField(_controlName)
            .AppendField(Loc("PBSendScreenControlGroupEmailBlock_Via"))
            .AppendField(dropdownField, "CONNECTION");
        
        this.AppendValueInput("EMAIL")
            .SetCheck("String")
            .SetAlign(FieldAlignment.Centre)
            .AppendField(Loc("_General_ToRecipient"));
        
        this.AppendValueInput("SUBJECT")
            .SetCheck("String")
            .SetAlign(FieldAlignment.Centre)
            .AppendField(Loc("_General_WithSubject"));
        
        this.AppendValueInput("MAILBODY")
            .SetCheck("String")
            .SetAlign(FieldAlignment.Centre)
            .AppendField(Loc("_General_AndContent"));
        
        this.AppendValueInput("WIDTH")
            .SetCheck("Number")
            .SetAlign(FieldAlignment.Centre)
            .AppendField(Loc("_General_Resolution_Width").ToLower());
        this.AppendValueInput("HEIGHT")
            .SetCheck("Number")
            .SetAlign(FieldAlignment.Centre)
            .AppendField(Loc("_General_Resolution_Height").ToLower());
            
        this.SetColour(Constants.BlocksHueFunctions);
        this.SetPreviousStatement(true);
        this.SetNextStatement(true);
    }

    public override CodeInfo GenerateCode()
    {
        var email = Blockx.Lua.ValueToCode(this, "EMAIL", Order.None);
        // With no recipient no call is emitted; only a Lua comment line is returned.
        if (email == null) return "-- TODO: Mail inputs needs to be defined!\n";
        // Empty subject, body, width or height sockets each become ''.
        var subject = Blockx.Lua.ValueToCode(this, "SUBJECT", Order.None) ?? "''";
        var mailbody = Blockx.Lua.ValueToCode(this, "MAILBODY", Order.None) ?? "''";
        var width = Blockx.Lua.ValueToCode(this, "WIDTH", Order.None) ?? "''";
        var height = Blockx.Lua.ValueToCode(this, "HEIGHT", Order.None) ?? "''";

        var connection = (string?) this.GetFieldValue("CONNECTION");

        // The connection becomes an optional sixth argument. Example: "Mail1" gives
        // ...sendasmail(E, S, B, 640, 480, 'Mail1'); an empty value gives ...sendasmail(E, S, B,
        // 640, 480).
        connection = string.IsNullOrEmpty(connection) ? string.Empty : ", '" + connection + "'";

        return (CodeInfo)$"screens['{_screen}'].{_controlName}.sendasmail({email}, {subject}, {mailbody}, {width}, {height}{connection})\n";
    }
}
