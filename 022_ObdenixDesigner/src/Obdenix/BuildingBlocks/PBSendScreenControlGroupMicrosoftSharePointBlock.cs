/*
 * Defines a statement block that emits one Lua line saving a screenshot of a control group on a
 * screen to a SharePoint library folder through a Microsoft Graph connection. The constructor
 * reads the screen name from data, fills the GROUP and CONNECTION dropdowns, and fills FOLDER from
 * the block's State. The folder icon opens a Graph path picker limited to SharePoint libraries,
 * which stores its result in both the FOLDER field and State. GenerateCode combines GROUP,
 * CONNECTION, FOLDER and the FILENAME input into a single call.
 */
namespace Obdenix.BuildingBlocks
{
    using Obdenix.Designer;
    using Obdenix.Designer.ConnectionManager;
    using Obdenix.Designer.Helpers;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;

    [TypeName("pb_send_screen_control_group_sharepoint", new string[] { })]
    [BlockDescription("TBD")]
    public class PBSendScreenControlGroupMicrosoftSharePointBlock : Block
    {
        // Screen name from the block's data, used both as a label and as the key in the generated
        // screens['...'] lookup.
        private string _screen;

        public PBSendScreenControlGroupMicrosoftSharePointBlock(
            Workspace workspace,
            string typeName,
            string id,
            string data,
            string state) : base(workspace, typeName, id, data, state)
        {
            _screen = data;
            string[] screenGroups = ScreenHelper.GetScreenGroups(_screen);
            string screenGroup = null;
            FieldDropdown groupFieldDropdown = null;
            // A screen with no groups makes the block invalid and leaves GROUP with an empty
            // dropdown; otherwise the first group in the returned order is preselected.
            if (screenGroups == null || screenGroups.Length == 0)
            {
                SetIsValid(false);
                groupFieldDropdown = new FieldDropdown(new string[] { });
            }
            else
            {
                screenGroup = screenGroups[0];
                groupFieldDropdown = new FieldDropdown(screenGroups, screenGroup);
            }


            IDictionary<string, string> connections = ConnectionHelper.GetMicrosoftGraphConnection();
            // An empty or missing Graph connection list marks the block invalid but does not stop
            // the block from being built.
            if (connections == null || connections.Count == 0)
            {
                SetIsValid(false);
            }

            var connFieldDropdown = new FieldDropdown(connections);

            AppendDummyInput().AppendField(Loc("_General_ForConnection")).AppendField(connFieldDropdown, "CONNECTION");
            AppendDummyInput()
                .AppendField(Loc("PBSendScreenControlGroupEmailBlock_SendScreenshotOf"))
                .AppendField(groupFieldDropdown, "GROUP")
                .AppendField(Loc("_General_In"))
                .AppendField(_screen)
                .AppendField(Loc("PBSendScreenControlGroupEmailBlock_Via"))
                .AppendField(Loc("FileSourceType_SharePoint"));
            // FOLDER is a text field seeded from State, so the folder picked last time is shown
            // again after the block is rebuilt.
            AppendDummyInput()
                .AppendField(Loc("SnippetsCollection_To_Folder").ToLower())
                .AppendField(CreatePathIconField())
                .AppendField(State.Get("FOLDER"), "FOLDER");
            // FILENAME is a value input that accepts only String blocks; its generated code is
            // used as a Lua expression, not as raw text.
            AppendValueInput("FILENAME").SetCheck("String").AppendField(Loc("PBStoreScreenControlGroupInHubBlock_WitheFilename")); ;

            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);

            SetToolTip(Loc("SnippetsCollection_Send_Screenshot_To_The_Specified_OneDrive_Folder"));
        }

        public override CodeInfo GenerateCode()
        {
            string screenGroup = GetFieldValue<string>("GROUP");
            string connection = GetFieldValue<string>("CONNECTION");
            string path = GetFieldValue<string>("FOLDER");

            // If nothing is connected to FILENAME, the empty Lua string literal is used instead.
            string filename = Blockx.Lua.ValueToCode(this, "FILENAME", Order.None) ?? "''";

            // An empty connection produces a Lua comment line in place of the call, marking the
            // block in the script without calling anything.
            if (connection.IsNullOrEmpty())
            {
                return "-- !!! The block lacks the connection !!!\n";
            }

            // Example: screen "Main", group "G1", connection "c1", folder "lib/Pics" and FILENAME
            // code 'a.png' give screens['Main'].groups['G1'].savescreenshottosharepoint('c1',
            // 'lib/Pics', 'a.png').
            return $"screens['{_screen}'].groups['{screenGroup}'].savescreenshottosharepoint('{connection}', '{path}', {filename})\n";
        }

        // Opens the Graph path picker for the connection currently chosen in CONNECTION, using the
        // SharePoint library source type. A confirmed choice is written to the field and to State,
        // so both stay the same.
        protected void HandleMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dlgOpenPath = new SelectMicrosoftGraphPathDialog(
                (MicrosoftGraphConnectionInfo)ConnectionHelper.GetConnectionById(GetFieldValue<string>("CONNECTION")),
                MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary, true)
            {
                Owner = MainWindow.Current
            };

            if (dlgOpenPath.ShowDialog() == true)
            {
                this.SetFieldValue(dlgOpenPath.FileIdentifier, "FOLDER");
                this.State.Set("FOLDER", dlgOpenPath.FileIdentifier);
            }
        }

        // Dims the icon to half opacity while hovered; the leave handler sets it back to full.
        private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Viewbox).Opacity = 0.5;
        }

        private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Viewbox).Opacity = 1.0;
        }

        // Creates the clickable folder icon with an arrow cursor, a tooltip, hover dimming and a
        // left-button handler that opens the folder picker.
        private FieldPath CreatePathIconField()
        {
            var fieldIcon = new FieldPath("M21.75 23.25C22.1478 23.25 22.5287 23.0669 22.81 22.7423C23.0913 22.4177 23.25 21.9783 23.25 21.5192V6C23.25 5.54097 23.0913 5.07458 22.81 4.75C22.5287 4.42542 22.1478 4.25 21.75 4.25H15H8.25V2.48077C8.25 2.02174 8.09196 1.58151 7.81066 1.25693C7.52936 0.932348 7.14782 0.75 6.75 0.75H2.25C1.85218 0.75 1.47064 0.932348 1.18934 1.25693C0.908035 1.58151 0.75 2.02174 0.75 2.48077V11.1346V21.5192C0.75 21.9783 0.908035 22.4177 1.18934 22.7423C1.47064 23.0669 1.85218 23.25 2.25 23.25H21.75Z", 20, 20, 24, 24);
            var tooltip = "Select SharePoint folder";
            var handleMouseDblClick = new MouseButtonEventHandler(HandleMouseDoubleClick);

            fieldIcon.Control.Cursor = System.Windows.Input.Cursors.Arrow;
            fieldIcon.Control.ToolTip = tooltip;
            fieldIcon.Control.MouseEnter += OnPathIconMouseEnter;
            fieldIcon.Control.MouseLeave += OnPathIconMouseLeave;
            fieldIcon.Control.MouseLeftButtonDown += handleMouseDblClick;

            return fieldIcon;
        }
    }
}
