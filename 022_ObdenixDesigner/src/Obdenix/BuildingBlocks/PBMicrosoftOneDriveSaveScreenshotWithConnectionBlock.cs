/*
 * Builds a statement block that emits one Lua call saving a screenshot to a OneDrive folder
 * through a chosen Microsoft Graph connection. The constructor lays out a connection dropdown, a
 * folder label with a clickable icon and a FILENAME value input; GenerateCode turns these into a
 * single Lua line. Clicking the icon opens a folder picker for the selected connection and writes
 * the picked identifier to both the FOLDER field and the block State, whose stored value the
 * constructor uses as the label's initial text.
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

[TypeName("pb_microsoft_onedrive_save_screenshot_con")]
[BlockDescription("TBD")]
public class PBMicrosoftOneDriveSaveScreenshotWithConnectionBlock : Block
{
    public PBMicrosoftOneDriveSaveScreenshotWithConnectionBlock(Workspace workspace, string typeName, string id,
      string data, string state) : base(workspace, typeName, id, data, state)
    {
        IDictionary<string, string> connections = ConnectionHelper.GetMicrosoftGraphConnection();
        // A null or empty connection list marks the block invalid but does not stop the layout
        // below.
        if (connections == null || connections.Count == 0)
        {
            SetIsValid(false);
        }

        FieldDropdown connectionsDropdown = new FieldDropdown(connections);
        AppendDummyInput()
            .AppendField(Loc("_General_ForConnection"))
            .AppendField(connectionsDropdown, "CONNECTION");
        AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_SendScreenshot").ToLower())
            .AppendField(Loc("PBSendScreenControlGroupEmailBlock_Via"))
            .AppendField(Loc("FileSourceType_OneDrive"));
        AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_To_Folder").ToLower())
            .AppendField(CreatePathIconField())
            .AppendField(State.Get("FOLDER"), "FOLDER");
        AppendValueInput("FILENAME").SetCheck("String")
            .AppendField(Loc("PBStoreScreenControlGroupInHubBlock_WitheFilename").ToLower());
        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("SnippetsCollection_Send_Screenshot_To_The_Specified_OneDrive_Folder"));
    }

    public override CodeInfo GenerateCode()
    {
        string connectionId = (string)GetFieldValue("CONNECTION");
        string folder = (string)GetFieldValue("FOLDER");
        // As in the base64 block, an unconnected filename input becomes an empty string.
        string filename = Lua.ValueToCode(this, "FILENAME", Order.High) ?? "''";

        // The connection check comes after reading the inputs; with no connection the block yields
        // a Lua comment line rather than a call.
        if (string.IsNullOrEmpty(connectionId))
        {
            return "-- !!! The block lacks the connection !!!\n";
        }

        // The folder is quoted here, the filename is inserted as an expression; e.g. connection
        // c1, folder Shots and filename input 'a.png' give
        // connections.getfromid('c1').savescreenshottoonedrive('Shots', 'a.png').
        return $"connections.getfromid('{connectionId}').savescreenshottoonedrive('{folder}', {filename})\n";
    }

    /// <summary>
    /// Attached to MouseLeftButtonDown of the icon, so one left click opens the picker for the
    /// currently selected connection.
    /// </summary>
    protected void HandleMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        MicrosoftGraphConnectionInfo connection = (MicrosoftGraphConnectionInfo)ConnectionHelper.GetConnectionById((string)GetFieldValue("CONNECTION"));
        SelectMicrosoftGraphPathDialog dialog = new SelectMicrosoftGraphPathDialog(connection, MicrosoftGraphDatasourceType.MicrosoftOneDrive, true) { Owner = MainWindow.Current };
        // Only an explicit true result applies the choice; a cancelled dialog leaves field and
        // State as they were.
        if (dialog.ShowDialog() == true)
        {
            SetFieldValue(dialog.FileIdentifier, "FOLDER");
            State.Set("FOLDER", dialog.FileIdentifier);
        }
    }
    
    /// <summary>
    /// Both hover handlers treat the sender as a Viewbox, halving its opacity on enter and
    /// resetting it on leave.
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
        // This subscription is what makes the icon open the folder picker.
        fieldPath.Control.MouseLeftButtonDown += handler;

        return fieldPath;
    }
}
