/*
 * Builds a statement block that emits one Lua call setting the read flag of an Outlook mail, given
 * by its id, through a chosen Microsoft Graph connection. The constructor lays out a connection
 * dropdown and ISREAD and MAIL inputs, and GenerateCode turns them into a single call.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System.Collections.Generic;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_microsoft_outlook_set_mail_as_read_con")]
[BlockDescription("Set email as read using your Microsoft Outlook account.", "Statement", "ISREAD:Boolean; MAIL:String", 
    usageDescription: "Usually the ID should be taken from a MicrosoftOutlookListElementInfo", 
    example: "<block type=\"pb_microsoft_outlook_set_mail_as_read_con\"> <field name=\"CONNECTION\">ATKWDrlng/nvDcOajdE32MFvGuw=</field> <value name=\"ISREAD\"> <block type=\"logic_boolean\" inputsInline=\"False\"> <field name=\"BOOL\">TRUE</field> </block> </value> <value name=\"MAIL\"> <block type=\"pb_get_listitem_column\" data=\"true~false\"> <field name=\"LIST\">MyOutlook</field> <field name=\"COLUMN\">Id</field> <field name=\"INDEX\">FIRST</field> </block> </value></block>")]
public class PBMicrosoftOutlookSetMailAsReadWithConnectionBlock : Block
{
    public PBMicrosoftOutlookSetMailAsReadWithConnectionBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        IDictionary<string, string> connections = ConnectionHelper.GetMicrosoftGraphConnection();
        // A null or empty connection list marks the block invalid; construction continues
        // regardless.
        if (connections == null || connections.Count == 0)
        {
            SetIsValid(false);
        }

        FieldDropdown connectionsDropdown = new FieldDropdown(connections);
        AppendDummyInput()
            .AppendField(Loc("_General_ForConnection"))
            .AppendField(connectionsDropdown, "CONNECTION");
        // ISREAD is checked as Boolean while MAIL is checked as String, so only matching blocks
        // can be plugged in.
        AppendValueInput("ISREAD").SetCheck("Boolean")
            .AppendField(Loc("SnippetsCollection_Set_Mail_As_Read").ToLower());
        AppendValueInput("MAIL").SetCheck("String")
            .AppendField(Loc("SnippetsCollection_By_Mail_Id").ToLower());
        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("SnippetsCollection_Set_Mail_As_Read_Using_Your_Microsoft_Outlook_Account"));
    }

    public override CodeInfo GenerateCode()
    {
        string connectionId = (string)GetFieldValue("CONNECTION");
        string mail = Lua.ValueToCode(this, "MAIL", Order.High);
        string isread = Lua.ValueToCode(this, "ISREAD", Order.High);

        // With no connection the block emits a Lua comment line instead of the call.
        if (string.IsNullOrEmpty(connectionId))
        {
            return "-- !!! The block lacks the connection !!!\n";
        }

        // The argument order differs from the visual order: mail id first, then the flag, e.g.
        // connections.getfromid('c1').setmailasread(<mail>, <isread>).
        return $"connections.getfromid('{connectionId}').setmailasread({mail}, {isread})\n";
    }
}
