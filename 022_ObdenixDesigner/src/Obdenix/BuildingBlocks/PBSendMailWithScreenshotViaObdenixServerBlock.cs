using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.BuildingBlocks;

namespace Obdenix.BuildingBlocks;

[BlockDescription("EMAIL", Block.Category.Statement,
    @"EMAIL:dynamic; MAILBODY:dynamic; SUBJECT:dynamic",
    @"<block type=""pb_send_mail_with_screenshot_via_obdenix_server""><value name=""EMAIL""><block type=""pb_get_variable""><field name=""VAR"">EmailAddress</field></block></value></block>")]
[TypeName("pb_send_mail_with_screenshot_via_obdenix_server")]
public class PBSendMailWithScreenshotViaObdenixServerBlock : Block
{
    public PBSendMailWithScreenshotViaObdenixServerBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        // The recipient input keeps default alignment, while subject and body are right-aligned.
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
                return $"Send mail with screenshot to recipient ({email.Trim('\'')}).";

            return "Send mail with screenshot to recipient.";
        });
    }


    public override CodeInfo GenerateCode()
    {
        var email = Lua.ValueToCode(this, "EMAIL", Order.Atomic);

        // Generation stops with a Lua comment when the recipient input yields no code.
        if (email is null)
            return "-- TODO: Mail inputs needs to be defined!\n";

        var subject = Lua.ValueToCode(this, "SUBJECT", Order.Atomic);
        var mailBody = Lua.ValueToCode(this, "MAILBODY", Order.Atomic);
        // Subject and body are not checked; a null expression interpolates as empty text between
        // the commas.
        return $"mail.sendwithscreenshot({email}, {subject}, {mailBody})\n";
    }
}
