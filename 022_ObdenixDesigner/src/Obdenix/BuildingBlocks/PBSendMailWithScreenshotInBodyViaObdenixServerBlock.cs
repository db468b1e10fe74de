using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.BuildingBlocks;

namespace Obdenix.BuildingBlocks;

[BlockDescription("EMAIL", Block.Category.Statement,
    @"EMAIL:dynamic; MAILBODY:dynamic; SUBJECT:dynamic")]
[TypeName("pb_send_mail_with_screenshot_in_body_via_obdenix_server")]
public class PBSendMailWithScreenshotInBodyViaObdenixServerBlock : Block
{
    public PBSendMailWithScreenshotInBodyViaObdenixServerBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        // The recipient label reuses the plain screenshot label key, and the input keeps default
        // alignment.
        AppendValueInput("EMAIL").SetCheck("String").AppendField(Loc("_General_SendMailWithScreenshotToRecipient"));
        AppendValueInput("SUBJECT").SetCheck("String").SetAlign(FieldAlignment.Right)
            .AppendField(Loc("_General_WithSubject"));
        AppendValueInput("MAILBODY").SetCheck("String").SetAlign(FieldAlignment.Right)
            .AppendField(Loc("_General_AndContent"));
        SetColour(BuildingBlocks.Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(() =>
        {
            var email = Lua.ValueToCode(this, "EMAIL", Order.Atomic);
            if (email is not null)
                return $"Send mail with screenshot in body to recipient ({email.Trim('\'')}).";

            return "Send mail with screenshot in body to recipient.";
        });
    }


    public override CodeInfo GenerateCode()
    {
        var email = Lua.ValueToCode(this, "EMAIL", Order.Atomic);

        // A missing recipient yields only a Lua comment line.
        if (email is null)
            return "-- TODO: Mail inputs needs to be defined!\n";

        var subject = Lua.ValueToCode(this, "SUBJECT", Order.Atomic);
        var mailBody = Lua.ValueToCode(this, "MAILBODY", Order.Atomic);
        // Subject and body are unchecked; a null expression becomes empty text in the argument
        // list.
        return $"mail.sendwithscreenshotinbody({email}, {subject}, {mailBody})\n";
    }
}
