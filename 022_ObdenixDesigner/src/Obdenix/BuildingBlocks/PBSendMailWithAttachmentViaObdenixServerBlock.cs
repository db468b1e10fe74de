using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.BuildingBlocks;

namespace Obdenix.BuildingBlocks;

[BlockDescription("EMAIL", Block.Category.Statement,
    @"EMAIL:dynamic; SUBJECT:dynamic; MAILBODY:dynamic; ATTACHMENT:dynamic; FILENAME:dynamic")]
[TypeName("pb_send_mail_with_attachment_via_obdenix_server")]
public class PBSendMailWithAttachmentViaObdenixServerBlock : Block
{
    public PBSendMailWithAttachmentViaObdenixServerBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        // The recipient input keeps default alignment, while the four below are right-aligned.
        AppendValueInput("EMAIL").SetCheck("String").AppendField(Loc("_General_SendMailWithAttachmentToRecipient"));
        AppendValueInput("SUBJECT").SetCheck("String").SetAlign(FieldAlignment.Right)
            .AppendField(Loc("_General_WithSubject"));
        AppendValueInput("MAILBODY").SetCheck("String").SetAlign(FieldAlignment.Right)
            .AppendField(Loc("_General_AndContent"));
        AppendValueInput("ATTACHMENT").SetCheck("String").SetAlign(FieldAlignment.Right)
            .AppendField(Loc("_General_WithAttachmentBase64"));
        AppendValueInput("FILENAME").SetCheck("String").SetAlign(FieldAlignment.Right)
            .AppendField(Loc("_General_WithFilename"));
        SetColour(BuildingBlocks.Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(() =>
        {
            var email = Lua.ValueToCode(this, "EMAIL", Order.Atomic);
            if (email is not null)
                return $"Send mail with attachment to recipient ({email.Trim('\'')}).";

            return "Send mail with attachment to recipient.";
        });
    }


    public override CodeInfo GenerateCode()
    {
        var email = Lua.ValueToCode(this, "EMAIL", Order.Atomic);

        // A missing recipient stops generation with a Lua comment; the other inputs are never
        // checked.
        if (email is null)
            return "-- TODO: Mail inputs needs to be defined!\n";

        var subject = Lua.ValueToCode(this, "SUBJECT", Order.Atomic);
        var mailBody = Lua.ValueToCode(this, "MAILBODY", Order.Atomic);
        var attachment = Lua.ValueToCode(this, "ATTACHMENT", Order.Atomic);
        var filename = Lua.ValueToCode(this, "FILENAME", Order.Atomic);
        // Arguments follow input order; a null expression among the last four interpolates as
        // empty text.
        return $"mail.sendwithattachment({email}, {subject}, {mailBody}, {attachment}, {filename})\n";
    }
}
