/*
 * Builds a statement block that emits one Lua call sending a plain Outlook mail through a chosen
 * Microsoft Graph connection. The constructor lays out a connection dropdown with TO, SUBJECT and
 * CONTENT string inputs, and GenerateCode turns them into a single call.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System.Collections.Generic;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_microsoft_outlook_send_mail_con")]
[BlockDescription("Send emails using your Microsoft Outlook account.", "Statement", "TO:String; SUBJECT:String; CONTENT:String",
    example:
    "<block type=\"pb_microsoft_outlook_send_mail_con\"> <field name=\"CONNECTION\">ATKWDrlng/nvDcOajdE32MFvGuw=</field> <value name=\"TO\"> <block type=\"text_2\"> <field name=\"TEXT\">recipient@mail.example</field> </block> </value> <value name=\"SUBJECT\"> <block type=\"text_2\"> <field name=\"TEXT\">This is the subject</field> </block> </value> <value name=\"CONTENT\"> <block type=\"text_2\"> <field name=\"TEXT\">This is the body</field> </block> </value></block>")]
public class PBMicrosoftOutlookSendMailWithConnectionBlock : Block
{
    public PBMicrosoftOutlookSendMailWithConnectionBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        IDictionary<string, string> connections = ConnectionHelper.GetMicrosoftGraphConnection();
        // A null or empty connection list marks the block invalid but the layout is still built.
        if (connections == null || connections.Count == 0)
        {
            SetIsValid(false);
        }

        FieldDropdown connectionsDropdown = new FieldDropdown(connections);
        AppendDummyInput()
            .AppendField(Loc("_General_ForConnection"))
            .AppendField(connectionsDropdown, "CONNECTION");
        AppendValueInput("TO").SetCheck("String")
            .AppendField(Loc("_General_SendMailToRecipient"));
        AppendValueInput("SUBJECT").SetCheck("String")
            .AppendField(Loc("_General_WithSubject"));
        AppendValueInput("CONTENT").SetCheck("String")
            .AppendField(Loc("_General_AndContent"));
        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("SnippetsCollection_Send_Mail_Using_Your_Microsoft_Outlook_Account"));
    }

    public override CodeInfo GenerateCode()
    {
        string connectionId = (string)GetFieldValue("CONNECTION");        
        // Inputs are read at Order.High and passed through unchanged; there is no fallback for
        // unconnected inputs.
        string to = Lua.ValueToCode(this, "TO", Order.High);
        string subject = Lua.ValueToCode(this, "SUBJECT", Order.High);
        string content = Lua.ValueToCode(this, "CONTENT", Order.High);

        // Without a selected connection the block emits a Lua comment line rather than a call.
        if (string.IsNullOrEmpty(connectionId))
        {
            return "-- !!! The block lacks the connection !!!\n";
        }

        // Arguments keep the order recipient, subject, body; e.g. connection c1 gives
        // connections.getfromid('c1').sendmail(<to>, <subject>, <content>).
        return $"connections.getfromid('{connectionId}').sendmail({to}, {subject}, {content})\n";
    }
}
