using static Obdenix.BuildingBlocks.Blockx;
using System.Collections.Generic;
using System.Linq;
using Obdenix.BuildingBlocks;

namespace Obdenix.BuildingBlocks;

[BlockDescription("EMAIL", Block.Category.Statement,
    @"CONNECTIONS:Enum; EMAIL:dynamic; MAILBODY:dynamic; SUBJECT:dynamic")]
[TypeName("pb_send_mail_with_screenshot_in_body")]
public class PBSendMailWithScreenshotInBodyBlock : Block
{
    #region Fields

    /// <summary>
    /// Helper-supplied connections; set to null when empty.
    /// </summary>
    private IDictionary<string, string> _mailConnections;

    #endregion


    public PBSendMailWithScreenshotInBodyBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        _mailConnections = ConnectionHelper.GetMailConnections();

        FieldDropdown mailDropdown = null;
        // With no connections the dropdown is built from null and the block is invalid; otherwise
        // the first connection's value is preselected.
        if (_mailConnections == null || _mailConnections.Count == 0)
        {
            _mailConnections = null;
            mailDropdown = new FieldDropdown(_mailConnections);
            SetIsValid(false);
        }
        else
            mailDropdown = new FieldDropdown(_mailConnections, _mailConnections.First().Value);

        AppendDummyInput().AppendField(Loc("_General_ForConnectionOfList")).AppendField(mailDropdown, "CONNECTIONS");
        // The recipient label reuses the plain screenshot label key.
        AppendValueInput("EMAIL").SetCheck("String").SetAlign(FieldAlignment.Right)
            .AppendField(Loc("_General_SendMailWithScreenshotToRecipient"));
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
        var key = (string)GetFieldValue("CONNECTIONS");
        var email = Lua.ValueToCode(this, "EMAIL", Order.Atomic);

        // Only the recipient is checked; a null subject or body is interpolated as empty text.
        if (email is null)
            return "-- TODO: Mail inputs needs to be defined!\n";

        var subject = Lua.ValueToCode(this, "SUBJECT", Order.Atomic);
        var mailBody = Lua.ValueToCode(this, "MAILBODY", Order.Atomic);
        // The key is quoted as a Lua string; the three expressions follow in input order.
        return
            $"connections.getfromid(\"{key}\").sendwithscreenshotinbody({email}, {subject}, {mailBody})\n";
    }
}
