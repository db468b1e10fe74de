/*
 * Defines a statement block that emits a Lua call saving a screenshot of one screen control to a
 * OneDrive folder through a chosen Microsoft Graph connection. The screen and control names come
 * from the data string, the folder is picked in a path dialog opened from an icon field and kept
 * under the FOLDER state key, and file name, width and height come from value sockets.
 * GenerateCode emits only a Lua comment until a connection is selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.ExtensionKit;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_send_screen_video_control_one_drive", typeof(Constants), nameof(Constants.TypeKeyPbSendScreenVideoControlOneDrive))]
[BlockDescription("TBD")]
public class PBSendScreenVideoControlMicrosoftOneDriveBlock : Block
{
    private string _screen;
    private string _controlName;
    
    public PBSendScreenVideoControlMicrosoftOneDriveBlock(Workspace workspace, string typeName, string id, string? data, string? state)
        : base(workspace, typeName, id, data, state)
    {
        if (!string.IsNullOrEmpty(data))
        {
            // Only data with exactly two "~"-separated parts sets the screen and control names.
            var list = data.Split('~');
            if (list.Length == 2)
            {
                _screen = list[0];
                _controlName = list[1];
            }
        }
        var microsoftGraphConnectionDictionary = ConnectionHelper.GetMicrosoftGraphConnection();
        
        // With no Graph connection available the block is marked invalid as soon as it is built.
        if (microsoftGraphConnectionDictionary == null || microsoftGraphConnectionDictionary.Count == 0)
        {
            SetIsValid(false);
        }
        
        var dropdownField = new FieldDropdown(microsoftGraphConnectionDictionary);
        
        this.AppendDummyInput()
            .AppendField(Loc("_General_ForConnection"))
            .AppendField(dropdownField, "CONNECTION");
        
        this.AppendDummyInput()
            .AppendField(Loc("PBSendScreenControlGroupEmailBlock_SendScreenshotOf"))
            .AppendField(_controlName)
            .AppendField(Loc("PBSendScreenControlGroupEmailBlock_Via"))
            .AppendField(Loc("FileSourceType_OneDrive"));
        
        this.AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_To_Folder").ToLower())
            .AppendField(CreatePathIconField())
            .AppendField(State.Get("FOLDER"), "FOLDER");

        this.AppendValueInput("FILENAME")
            .SetCheck("String")
            .AppendField(Loc("PBStoreScreenControlGroupInHubBlock_WitheFilename").ToLower());

        this.AppendValueInput("WIDTH")
            .SetCheck("Number")
            .AppendField(Loc("_General_Resolution_Width").ToLower());
        this.AppendValueInput("HEIGHT")
            .SetCheck("Number")
            .AppendField(Loc("_General_Resolution_Height").ToLower());

        this.SetColour(Constants.BlocksHueFunctions);
        this.SetPreviousStatement(true);
        this.SetNextStatement(true);

        SetToolTip(Loc("SnippetsCollection_Send_Screenshot_To_The_Specified_OneDrive_Folder"));
    }

    public override CodeInfo GenerateCode()
    {
        var connectionName = (string?) this.GetFieldValue("CONNECTION");
        var folder = (string?) this.GetFieldValue("FOLDER");
        // FILENAME falls back to an empty string, so an empty socket still yields a valid call.
        var fileName = Blockx.Lua.ValueToCode(this, "FILENAME", Order.None) ?? "''";
        var width = Blockx.Lua.ValueToCode(this, "WIDTH", Order.None) ?? "''";
        var height = Blockx.Lua.ValueToCode(this, "HEIGHT", Order.None) ?? "''";
        
        // An empty connection returns a Lua comment line instead of the call.
        if (connectionName.IsNullOrEmpty())
        {
            return "-- !!! The block lacks the connection !!!\n";
        }
        
        // Connection name and folder are written as single-quoted literals, while file name, width
        // and height are inserted as code. Example: connection "Graph1", folder F, file socket N,
        // sizes 640 and 480 give screens['S'].C.savescreenshottoonedrive('Graph1', 'F', N, 640,
        // 480).
        return (CodeInfo) $"screens['{_screen}'].{_controlName}.savescreenshottoonedrive('{connectionName}', '{folder}', {fileName}, {width}, {height})\n";

    }
    
    /// <summary>
    /// Wired to the left mouse button press on the folder icon in CreatePathIconField. It looks up
    /// the connection currently selected in the dropdown, opens the OneDrive path dialog owned by
    /// the main window, and only when the dialog returns true writes its FileIdentifier to both the
    /// FOLDER field and the FOLDER state.
    /// </summary>
    protected void HandleMouseDoubleClick(object? sender, MouseButtonEventArgs e)
    {
        var selectPathDialog = new SelectMicrosoftGraphPathDialog((MicrosoftGraphConnectionInfo) ConnectionHelper.GetConnectionById((string?) this.GetFieldValue("CONNECTION")), MicrosoftGraphDatasourceType.MicrosoftOneDrive, true)
        {
            Owner = MainWindow.Current
        };
        
        if (selectPathDialog.ShowDialog() ?? false)
        {
            this.SetFieldValue(selectPathDialog.FileIdentifier, "FOLDER");
            this.State.Set("FOLDER", selectPathDialog.FileIdentifier);
        }
    }
    
    /// <summary>
    /// Hovering dims the icon to half opacity; OnPathIconMouseLeave restores full opacity.
    /// </summary>
    private void OnPathIconMouseEnter(object? sender, MouseEventArgs e)
    {
        (sender as Viewbox).Opacity = 0.5;
    }
    private void OnPathIconMouseLeave(object? sender, MouseEventArgs e)
    {
        (sender as Viewbox).Opacity = 1.0;
    }
    
    /// <summary>
    /// Builds the folder icon field: arrow cursor, tooltip, the two hover handlers and the press
    /// handler that opens the path dialog.
    /// </summary>
    private FieldPath CreatePathIconField()
    {
        var field = new FieldPath("M21.75 23.25C22.1478 23.25 22.5287 23.0669 22.81 22.7423C23.0913 22.4177 23.25 21.9783 23.25 21.5192V6C23.25 5.54097 23.0913 5.07458 22.81 4.75C22.5287 4.42542 22.1478 4.25 21.75 4.25H15H8.25V2.48077C8.25 2.02174 8.09196 1.58151 7.81066 1.25693C7.52936 0.932348 7.14782 0.75 6.75 0.75H2.25C1.85218 0.75 1.47064 0.932348 1.18934 1.25693C0.908035 1.58151 0.75 2.02174 0.75 2.48077V11.1346V21.5192C0.75 21.9783 0.908035 22.4177 1.18934 22.7423C1.47064 23.0669 1.85218 23.25 2.25 23.25H21.75Z", 20, 20, 24, 24);
        var toolTip = "Select OneDrive folder";
        var handler = new MouseButtonEventHandler(HandleMouseDoubleClick);
        field.Control.Cursor = Cursors.Arrow;
        field.Control.ToolTip = toolTip;
        field.Control.MouseEnter += OnPathIconMouseEnter;
        field.Control.MouseLeave += OnPathIconMouseLeave;
        field.Control.MouseLeftButtonDown += handler;

        return field;
    }
    
}
