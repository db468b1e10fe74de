using static Obdenix.BuildingBlocks.Blockx;
using System.Collections.Generic;
using System.Linq;
using Obdenix.BuildingBlocks;

namespace Obdenix.BuildingBlocks;

[BlockDescription("EMAIL", Block.Category.Statement,
    @"CONNECTIONS:Enum; EMAIL:dynamic; MAILBODY:dynamic; SUBJECT:dynamic",
    @"<block type=""pb_send_mail_with_screenshot""><field name=""CONNECTIONS"">Tci4nTWudc9C4OGePNAsPOEZEfQ=</field><value name=""EMAIL""><block type=""pb_get_variable""><field name=""VAR"">EmailAddress</field></block></value></block>")]
[TypeName("pb_send_mail_with_screenshot")]
public class PBSendMailWithScreenshotBlock : Block
{
    #region Fields

    /// <summary>
    /// Connections from the helper, reset to null if the lookup is empty.
    /// </summary>
    private IDictionary<string, string> _mailConnections;

    #endregion


    public PBSendMailWithScreenshotBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        _mailConnections = ConnectionHelper.GetMailConnections();

        FieldDropdown mailDropdown = null;
        // Null or empty connections give a dropdown built from null and an invalid block;
        // otherwise the first value is preselected.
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
                return $"Send mail with screenshot to recipient ({email.Trim('\'')}).";

            return "Send mail with screenshot to recipient.";
        });
    }


    public override CodeInfo GenerateCode()
    {
        var key = (string)GetFieldValue("CONNECTIONS");
        var email = Lua.ValueToCode(this, "EMAIL", Order.Atomic);

        // Only the recipient must yield code; subject or body that yield null become empty text in
        // the call.
        if (email is null)
            return "-- TODO: Mail inputs needs to be defined!\n";

        var subject = Lua.ValueToCode(this, "SUBJECT", Order.Atomic);
        var mailBody = Lua.ValueToCode(this, "MAILBODY", Order.Atomic);
        // The selected key is embedded as a double-quoted Lua string before the method call.
        return $"connections.getfromid(\"{key}\").sendwithscreenshot({email}, {subject}, {mailBody})\n";
    }
}
