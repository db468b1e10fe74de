/*
 * Builds a statement block that emits one Lua call saving a base64 string as a file in a OneDrive
 * folder, through a chosen Microsoft Graph connection. The constructor lays out a connection
 * dropdown, a folder label with a clickable icon, and FILENAME and BASE64 value inputs, and
 * GenerateCode reads them back into a single Lua line. Clicking the icon opens a folder picker for
 * the selected connection. The picked identifier is written both to the FOLDER field and to the
 * block State, which is where the constructor reads the folder label's initial text.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_microsoft_onedrive_save_base64_con")]
[BlockDescription("Saves a base64-encoded byte array as a file on OneDrive.", "Statement",
    "CONNECTION:Enum, FOLDER:State, FILENAME:String, BASE64:String",
    example: "<block type=\"pb_microsoft_onedrive_save_base64_con\"></block>")]
public class PBMicrosoftOneDriveSaveBase64WithConnectionBlock : Block
{
    public PBMicrosoftOneDriveSaveBase64WithConnectionBlock(Workspace workspace, string typeName, string id,
        string data, string state) : base(workspace, typeName, id, data, state)
    {
        IDictionary<string, string> connections = ConnectionHelper.GetMicrosoftGraphConnection();
        // A null or empty connection list only marks the block invalid; construction goes on with
        // the same dictionary, so the block is still laid out.
        if (connections == null || connections.Count == 0)
        {
            SetIsValid(false);
        }

        FieldDropdown connectionsDropdown = new FieldDropdown(connections);
        AppendDummyInput()
            .AppendField(Loc("_General_ForConnection"))
            .AppendField(connectionsDropdown, "CONNECTION");
        AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_SaveBase64").ToLower())
            .AppendField(Loc("PBSendScreenControlGroupEmailBlock_Via"))
            .AppendField(Loc("FileSourceType_OneDrive"));
        AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_To_Folder").ToLower())
            .AppendField(CreatePathIconField())
            .AppendField(State.Get("FOLDER"), "FOLDER");
        AppendValueInput("FILENAME").SetCheck("String")
            .AppendField(Loc("PBStoreScreenControlGroupInHubBlock_WitheFilename").ToLower());
        AppendValueInput("BASE64").SetCheck("String")
            .AppendField(Loc("_General_Base64").ToLower());
        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("SnippetsCollection_SavesABase64StringAsBytesToTheOneDriveFile_"));
    }

    public override CodeInfo GenerateCode()
    {
        string connectionId = (string)GetFieldValue("CONNECTION");
        string folder = (string)GetFieldValue("FOLDER");
        // An unconnected input gives null here, and the fallback turns it into an empty Lua string
        // literal so the call keeps all three arguments.
        string filename = Lua.ValueToCode(this, "FILENAME", Order.High) ?? "''";
        string base64 = Lua.ValueToCode(this, "BASE64", Order.High) ?? "''";

        // The connection is checked after the inputs are read; without one the block emits a Lua
        // comment line instead of a call.
        if (string.IsNullOrEmpty(connectionId))
        {
            return "-- !!! The block lacks the connection !!!\n";
        }
        
        // The folder is wrapped in quotes here, while filename and base64 are inserted as
        // ready-made Lua expressions; e.g. connection c1, folder Docs and an unconnected filename
        // give connections.getfromid('c1').savebase64toonedrive('Docs', '', <base64 expr>).
        return $"connections.getfromid('{connectionId}').savebase64toonedrive('{folder}', {filename}, {base64})\n";
    }
    
    /// <summary>
    /// Despite its name, this is attached to MouseLeftButtonDown in CreatePathIconField, so a
    /// single left click on the icon opens the picker for the connection currently chosen in the
    /// dropdown.
    /// </summary>
    protected void HandleMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        MicrosoftGraphConnectionInfo connection = (MicrosoftGraphConnectionInfo)ConnectionHelper.GetConnectionById((string)GetFieldValue("CONNECTION"));
        SelectMicrosoftGraphPathDialog dialog = new SelectMicrosoftGraphPathDialog(connection, MicrosoftGraphDatasourceType.MicrosoftOneDrive, true) { Owner = MainWindow.Current };
        // ShowDialog returns a nullable bool; only an explicit true applies the choice, so
        // cancelling leaves the folder unchanged.
        if (dialog.ShowDialog() == true)
        {
            SetFieldValue(dialog.FileIdentifier, "FOLDER");
            // Storing the identifier in State as well keeps it in step with the value the
            // constructor reads when it builds the FOLDER label.
            State.Set("FOLDER", dialog.FileIdentifier);
        }
    }

    /// <summary>
    /// The hover handlers treat the sender as a Viewbox and dim it to half opacity while the
    /// pointer is over it, restoring it on leave.
    /// </summary>
    private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
    {
        (sender as Viewbox).Opacity = .5;
    }

    private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
    {
        (sender as Viewbox).Opacity = 1;
    }

    private FieldPath CreatePathIconField()
    {
        string tooltipText = "Select OneDrive folder";
        MouseButtonEventHandler handler = HandleMouseDoubleClick;

        FieldPath fieldPath = new FieldPath("M21.75 23.25C22.1478 23.25 22.5287 23.0669 22.81 22.7423C23.0913 22.4177 23.25 21.9783 23.25 21.5192V6C23.25 5.54097 23.0913 5.07458 22.81 4.75C22.5287 4.42542 22.1478 4.25 21.75 4.25H15H8.25V2.48077C8.25 2.02174 8.09196 1.58151 7.81066 1.25693C7.52936 0.932348 7.14782 0.75 6.75 0.75H2.25C1.85218 0.75 1.47064 0.932348 1.18934 1.25693C0.908035 1.58151 0.75 2.02174 0.75 2.48077V11.1346V21.5192C0.75 21.9783 0.908035 22.4177 1.18934 22.7423C1.47064 23.0669 1.85218 23.25 2.25 23.25H21.75Z", 20, 20, 24, 24);
        fieldPath.Control.Cursor = Cursors.Arrow;
        fieldPath.Control.ToolTip = tooltipText;
        fieldPath.Control.MouseEnter += OnPathIconMouseEnter;
        fieldPath.Control.MouseLeave += OnPathIconMouseLeave;
        // The click handler is attached here, which is what links the icon to the folder picker.
        fieldPath.Control.MouseLeftButtonDown += handler;

        return fieldPath;
    }
}
