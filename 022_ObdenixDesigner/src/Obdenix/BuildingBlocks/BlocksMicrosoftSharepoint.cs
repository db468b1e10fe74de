/*
 * Turns visual blocks into Lua script calls for SharePoint lists, SharePoint file saves and Teams
 * messages, with one block class per operation. Each constructor looks up the matching data
 * elements or Microsoft Graph connections, marks the block invalid when there are none, and builds
 * its dropdowns and value inputs. GenerateCode later reads those fields and inputs and emits a
 * "data.<name>.<op>(...)" or "connections.getfromid('<id>').<op>(...)" call. The add-entry and
 * set-entry blocks share a column-driven scheme: UpdateInputs names inputs "_p" plus the column
 * position, and GenerateCode walks the same column array with the same counter, so the two must
 * change together. The two file-saving blocks keep the picked folder in both the FOLDER field and
 * the block State.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obdenix.ExtensionKit;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// Expression block whose output is the value returned by appendentry. Its value inputs mirror the
/// non-ID columns of the list chosen in LIST and are rebuilt whenever that choice changes.
/// </summary>
[TypeName("pb_microsoft_sharepoint_add_entry_with_return_value")]
[BlockDescription(
    description: "Inserts a new entry in a Microsoft SharePoint list and returns the return value.",
    outputType: "Any",
    paramsInfo: "SITE:String, LISTNAME:String, VALUES:List",
    details: "Only possible for MicrosoftSharepointListElementInfo",
    example: """
        <block type="pb_set_variable">
            <field name="VAR">MyID</field>
            <value name="VALUE">
            <block type="pb_microsoft_sharepoint_add_entry_with_return_value">
                <field name="LIST">MySPList</field>
                <value name="_p0">
                <block type="logic_boolean" inputsInline="False">
                    <field name="BOOL">TRUE</field>
                    </block>
                </value>
                <value name="_p2">
                <block type="math_number">
                    <field name="NUM">123</field>
                    </block>
                </value>
                <value name="_p3">
                <block type="text_2">
                    <field name="TEXT">Hello</field>
                    </block>
                </value>
                <value name="_p4">
                <block type="text_2">
                    <field name="TEXT">World</field>
                    </block>
                </value>
            </block>
        </value>
        </block>
        """)]
public class PBMicrosoftSharepointAddEntryWithReturnValueBlock : ListBlock
{
    /// <summary>
    /// Fills Lists, takes the first list as the default, adds the row holding the dropdown, builds
    /// the column inputs for that default, and only at the end hooks the dropdown's selection
    /// event.
    /// </summary>
    public PBMicrosoftSharepointAddEntryWithReturnValueBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        //Get all datalist names that are Microsoft Sharepoint lists
        Lists = DataHelper.GetDataElementNamesOfType<Designer.DataModels.MicrosoftSharepointListElementInfo>();
        // Stays null when there is no list, so UpdateInputs below is handed no list name.
        string selectedListName = null;
        FieldDropdown listNameField;
        if (Lists == null || Lists.Length == 0)
        {
            SetIsValid(false); //Wenn keine Datalist vorhanden ist, soll der Block ungültig sein
            // An empty dropdown still gives the block a LIST field, so GetFieldValue("LIST") has a
            // field to read even when the block is invalid.
            listNameField = new FieldDropdown(Array.Empty<string>());
        }
        else
        {
            selectedListName = Lists[0];
            listNameField = new FieldDropdown(Lists, selectedListName);
        }
        AppendDummyInput()
            .AppendField(Loc("_General_InSharepointList"))
            .AppendField(listNameField, "LIST")
            .AppendField(Loc("_General_AppendEntry"));

        // With raiseEvent false, no UpdateAfterContentChange and no change event happen while the
        // constructor is still adding inputs.
        UpdateInputs(selectedListName, raiseEvent: false);

        SetColour(Constants.BlocksHueFunctions);
        // The "String" output check lets this block plug into inputs that check for "String", such
        // as ITEM on the set and remove blocks.
        SetOutput(true, "String");

        SetToolTip(Loc("SnippetsCollection_AddRowToSharepointList"));
        // Subscribing last means the dropdown setup above never reaches
        // OnListFieldSelectionChanged; only later selections rebuild the inputs.
        listNameField.Control.SelectionChanged += OnListFieldSelectionChanged;
    }

    /// <summary>
    /// Builds "data.&lt;list&gt;.appendentry({ col=value, ... })" by pairing each non-ID column
    /// with the input "_p" plus that column's position. Example: columns Title, ID, Count (Number),
    /// with Title wired to a text block giving 'Hi' and Count unwired, give "data.L.appendentry({
    /// Title='Hi', Count=0 })" plus a newline, with Order.High.
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        //Daten holen
        string listName = (string)GetFieldValue("LIST");
        // The columns are fetched again here rather than read from the inputs, so the _p pairing
        // holds only while the column order matches the one UpdateInputs used.
        Designer.DataModels.ListElementColumnInfo[] columns = DataHelper.GetListColumns(listName);

        //Aufruf generieren
        StringBuilder sb = new StringBuilder();
        sb.Append("data.").Append(listName).Append(".appendentry({ ");
        // Counts every column, ID included, so input names keep their column positions: with ID at
        // position 1 the inputs are _p0, _p2, _p3 and there is no _p1, which matches the attribute
        // example.
        int pIndex = 0;
        foreach (Designer.DataModels.ListElementColumnInfo column in columns)
        {
            if (!column.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(column.Name).Append("=");
                // Asked for at Order.Atomic because the value is placed directly after "name="
                // inside the table constructor.
                var value = Lua.ValueToCode(this, "_p" + pIndex, Order.Atomic);
                if (value != null)
                {
                    sb.Append(value);
                }
                else
                {
                    // An unconnected input still gets a default so every non-ID column appears in
                    // the call: '' for Text, 0 for Number, false for Boolean, and nil for any
                    // other data type.
                    if (column.DataType == Designer.DataModels.DataElementInfoTypes.Text)
                    {
                        // The opening quote here and the closing quote further down, with nothing
                        // between them, form the empty Lua string ''.
                        sb.Append("'");
                    }
                    if (column.DataType == Designer.DataModels.DataElementInfoTypes.Number) sb.Append("0");
                    if (column.DataType == Designer.DataModels.DataElementInfoTypes.Boolean) sb.Append("false");
                    if (column.DataType != Designer.DataModels.DataElementInfoTypes.Text
                        && column.DataType != Designer.DataModels.DataElementInfoTypes.Number
                        && column.DataType != Designer.DataModels.DataElementInfoTypes.Boolean) sb.Append("nil");
                    if (column.DataType == Designer.DataModels.DataElementInfoTypes.Text)
                    {
                        sb.Append("'");
                    }
                }
                // The separator depends on the position in the full column array. For Title, ID,
                // Count, Title at index 0 gets ", " and Count at index 2, the last index, gets
                // none.
                if (pIndex < columns.Length - 1)
                {
                    sb.Append(", ");
                }
            }
            pIndex++;
        }
        sb.AppendLine(" })");
        // The tuple pairs the code with Order.High as the precedence of this expression for the
        // block it plugs into.
        return (sb.ToString(), Order.High);
    }
    /// <summary>
    /// Replaces every input whose name starts with "_p" with one value input per non-ID column of
    /// the named list. Each new input is labelled with the column name and checked against the name
    /// of the column's data type. A name that fails IsNotNullOrWhiteSpace changes nothing and
    /// raises no event.
    /// </summary>
    protected virtual void UpdateInputs(string list, bool raiseEvent = true)
    {
        if (list.IsNotNullOrWhiteSpace())
        {
            // Removing first keeps a list switch from stacking the new column inputs after the old
            // ones. LIST and other inputs stay, because their names do not start with "_p".
            RemoveInputWhereNameStartsWith("_p");
            int pIndex = 0;
            foreach (Designer.DataModels.ListElementColumnInfo column in DataHelper.GetListColumns(list))
            {
                if (!column.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    // SetCheck gets the enum name of the data type, such as Text, Number or
                    // Boolean, so the input only accepts blocks whose output check carries that
                    // name.
                    AppendValueInput("_p" + pIndex).SetCheck(column.DataType.ToString()).AppendField(column.Name);
                }
                pIndex++;
            }

            // The constructor passes false, so only selection changes made after construction
            // refresh the block and raise PBHubListAddListItemFixCustomEventInfo.
            if (raiseEvent)
            {
                UpdateAfterContentChange();
                Events.RaiseBlockChangedCustomEvent(this, new PBHubListAddListItemFixCustomEventInfo());
            }
        }
    }

    /// <summary>
    /// Copies the selected list name into the given block's LIST field, so that block names the
    /// same list as this one.
    /// </summary>
    protected override void UpdateDynamicInputsForMarker(Block markerBlock)
    {
        string list = (string)GetFieldValue("LIST");
        markerBlock.SetFieldValue(list, "LIST");
    }

    /// <summary>
    /// Reads LIST through GetFieldValue instead of the event arguments, so the rebuild always
    /// follows the field's current value.
    /// </summary>
    private void OnListFieldSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        string list = (string)GetFieldValue("LIST");
        UpdateInputs(list);
    }
}

/// <summary>
/// Statement block that emits "data.&lt;list&gt;.removeentry(&lt;item&gt;)" for the list chosen in
/// LIST. ITEM takes a String-checked value that identifies the entry.
/// </summary>
[TypeName("pb_microsoft_sharepoint_remove_entry")]
[BlockDescription(
    description: "Removes an entry from a Microsoft SharePoint list.",
    outputType: "Statement",
    paramsInfo: "SITE:String, LISTNAME:String, ID:Any",
    details: "Only possible for MicrosoftSharepointListElementInfo",
    example: """
        <block type="pb_microsoft_sharepoint_remove_entry">
         <field name="LIST">MySPList</field>
         <value name="ITEM">
           <block type="text_2">
             <field name="TEXT">ID123</field>
           </block>
         </value>
        </block>
        """)]
public class PBMicrosoftSharepointRemoveEntryBlock : ListBlock
{
    public PBMicrosoftSharepointRemoveEntryBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        //Get all datalist names that are Microsoft Sharepoint lists
        Lists = DataHelper.GetDataElementNamesOfType<Designer.DataModels.MicrosoftSharepointListElementInfo>();

        // With no lists the block is only marked invalid; the dropdown below is still built from
        // Lists as it is.
        if (Lists == null || Lists.Length == 0)
        {
            SetIsValid(false); //Wenn keine Datalist vorhanden ist, soll der Block ungültig sein
        }

        // The labels and the LIST dropdown are attached to the ITEM value input, not to a separate
        // dummy input, so the block has a single input row.
        AppendValueInput("ITEM")
            .SetCheck("String")
            .AppendField(Loc("_General_InSharepointList"))
            .AppendFieldDropdown(Lists, "LIST")
            .AppendField(Loc("SnippetsCollection_RemoveSpecifiedRowFromSharepointList").ToLower());

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);

        SetToolTip(Loc("SnippetsCollection_RemoveSpecifiedRowFromSharepointList"));
    }
    /// <summary>
    /// Example: LIST MySPList with ITEM wired to a text block giving 'ID123' produces
    /// "data.MySPList.removeentry('ID123')" and a newline. If ValueToCode returns null, string
    /// interpolation writes nothing between the parentheses.
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        string list = (string)GetFieldValue("LIST");
        string item = Lua.ValueToCode(this, "ITEM", Order.High);
        return $"data.{list}.removeentry({item})\n";
    }
}

/// <summary>
/// Statement block that saves a base64 string as a file in a SharePoint folder through a chosen
/// Microsoft Graph connection. The folder comes from a picker dialog opened from the path icon and
/// is kept in State.
/// </summary>
[TypeName("pb_microsoft_sharepoint_save_base64_con")]
[BlockDescription(
    description: "Saves a base64-encoded byte array as a file on a SharePoint library.",
    outputType: "Statement",
    paramsInfo: "CONNECTION:Enum, FOLDER:State, FILENAME:String, BASE64:String",
    details: """<block type="pb_microsoft_sharepoint_save_base64_con"></block>""")]
public class PBMicrosoftSharePointSaveBase64WithConnectionBlock : Block
{
    /// <summary>
    /// data and state are passed on to the base, so State.Get("FOLDER") below can restore a folder
    /// picked earlier when the block is built again.
    /// </summary>
    public PBMicrosoftSharePointSaveBase64WithConnectionBlock(Workspace workspace, string typeName, string id, string data, string state)
        : base(workspace, typeName, id, data, state)
    {
        //Get all datalist names that are Microsoft graph cnnections
        IDictionary<string, string> microsoftGraphConnections = ConnectionHelper.GetMicrosoftGraphConnection();

        if (microsoftGraphConnections == null || microsoftGraphConnections.Count == 0)
        {
            SetIsValid(false); //Wenn keine Connection vorhanden ist, soll der Block ungültig sein
        }

        // The value selected here is what GenerateCode writes as the connection id and what
        // HandleMouseDoubleClick passes to GetConnectionById.
        FieldDropdown connectionField = new FieldDropdown(microsoftGraphConnections);
        AppendDummyInput()
            .AppendField(Loc("_General_ForConnection"))
            .AppendField(connectionField, "CONNECTION");
        AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_SaveBase64").ToLower())
            .AppendField(Loc("PBSendScreenControlGroupEmailBlock_Via"))
            .AppendField(Loc("FileSourceType_SharePoint"));
        // The FOLDER field starts with the folder stored in State; HandleMouseDoubleClick is the
        // only code here that changes it afterwards.
        AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_To_Folder").ToLower())
            .AppendField(CreatePathIconField())
            .AppendField(State.Get("FOLDER"), "FOLDER");
        AppendValueInput("FILENAME")
            .SetCheck("String")
            .AppendField(Loc("PBStoreScreenControlGroupInHubBlock_WitheFilename").ToLower());
        AppendValueInput("BASE64")
            .SetCheck("String")
            .AppendField(Loc("_General_Base64").ToLower());

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);

        SetToolTip(Loc("SnippetsCollection_SavesABase64StringAsBytesToTheSharePointFile_"));
    }

    /// <summary>
    /// Emits "connections.getfromid('&lt;id&gt;').savebase64tosharepoint('&lt;folder&gt;',
    /// &lt;filename&gt;, &lt;base64&gt;)" and a newline. The folder is wrapped in quotes here
    /// because it is raw field text, while filename and base64 are already Lua expressions.
    /// Example: connection c1, folder F, FILENAME giving 'a.txt' and BASE64 unwired produce
    /// "...savebase64tosharepoint('F', 'a.txt', '')".
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        string connection = (string)GetFieldValue("CONNECTION");
        string path = (string)GetFieldValue("FOLDER");
        // A null from ValueToCode becomes the empty Lua string '', so the call always has three
        // arguments.
        string filename = Lua.ValueToCode(this, "FILENAME", Order.High) ?? "''";
        string base64 = Lua.ValueToCode(this, "BASE64", Order.High) ?? "''";
        // This check comes after both inputs are generated. With no connection, the block emits a
        // Lua comment line in place of the call.
        if (connection.IsNullOrEmpty())
        {
            return "-- !!! The block lacks the connection !!!\n";
        }
        return $"connections.getfromid('{connection}').savebase64tosharepoint('{path}', {filename}, {base64})\n";
    }

    /// <summary>
    /// Hooked to MouseLeftButtonDown of the path icon, so one left click opens the dialog. Looks up
    /// the connection selected in CONNECTION, casts it to MicrosoftGraphConnectionInfo, and opens a
    /// modal SharePoint-library picker owned by the main window.
    /// </summary>
    protected void HandleMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        Designer.SelectMicrosoftGraphPathDialog diag = new Designer.SelectMicrosoftGraphPathDialog((Designer.ConnectionManager.MicrosoftGraphConnectionInfo)ConnectionHelper.GetConnectionById((string)GetFieldValue("CONNECTION")),
            Designer.Helpers.MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary, true);
        diag.Owner = Designer.MainWindow.Current;
        // ShowDialog returns a nullable bool. Only true updates the folder; false or null leaves
        // the field and State as they were.
        if (diag.ShowDialog() == true)
        {
            SetFieldValue(diag.FileIdentifier, "FOLDER");
            // Writing State as well as the field is what lets the constructor restore this folder
            // through State.Get("FOLDER") the next time the block is built.
            State.Set("FOLDER", diag.FileIdentifier);
        }
    }
    /// <summary>
    /// Hover feedback: the icon drops to half opacity while the pointer is over it, and
    /// OnPathIconMouseLeave sets it back to full.
    /// </summary>
    private void OnPathIconMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        (sender as System.Windows.Controls.Viewbox).Opacity = 0.5;
    }
    private void OnPathIconMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        (sender as System.Windows.Controls.Viewbox).Opacity = 1.0;
    }
    /// <summary>
    /// Builds the path icon at 20 by 20 from path data laid out on a 24 by 24 viewbox, so the
    /// geometry is scaled by 20/24, about 0.83. It also attaches the cursor, tooltip and mouse
    /// handlers, so clicking this icon is how the folder picker opens.
    /// </summary>
    private FieldPath CreatePathIconField()
    {
        FieldPath pathField = new FieldPath(
            data: "M21.75 23.25C22.1478 23.25 22.5287 23.0669 22.81 22.7423C23.0913 22.4177 23.25 21.9783 23.25 21.5192V6C23.25 5.54097 23.0913 5.07458 22.81 4.75C22.5287 4.42542 22.1478 4.25 21.75 4.25H15H8.25V2.48077C8.25 2.02174 8.09196 1.58151 7.81066 1.25693C7.52936 0.932348 7.14782 0.75 6.75 0.75H2.25C1.85218 0.75 1.47064 0.932348 1.18934 1.25693C0.908035 1.58151 0.75 2.02174 0.75 2.48077V11.1346V21.5192C0.75 21.9783 0.908035 22.4177 1.18934 22.7423C1.47064 23.0669 1.85218 23.25 2.25 23.25H21.75Z",
            width: 20.0,
            height: 20.0,
            viewboxWidth: 24.0,
            viewboxHeight: 24.0);

        pathField.Control.Cursor = System.Windows.Input.Cursors.Arrow;
        pathField.Control.ToolTip = "Select SharePoint folder";
        pathField.Control.MouseEnter += OnPathIconMouseEnter;
        pathField.Control.MouseLeave += OnPathIconMouseLeave;
        pathField.Control.MouseLeftButtonDown += HandleMouseDoubleClick;

        return pathField;
    }
}

/// <summary>
/// Same layout and folder handling as the base64 block, minus the BASE64 input. Its call is
/// savescreenshottosharepoint with only the folder and the filename.
/// </summary>
[TypeName("pb_microsoft_sharepoint_save_screenshot_con")]
[BlockDescription(
    description: "TBD")]
public class PBMicrosoftSharePointSaveScreenshotWithConnectionBlock : Block
{
    public PBMicrosoftSharePointSaveScreenshotWithConnectionBlock(Workspace workspace, string typeName, string id, string data, string state)
        : base(workspace, typeName, id, data, state)
    {
        //Get all datalist names that are Microsoft graph cnnections
        IDictionary<string, string> microsoftGraphConnections = ConnectionHelper.GetMicrosoftGraphConnection();

        if (microsoftGraphConnections == null || microsoftGraphConnections.Count == 0)
        {
            SetIsValid(false); //Wenn keine Connection vorhanden ist, soll der Block ungültig sein
        }

        FieldDropdown connectionField = new FieldDropdown(microsoftGraphConnections);
        AppendDummyInput()
            .AppendField(Loc("_General_ForConnection"))
            .AppendField(connectionField, "CONNECTION");
        AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_SendScreenshot").ToLower())
            .AppendField(Loc("PBSendScreenControlGroupEmailBlock_Via"))
            .AppendField(Loc("FileSourceType_SharePoint"));
        AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_To_Folder").ToLower())
            .AppendField(CreatePathIconField())
            .AppendField(State.Get("FOLDER"), "FOLDER");
        AppendValueInput("FILENAME")
            .SetCheck("String")
            .AppendField(Loc("PBStoreScreenControlGroupInHubBlock_WitheFilename").ToLower());

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);

        SetToolTip(Loc("SnippetsCollection_Send_Screenshot_To_The_Specified_OneDrive_Folder"));
    }

    /// <summary>
    /// Example: connection c1, folder F and FILENAME unwired give
    /// "connections.getfromid('c1').savescreenshottosharepoint('F', '')" and a newline.
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        string connection = (string)GetFieldValue("CONNECTION");
        string path = (string)GetFieldValue("FOLDER");
        // As in the base64 block, an unconnected filename becomes ''.
        string filename = Lua.ValueToCode(this, "FILENAME", Order.High) ?? "''";
        // As in the base64 block, a missing connection produces a Lua comment line instead of the
        // call.
        if (connection.IsNullOrEmpty())
        {
            return "-- !!! The block lacks the connection !!!\n";
        }
        return $"connections.getfromid('{connection}').savescreenshottosharepoint('{path}', {filename})\n";
    }

    /// <summary>
    /// The same single-click picker as the base64 block: on confirm, FileIdentifier goes into both
    /// the FOLDER field and State.
    /// </summary>
    protected void HandleMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        Designer.SelectMicrosoftGraphPathDialog diag = new Designer.SelectMicrosoftGraphPathDialog((Designer.ConnectionManager.MicrosoftGraphConnectionInfo)ConnectionHelper.GetConnectionById((string)GetFieldValue("CONNECTION")),
            Designer.Helpers.MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary, true);
        diag.Owner = Designer.MainWindow.Current;
        if (diag.ShowDialog() == true)
        {
            SetFieldValue(diag.FileIdentifier, "FOLDER");
            State.Set("FOLDER", diag.FileIdentifier);
        }
    }
    private void OnPathIconMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        (sender as System.Windows.Controls.Viewbox).Opacity = 0.5;
    }
    private void OnPathIconMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        (sender as System.Windows.Controls.Viewbox).Opacity = 1.0;
    }
    /// <summary>
    /// The same icon as the base64 block, 20 by 20 from a 24 by 24 viewbox, with its mouse handlers
    /// bound to this block instance.
    /// </summary>
    private FieldPath CreatePathIconField()
    {
        FieldPath pathField = new FieldPath(
            data: "M21.75 23.25C22.1478 23.25 22.5287 23.0669 22.81 22.7423C23.0913 22.4177 23.25 21.9783 23.25 21.5192V6C23.25 5.54097 23.0913 5.07458 22.81 4.75C22.5287 4.42542 22.1478 4.25 21.75 4.25H15H8.25V2.48077C8.25 2.02174 8.09196 1.58151 7.81066 1.25693C7.52936 0.932348 7.14782 0.75 6.75 0.75H2.25C1.85218 0.75 1.47064 0.932348 1.18934 1.25693C0.908035 1.58151 0.75 2.02174 0.75 2.48077V11.1346V21.5192C0.75 21.9783 0.908035 22.4177 1.18934 22.7423C1.47064 23.0669 1.85218 23.25 2.25 23.25H21.75Z",
            width: 20.0,
            height: 20.0,
            viewboxWidth: 24.0,
            viewboxHeight: 24.0);

        pathField.Control.Cursor = System.Windows.Input.Cursors.Arrow;
        pathField.Control.ToolTip = "Select SharePoint folder";
        pathField.Control.MouseEnter += OnPathIconMouseEnter;
        pathField.Control.MouseLeave += OnPathIconMouseLeave;
        pathField.Control.MouseLeftButtonDown += HandleMouseDoubleClick;

        return pathField;
    }
}

/// <summary>
/// Statement block that updates one list entry identified by ITEM. It uses the same _p numbering as
/// the add block, but only wired columns are written.
/// </summary>
[TypeName("pb_microsoft_sharepoint_set_entry")]
[BlockDescription(
    description: "Updates an entry in a Microsoft SharePoint list.",
    outputType: "Statement",
    paramsInfo: "SITE:String, LISTNAME:String, ID:Any, VALUES:List",
    details: "Only possible for MicrosoftSharepointListElementInfo",
    example: """
    <block type="pb_microsoft_sharepoint_set_entry">
        <field name="LIST">MySPList</field>
        <value name="ITEM">
        <block type="text_2">
            <field name="TEXT">ID1234</field>
            </block>
        </value>
        <value name="_p0">
        <block type="logic_boolean" inputsInline="False">
            <field name="BOOL">TRUE</field>
            </block>
        </value>
        <value name="_p2">
        <block type="math_number">
            <field name="NUM">123</field>
            </block>
        </value>
        <value name="_p3">
        <block type="text_2">
            <field name="TEXT">Hello</field>
            </block>
        </value>
        <value name="_p4">
        <block type="text_2">
            <field name="TEXT">World</field>
            </block>
        </value>
    </block>
    """)]
public class PBMicrosoftSharepointSetEntryBlock : ListBlock
{
    /// <summary>
    /// Follows the add block's constructor, except that the ITEM input carries the LIST dropdown
    /// and the block connects as a statement instead of giving an output.
    /// </summary>
    public PBMicrosoftSharepointSetEntryBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        //Get all datalist names that are Microsoft Sharepoint lists
        Lists = DataHelper.GetDataElementNamesOfType<Designer.DataModels.MicrosoftSharepointListElementInfo>();
        string selectedListName = null;
        FieldDropdown listNameField;
        if (Lists == null || Lists.Length == 0)
        {
            SetIsValid(false); //Wenn keine Datalist vorhanden ist, soll der Block ungültig sein
            listNameField = new FieldDropdown(Array.Empty<string>());
        }
        else
        {
            selectedListName = Lists[0];
            listNameField = new FieldDropdown(Lists, selectedListName);
        }

        AppendValueInput("ITEM")
            .SetCheck("String")
            .AppendField(Loc("_General_InSharepointList"))
            .AppendField(listNameField, "LIST")
            .AppendField(Loc("SnippetsCollection_SetRowByItemID").ToLower());

        UpdateInputs(selectedListName, raiseEvent: false);

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);

        SetToolTip(Loc("SnippetsCollection_SetRowByItemID"));
        listNameField.Control.SelectionChanged += OnListFieldSelectionChanged;
    }

    /// <summary>
    /// Builds "data.&lt;list&gt;.setentry(&lt;item&gt;, { col=value, ... })" from the wired columns
    /// only. Example: columns Done, ID, Amount, Title, with _p0 giving true, _p2 unwired and _p3
    /// giving 'Hi', produce "data.L.setentry('ID1', { Done=true, Title='Hi' })". With nothing wired
    /// the table is "{  }".
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        //Daten holen
        string item = Lua.ValueToCode(this, "ITEM", Order.High);
        string listName = (string)GetFieldValue("LIST");
        Designer.DataModels.ListElementColumnInfo[] columns = DataHelper.GetListColumns(listName);

        //Aufruf generieren
        StringBuilder sb = new StringBuilder();
        sb.Append("data.").Append(listName).Append(".setentry(").Append(item).Append(", { ");
        int pIndex = 0;
        // first records whether a pair has already been written, so commas fall only between
        // emitted pairs, whichever columns are skipped.
        bool first = true;
        foreach (Designer.DataModels.ListElementColumnInfo column in columns)
        {
            if (!column.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
            {
                var value = Lua.ValueToCode(this, "_p" + pIndex, Order.Atomic);
                if (value != null)
                {
                    if (!first)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(column.Name).Append("=").Append(value);
                    first = false;
                }
            }
            // Counting every column, ID included, keeps the _p names in line with the numbering
            // UpdateInputs used.
            pIndex++;
        }
        sb.AppendLine(" })");
        // Returned as plain code with no Order, because this is a statement block.
        return sb.ToString();
    }

    /// <summary>
    /// The same rebuild as the add block's UpdateInputs. ITEM survives because only inputs whose
    /// names start with "_p" are removed.
    /// </summary>
    protected virtual void UpdateInputs(string list, bool raiseEvent = true)
    {
        if (list.IsNotNullOrWhiteSpace())
        {
            RemoveInputWhereNameStartsWith("_p");
            int pIndex = 0;
            foreach (Designer.DataModels.ListElementColumnInfo column in DataHelper.GetListColumns(list))
            {
                if (!column.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    AppendValueInput("_p" + pIndex).SetCheck(column.DataType.ToString()).AppendField(column.Name);
                }
                pIndex++;
            }

            if (raiseEvent)
            {
                UpdateAfterContentChange();
                Events.RaiseBlockChangedCustomEvent(this, new PBHubListAddListItemFixCustomEventInfo());
            }
        }
    }

    protected override void UpdateDynamicInputsForMarker(Block markerBlock)
    {
        string list = (string)GetFieldValue("LIST");
        markerBlock.SetFieldValue(list, "LIST");
    }

    private void OnListFieldSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        string list = (string)GetFieldValue("LIST");
        UpdateInputs(list);
    }
}

/// <summary>
/// Statement block that sends MESSAGE with SUBJECT through the Teams data element chosen in
/// DATASOURCE.
/// </summary>
[TypeName("pb_microsoft_teams_send_message_con")]
[BlockDescription(
    description: "Send message to a Microsoft Teams channel.",
    outputType: "Statement",
    paramsInfo: "MESSAGE:String; SUBJECT:String",
    details: "Only available for MicrosoftTeamsListElementInfo",
    example: "<block type=\"pb_microsoft_teams_send_message_con\">\r\n  <field name=\"DATASOURCE\">MyTeamsData</field>\r\n  <value name=\"MESSAGE\">\r\n    <block type=\"text_2\">\r\n      <field name=\"TEXT\">Message</field>\r\n    </block>\r\n  </value>\r\n  <value name=\"SUBJECT\">\r\n    <block type=\"text_2\">\r\n      <field name=\"TEXT\">Subject</field>\r\n    </block>\r\n  </value>\r\n</block>")]
public class PBMicrosoftTeamsSendMessageWithConnectionBlock : Block
{
    public PBMicrosoftTeamsSendMessageWithConnectionBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        //Get all datalist names that are Microsoft Teams lists
        string[] microsoftTeamsLists = DataHelper.GetDataElementNamesOfType<Designer.DataModels.MicrosoftTeamsListElementInfo>();

        if (microsoftTeamsLists == null || microsoftTeamsLists.Length == 0)
        {
            SetIsValid(false); //Wenn keine Datalist vorhanden ist, soll der Block ungültig sein
        }

        // Lists Teams data element names; the selected name becomes the "data.<name>" prefix in
        // GenerateCode.
        FieldDropdown connectionField = new FieldDropdown(microsoftTeamsLists);
        AppendDummyInput()
            .AppendField(Loc("_General_InTeamsList"))
            .AppendField(connectionField, "DATASOURCE");
        AppendValueInput("MESSAGE")
            .SetCheck("String")
            .AppendField(Loc("SnippetsCollection_SendMessage").ToLower());
        AppendValueInput("SUBJECT")
            .SetCheck("String")
            .AppendField(Loc("_General_WithSubject").ToLower());

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);

        SetToolTip(Loc("SnippetsCollection_SendMessageToAMicrosoftTeamsChannel"));
    }

    /// <summary>
    /// Example: DATASOURCE MyTeamsData with text blocks giving 'Message' and 'Subject' produces
    /// "data.MyTeamsData.sendmessage('Message', 'Subject')". Only a null DATASOURCE gives the
    /// comment line; an empty name still produces a call.
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        string datasource = (string)GetFieldValue("DATASOURCE");
        string message = Lua.ValueToCode(this, "MESSAGE", Order.High);
        string subject = Lua.ValueToCode(this, "SUBJECT", Order.High);
        if (datasource == null)
        {
            return "-- !!! The block lacks the datasource !!!\n";
        }
        return $"data.{datasource}.sendmessage({message}, {subject})\n";
    }
}

/// <summary>
/// Expression form of the send block. The same call is returned with Order.High and no trailing
/// newline, so it can sit inside another block, such as a set-variable block or the reply block's
/// ITEM input.
/// </summary>
[TypeName("pb_microsoft_teams_send_message_with_return_value_con")]
[BlockDescription(
    description: "Send message to a Microsoft Teams channel.",
    outputType: "String",
    paramsInfo: "MESSAGE:String; SUBJECT:String",
    details: "Only available for MicrosoftTeamsListElementInfo",
    example: "<block type=\"pb_set_variable\">\r\n  <field name=\"VAR\">MyID</field>\r\n  <value name=\"VALUE\">\r\n    <block type=\"pb_microsoft_teams_send_message_with_return_value_con\">\r\n      <field name=\"DATASOURCE\">MyTeamsData</field>\r\n      <value name=\"MESSAGE\">\r\n        <block type=\"text_2\">\r\n          <field name=\"TEXT\">message</field>\r\n        </block>\r\n      </value>\r\n      <value name=\"SUBJECT\">\r\n        <block type=\"text_2\">\r\n          <field name=\"TEXT\">subject</field>\r\n        </block>\r\n      </value>\r\n    </block>\r\n  </value>\r\n</block>")]
public class PBMicrosoftTeamsSendMessageWithReturnValueWithConnectionBlock : Block
{
    public PBMicrosoftTeamsSendMessageWithReturnValueWithConnectionBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        //Get all datalist names that are Microsoft Teams channel lists
        string[] microsoftTeamsLists = DataHelper.GetDataElementNamesOfType<Designer.DataModels.MicrosoftTeamsListElementInfo>();

        if (microsoftTeamsLists == null || microsoftTeamsLists.Length == 0)
        {
            SetIsValid(false); //Wenn keine Datalist vorhanden ist, soll der Block ungültig sein
        }

        FieldDropdown connectionField = new FieldDropdown(microsoftTeamsLists);
        AppendDummyInput()
            .AppendField(Loc("_General_InTeamsList"))
            .AppendField(connectionField, "DATASOURCE");
        AppendValueInput("MESSAGE")
            .SetCheck("String")
            .AppendField(Loc("SnippetsCollection_SendMessage").ToLower());
        AppendValueInput("SUBJECT")
            .SetCheck("String")
            .AppendField(Loc("_General_WithSubject").ToLower());

        SetColour(Constants.BlocksHueFunctions);
        SetOutput(true, "String");

        SetToolTip(Loc("SnippetsCollection_SendMessageToAMicrosoftTeamsChannel"));
    }

    public override CodeInfo GenerateCode()
    {
        string datasource = (string)GetFieldValue("DATASOURCE");
        string message = Lua.ValueToCode(this, "MESSAGE", Order.High);
        string subject = Lua.ValueToCode(this, "SUBJECT", Order.High);
        if (datasource == null)
        {
            return "-- !!! The block lacks the datasource !!!\n";
        }
        // The tuple marks the call with Order.High so that an enclosing block can place it as an
        // expression.
        return ($"data.{datasource}.sendmessage({message}, {subject})", Order.High);
    }
}

/// <summary>
/// Statement block that replies to a Teams message. ITEM identifies the message, for example the
/// value returned by the return-value send block, as in the attribute example.
/// </summary>
[TypeName("pb_microsoft_teams_send_reply_con")]
[BlockDescription(
    description: "Send reply to a Microsoft Teams message.",
    outputType: "Statement",
    paramsInfo: "REPLY:String; ITEM:String",
    details: "Only available for MicrosoftTeamsListElementInfo",
    example: "<block type=\"pb_microsoft_teams_send_reply_con\">\r\n  <field name=\"DATASOURCE\">MyTeamsData</field>\r\n  <value name=\"REPLY\">\r\n    <block type=\"text_2\">\r\n      <field name=\"TEXT\">Reply</field>\r\n    </block>\r\n  </value>\r\n  <value name=\"ITEM\">\r\n    <block type=\"pb_microsoft_teams_send_message_with_return_value_con\">\r\n      <field name=\"DATASOURCE\">MyTeamsData</field>\r\n      <value name=\"MESSAGE\">\r\n        <block type=\"text_2\">\r\n          <field name=\"TEXT\">message</field>\r\n        </block>\r\n      </value>\r\n      <value name=\"SUBJECT\">\r\n        <block type=\"text_2\">\r\n          <field name=\"TEXT\">subject</field>\r\n        </block>\r\n      </value>\r\n    </block>\r\n  </value>\r\n</block>")]
public class PBMicrosoftTeamsSendReplyWithConnectionBlock : Block
{
    public PBMicrosoftTeamsSendReplyWithConnectionBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        //Get all datalist names that are Microsoft Teams channel lists
        string[] microsoftTeamsLists = DataHelper.GetDataElementNamesOfType<Designer.DataModels.MicrosoftTeamsListElementInfo>();

        if (microsoftTeamsLists == null || microsoftTeamsLists.Length == 0)
        {
            SetIsValid(false); //Wenn keine Datalist vorhanden ist, soll der Block ungültig sein
        }

        FieldDropdown connectionField = new FieldDropdown(microsoftTeamsLists);
        AppendDummyInput()
            .AppendField(Loc("_General_InTeamsList"))
            .AppendField(connectionField, "DATASOURCE");
        AppendValueInput("REPLY")
            .SetCheck("String")
            .AppendField(Loc("SnippetsCollection_SendReply").ToLower());
        AppendValueInput("ITEM")
            .SetCheck("String")
            .AppendField(Loc("SnippetsCollection_ToMessage").ToLower());

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);

        SetToolTip(Loc("SnippetsCollection_SendReplyToAMicrosoftTeamsMessage"));
    }

    /// <summary>
    /// The arguments go out item first and reply second, the reverse of the input order on the
    /// block. Example: "data.MyTeamsData.sendreply(&lt;item&gt;, 'Reply')" and a newline.
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        string item = Lua.ValueToCode(this, "ITEM", Order.High);
        string datasource = (string)GetFieldValue("DATASOURCE");
        string reply = Lua.ValueToCode(this, "REPLY", Order.High);
        if (datasource == null)
        {
            return "-- !!! The block lacks the datasource !!!\n";
        }
        return $"data.{datasource}.sendreply({item}, {reply})\n";
    }
}
