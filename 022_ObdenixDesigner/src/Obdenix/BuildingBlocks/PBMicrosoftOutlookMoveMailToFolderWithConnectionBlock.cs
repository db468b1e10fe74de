/*
 * Builds a statement block that emits one Lua call moving an Outlook mail, given by its id, into a
 * folder through a chosen Microsoft Graph connection. The constructor lays out a connection
 * dropdown and MAIL and FOLDER value inputs, and GenerateCode reads them back into one line.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System.Collections.Generic;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_microsoft_outlook_move_mail_to_folder_con")]
[BlockDescription("Move an email to a specified folder using your Microsoft Outlook account using it's ID.",
    "Statement", "MAIL:String; FOLDER:String", 
    usageDescription: "Usually the ID should be taken from a MicrosoftOutlookListElementInfo",
    example:
    "<block type=\"pb_microsoft_outlook_move_mail_to_folder_con\"> <field name=\"CONNECTION\">ATKWDrlng/nvDcOajdE32MFvGuw=</field> <value name=\"MAIL\"> <block type=\"pb_get_listitem_column\" data=\"true~false\"> <field name=\"LIST\">MyOutlook</field> <field name=\"COLUMN\">Id</field> <field name=\"INDEX\">FIRST</field> </block> </value> <value name=\"FOLDER\"> <block type=\"text\"> <field name=\"TEXT\">Archive</field> </block> </value></block>")]
public class PBMicrosoftOutlookMoveMailToFolderWithConnectionBlock : Block
{
    public PBMicrosoftOutlookMoveMailToFolderWithConnectionBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        IDictionary<string, string> connections = ConnectionHelper.GetMicrosoftGraphConnection();
        // A null or empty connection list only marks the block invalid; the dropdown and inputs
        // are still built.
        if (connections == null || connections.Count == 0)
        {
            SetIsValid(false);
        }

        FieldDropdown connectionsDropdown = new FieldDropdown(connections);
        AppendDummyInput()
            .AppendField(Loc("_General_ForConnection"))
            .AppendField(connectionsDropdown, "CONNECTION");
        AppendValueInput("MAIL").SetCheck("String")
            .AppendField(Loc("SnippetsCollection_Move_Mail").ToLower());
        AppendValueInput("FOLDER").SetCheck("String")
            .AppendField(Loc("SnippetsCollection_To_Folder").ToLower());
        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("SnippetsCollection_Move_Mail_Using_Your_Microsoft_Outlook_Account"));
    }

    public override CodeInfo GenerateCode()
    {
        string connectionId = (string)GetFieldValue("CONNECTION");
        // Unlike the OneDrive blocks, these inputs have no empty-string fallback, so whatever the
        // generator returns is used as is.
        string mail = Lua.ValueToCode(this, "MAIL", Order.High);
        string folder = Lua.ValueToCode(this, "FOLDER", Order.High);

        // With no selected connection the block emits a Lua comment line in place of the call.
        if (string.IsNullOrEmpty(connectionId))
        {
            return "-- !!! The block lacks the connection !!!\n";
        }

        // Mail comes before folder, e.g. connection c1 gives
        // connections.getfromid('c1').movemailtofolder(<mail expr>, <folder expr>).
        return $"connections.getfromid('{connectionId}').movemailtofolder({mail}, {folder})\n";
    }
}
