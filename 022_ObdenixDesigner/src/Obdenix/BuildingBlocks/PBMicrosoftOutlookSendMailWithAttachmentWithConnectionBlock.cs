/*
 * Builds a statement block that emits one Lua call sending an Outlook mail with a base64
 * attachment through a chosen Microsoft Graph connection. The constructor lays out a connection
 * dropdown and five string value inputs, and GenerateCode joins them into a single call.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System.Collections.Generic;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_microsoft_outlook_send_mail_with_attachment_con")]
[BlockDescription("Send emails with attachment using your Microsoft Outlook account.", "Statement", "TO:String; SUBJECT:String; CONTENT:String; ATTACHMENT:String; FILENAME:String")]
public class PBMicrosoftOutlookSendMailWithAttachmentWithConnectionBlock : Block
{
    public PBMicrosoftOutlookSendMailWithAttachmentWithConnectionBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        IDictionary<string, string> connections = ConnectionHelper.GetMicrosoftGraphConnection();
        // A null or empty connection list marks the block invalid, though construction still
        // completes.
        if (connections == null || connections.Count == 0)
        {
            SetIsValid(false);
        }

        FieldDropdown connectionsDropdown = new FieldDropdown(connections);        
        AppendDummyInput()
            .AppendField(Loc("_General_ForConnection"))
            .AppendField(connectionsDropdown, "CONNECTION");
        AppendValueInput("TO").SetCheck("String")
            .AppendField(Loc("_General_SendMailWithAttachmentToRecipient"));
        AppendValueInput("SUBJECT").SetCheck("String")
            .AppendField(Loc("_General_WithSubject"));
        AppendValueInput("CONTENT").SetCheck("String")
            .AppendField(Loc("_General_AndContent"));
        AppendValueInput("ATTACHMENT").SetCheck("String")
            .AppendField(Loc("_General_WithAttachmentBase64"));
        AppendValueInput("FILENAME").SetCheck("String")
            .AppendField(Loc("_General_WithFilename"));
        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("SnippetsCollection_Send_Mail_With_Attachment_Using_Your_Microsoft_Outlook_Account"));
    }

    public override CodeInfo GenerateCode()
    {
        string connectionId = (string)GetFieldValue("CONNECTION");      
        // Each input is read at Order.High and inserted unchanged, with no fallback for an
        // unconnected input.
        string to = Lua.ValueToCode(this, "TO", Order.High);
        string subject = Lua.ValueToCode(this, "SUBJECT", Order.High);
        string content = Lua.ValueToCode(this, "CONTENT", Order.High);
        string attachment = Lua.ValueToCode(this, "ATTACHMENT", Order.High);
        string filname = Lua.ValueToCode(this, "FILENAME", Order.High);

        // A missing connection produces a Lua comment line instead of the call.
        if (string.IsNullOrEmpty(connectionId))
        {
            return "-- !!! The block lacks the connection !!!\n";
        }

        // Arguments follow the input order: to, subject, content, attachment, filename; e.g.
        // connection c1 gives connections.getfromid('c1').sendmailwithattachment(<to>, <subject>,
        // <content>, <attachment>, <filename>).
        return $"connections.getfromid('{connectionId}').sendmailwithattachment({to}, {subject}, {content}, {attachment}, {filname})\n";
    }
}
