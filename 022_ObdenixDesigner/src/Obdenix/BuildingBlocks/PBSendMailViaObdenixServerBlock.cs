using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.BuildingBlocks;

namespace Obdenix.BuildingBlocks;

[BlockDescription("EMAIL", Block.Category.Statement,
    @"EMAIL:dynamic; MAILBODY:dynamic; SUBJECT:dynamic",
    @"<block type=""pb_send_mail_via_obdenix_server""><value name=""EMAIL""><block type=""pb_get_variable""><field name=""VAR"">EmailAddress</field></block></value></block>")]
[TypeName("pb_send_mail_via_obdenix_server")]
public class PBSendMailViaObdenixServerBlock : Block
{
    public PBSendMailViaObdenixServerBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        // Unlike the two inputs below, the recipient input keeps the default alignment.
        AppendValueInput("EMAIL").SetCheck("String").AppendField(Loc("_General_SendMailToRecipient"));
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
                return $"Send mail to recipient ({email.Trim('\'')}).";

            return "Send mail to recipient.";
        });
    }


    public override CodeInfo GenerateCode()
    {
        var email = Lua.ValueToCode(this, "EMAIL", Order.Atomic);

        // Without a recipient expression, only a Lua comment is returned and no send call is
        // written.
        if (email is null)
            return "-- TODO: Mail inputs needs to be defined!\n";

        var subject = Lua.ValueToCode(this, "SUBJECT", Order.Atomic);
        var mailBody = Lua.ValueToCode(this, "MAILBODY", Order.Atomic);
        // Subject and body are not checked; a null expression interpolates as empty text between
        // the commas.
        return $"mail.send({email}, {subject}, {mailBody})\n";
    }
}
