/*
 * Defines a statement block that sends an email with one attachment through a mail connection
 * chosen from a dropdown. The constructor fills the dropdown from the helper's mail connections
 * and flags the block invalid if there are none. It then adds five string inputs: recipient,
 * subject, body, attachment and file name. GenerateCode writes one sendwithattachment call from
 * the selected connection key and the five input expressions, in the same order as the inputs.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System.Collections.Generic;
using System.Linq;
using Obdenix.BuildingBlocks;

namespace Obdenix.BuildingBlocks;

[BlockDescription("EMAIL", Block.Category.Statement,
    @"CONNECTIONS:Enum; EMAIL:dynamic; SUBJECT:dynamic; MAILBODY:dynamic; ATTACHMENT:dynamic; FILENAME:dynamic")]
[TypeName("pb_send_mail_with_attachment")]
public class PBSendMailWithAttachmentBlock : Block
{
    #region Fields

    /// <summary>
    /// Connections from the helper; set to null when none are found.
    /// </summary>
    private IDictionary<string, string> _mailConnections;

    #endregion


    public PBSendMailWithAttachmentBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        _mailConnections = ConnectionHelper.GetMailConnections();

        FieldDropdown mailDropdown = null;
        // An empty or null lookup yields an empty dropdown and an invalid block; otherwise the
        // first connection's value is selected.
        if (_mailConnections == null || _mailConnections.Count == 0)
        {
            _mailConnections = null;
            mailDropdown = new FieldDropdown(_mailConnections);
            SetIsValid(false);
        }
        else
            mailDropdown = new FieldDropdown(_mailConnections, _mailConnections.First().Value);

        AppendDummyInput().AppendField(Loc("_General_ForConnectionOfList")).AppendField(mailDropdown, "CONNECTIONS");
        AppendValueInput("EMAIL").SetCheck("String").SetAlign(FieldAlignment.Right)
            .AppendField(Loc("_General_SendMailWithAttachmentToRecipient"));
        AppendValueInput("SUBJECT").SetCheck("String").SetAlign(FieldAlignment.Right)
            .AppendField(Loc("_General_WithSubject"));
        AppendValueInput("MAILBODY").SetCheck("String").SetAlign(FieldAlignment.Right)
            .AppendField(Loc("_General_AndContent"));
        // Attachment content and file name are separate inputs and become the fourth and fifth
        // call arguments.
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
        var key = (string)GetFieldValue("CONNECTIONS");
        var email = Lua.ValueToCode(this, "EMAIL", Order.Atomic);

        // Only the recipient is checked; the other four inputs are inserted as generated, and a
        // null one becomes empty text.
        if (email is null)
            return "-- TODO: Mail inputs needs to be defined!\n";

        var subject = Lua.ValueToCode(this, "SUBJECT", Order.Atomic);
        var mailBody = Lua.ValueToCode(this, "MAILBODY", Order.Atomic);
        var attachment = Lua.ValueToCode(this, "ATTACHMENT", Order.Atomic);
        var filename = Lua.ValueToCode(this, "FILENAME", Order.Atomic);
        // The key goes in as a double-quoted Lua string; the remaining arguments follow the input
        // order: recipient, subject, body, attachment, file name.
        return $"connections.getfromid(\"{key}\").sendwithattachment({email}, {subject}, {mailBody}, {attachment}, {filename})\n";
    }
}
