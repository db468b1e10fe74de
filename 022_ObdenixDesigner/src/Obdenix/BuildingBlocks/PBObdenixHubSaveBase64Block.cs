namespace Obdenix.BuildingBlocks;

using System;

/// <summary>
/// Block for saving base64 content as a file to the Hub.
/// </summary>
[TypeName("pb_obdenixhub_savebase64")]
        [BlockDescription(
        "Saves a base64-encoded byte array as a file to the Obdenix Hub.",
        "Statement", 
        "FOLDER:State, FILENAME:String, BASE64:String",
        "<block type=\"pb_obdenixhub_savebase64\"></block>"
)]
class PBObdenixHubSaveBase64Block : Block
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PBObdenixHubSaveBase64Block"/> class.
    /// </summary>
    /// <param name="workspace">The tool window.</param>
    /// <param name="typeName">The type name of the block.</param>
    /// <param name="id">The ID of the block.</param>
    /// <param name="data">The data of the block.</param>
    /// <param name="state">The state of the block.</param>
    public PBObdenixHubSaveBase64Block(
        Workspace workspace,
        string typeName,
        string id,
        string data,
        string state)
        : base(workspace, typeName, id, data, state)
    {
        this.AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_SaveBase64").ToLower())
            .AppendField(Loc("PBSendScreenControlGroupEmailBlock_Via"))
            .AppendField(Loc("_General_ObdenixHub"));

        // The folder label starts from the value in State, so a stored folder shows again after
        // reload.
        this.AppendDummyInput()
            .AppendField(Loc("PBStoreScreenControlGroupInHubBlock_ToFfolder").ToLower())        
            .AppendField(this.CreatePathIconField())
            .AppendField(this.State.Get("FOLDER"), "FOLDER");

        this.AppendValueInput("FILENAME")
            .SetCheck("String")
            .AppendField(Loc("PBStoreScreenControlGroupInHubBlock_WitheFilename").ToLower());

        this.AppendValueInput("BASE64")
            .SetCheck("String")
            .AppendField(Loc("_General_Base64").ToLower());

        this.SetColour(Constants.BlocksHueFunctions);
        this.SetPreviousStatement(true);
        this.SetNextStatement(true);
        this.SetToolTip(Loc("SnippetsCollection_SavesABase64StringAsBytesToTheHubFile_"));
    }

    /// <summary>
    /// Generates code for the block.
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        // The folder is written inside single quotes, and an unset folder becomes ''. A folder
        // containing a quote would break the emitted literal.
        string valueFolder = (string)this.GetFieldValue("FOLDER") ?? string.Empty;
        string valueFileName = Blockx.Lua.ValueToCode(this, "FILENAME", Order.Atomic) ?? "''";
        string valueBase64 = Blockx.Lua.ValueToCode(this, "BASE64", Order.Atomic) ?? "''";
        
        return $"obdenixhub.savebase64('{valueFolder}', {valueFileName}, {valueBase64})\n";
    }

    /// <summary>
    /// Handles the mouse double click event.
    /// </summary>
    /// <param name="sender">The sender instance.</param>
    /// <param name="e">The mouse button event args.</param>
    protected void HandleMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // The dialog opens on the currently stored folder.
        Designer.ObdenixHubResourceDialog dialog = new Designer.ObdenixHubResourceDialog(true, false, null, true)
        {
            Owner = Designer.MainWindow.Current, Folder = this.State.Get("FOLDER")
        };
        // Cancelling leaves both the field and State unchanged.
        if (dialog.ShowDialog() != true)
            return;
        // Confirming without a selected resource clears the folder to an empty string.
        string folder = dialog.Resource?.FullPath ?? string.Empty;
        // The visible field and State are set together so the shown folder and the saved value
        // stay equal.
        this.SetFieldValue(folder, "FOLDER");
        this.State.Set("FOLDER", folder);
    }

    /// <summary>
    /// Handles the mouse-enter event on the path icon.
    /// </summary>
    /// <param name="sender">The sender instance.</param>
    /// <param name="e">The mouse event args.</param>
    private void OnPathIconMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        (sender as System.Windows.Controls.Viewbox).Opacity = 0.5;
    }

    /// <summary>
    /// Handles the mouse-leave event on the path icon.
    /// </summary>
    /// <param name="sender">The sender instance.</param>
    /// <param name="e">The mouse event args.</param>
    private void OnPathIconMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        (sender as System.Windows.Controls.Viewbox).Opacity = 1;
    }

    /// <summary>
    /// Creates the fill icon field.
    /// </summary>
    /// <returns>The icon field.</returns>
    private FieldPath CreatePathIconField()
    {
        FieldPath fieldPath = new FieldPath("M21.75 23.25C22.1478 23.25 22.5287 23.0669 22.81 22.7423C23.0913 22.4177 23.25 21.9783 23.25 21.5192V6C23.25 5.54097 23.0913 5.07458 22.81 4.75C22.5287 4.42542 22.1478 4.25 21.75 4.25H15H8.25V2.48077C8.25 2.02174 8.09196 1.58151 7.81066 1.25693C7.52936 0.932348 7.14782 0.75 6.75 0.75H2.25C1.85218 0.75 1.47064 0.932348 1.18934 1.25693C0.908035 1.58151 0.75 2.02174 0.75 2.48077V11.1346V21.5192C0.75 21.9783 0.908035 22.4177 1.18934 22.7423C1.47064 23.0669 1.85218 23.25 2.25 23.25H21.75Z", 20, 20, 24, 24);

        var tooltip = ResourcesHelper.GetValue("_General_SelectObdenixHubPath");

        // Despite its name, this handler is attached to MouseLeftButtonDown, so one left press
        // opens the dialog.
        var mouseDoucleClick = new System.Windows.Input.MouseButtonEventHandler(this.HandleMouseDoubleClick);

        fieldPath.Control.Cursor = System.Windows.Input.Cursors.Arrow;
        fieldPath.Control.ToolTip = tooltip;
        // Hovering halves the icon's opacity as click feedback; leaving restores it.
        fieldPath.Control.MouseEnter += this.OnPathIconMouseEnter;
        fieldPath.Control.MouseLeave += this.OnPathIconMouseLeave;
        fieldPath.Control.MouseLeftButtonDown += mouseDoucleClick;

        return fieldPath;
    }
}
