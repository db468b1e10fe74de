/*
 * Defines a statement block that sends an email through a mail connection picked from a dropdown
 * and emits the matching Lua call. The constructor loads the mail connections from the helper and
 * marks the block invalid when there are none. It then adds string inputs for recipient, subject
 * and body. GenerateCode reads the selected connection key and the three input expressions and
 * writes one connections.getfromid(...).send(...) line. The tooltip is built by a delegate from
 * the current recipient expression.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System.Collections.Generic;
using System.Linq;
using Obdenix.BuildingBlocks;

namespace Obdenix.BuildingBlocks;

[BlockDescription("EMAIL", Block.Category.Statement,
    @"CONNECTIONS:Enum; EMAIL:dynamic; MAILBODY:dynamic; SUBJECT:dynamic",
    @"<block type=""pb_send_mail""><field name=""CONNECTIONS"">Tci4nTWudc9C4OGePNAsPOEZEfQ=</field><value name=""EMAIL""><block type=""pb_get_variable""><field name=""VAR"">EmailAddress</field></block></value></block>")]
[TypeName("pb_send_mail")]
public class PBSendMailBlock : Block
{
    #region Fields

    /// <summary>
    /// Connections as returned by the helper; reset to null when the lookup is empty.
    /// </summary>
    private IDictionary<string, string> _mailConnections;

    #endregion


    public PBSendMailBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        _mailConnections = ConnectionHelper.GetMailConnections();

        FieldDropdown mailDropdown = null;
        // A null or empty lookup builds the dropdown from null and flags the block invalid;
        // otherwise the first entry's value is preselected.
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
            .AppendField(Loc("_General_SendMailToRecipient"));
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
        var key = (string)GetFieldValue("CONNECTIONS");
        var email = Lua.ValueToCode(this, "EMAIL", Order.Atomic);

        // Only the recipient is required. Subject and body are not checked, and a null expression
        // interpolates as empty text.
        if (email is null)
            return "-- TODO: Mail inputs needs to be defined!\n";

        var subject = Lua.ValueToCode(this, "SUBJECT", Order.Atomic);
        var mailBody = Lua.ValueToCode(this, "MAILBODY", Order.Atomic);
        // The key is quoted as a Lua string literal, while the three inputs are inserted as
        // already-generated expressions.
        return $"connections.getfromid(\"{key}\").send({email}, {subject}, {mailBody})\n";
    }
}
