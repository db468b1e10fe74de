/*
 * Defines a statement block that emits a Lua call storing a screenshot of a screen's control group
 * in the hub under a chosen folder and file name. The constructor reads the screen name from data,
 * fills the GROUP dropdown from that screen's groups, and fills FOLDER from the block's State. The
 * folder icon opens a hub resource dialog seeded with the stored folder. A confirmed choice is
 * written to both the field and State, and GenerateCode turns GROUP, FOLDER and the FILENAME input
 * into one call.
 */
namespace Obdenix.BuildingBlocks
{
    using Obdenix.Designer;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;

    [TypeName("pb_store_screen_control_group_in_hub", new string[] { })]
    [BlockDescription("—",
        "Statement",
        "FILENAME:dynamic; FOLDER:State; GROUP:Enum")]
    class PBStoreScreenControlGroupInHubBlock : Block
    {
        // Screen name from the block's data; used in the label, in the generated screens['...']
        // path and in validation.
        private string _screen;

        public PBStoreScreenControlGroupInHubBlock(Workspace workspace, string typeName, string id, string data, string state)
            : base(workspace, typeName, id, data, state)
        {
            _screen = data;

            string[] screenGroups = ScreenHelper.GetScreenGroups(_screen);
            string screenGroup = null;
            FieldDropdown groupFieldDropdown = null;
            // With no groups the block is marked invalid and given an empty dropdown; otherwise
            // the first group is preselected.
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

            IDictionary<string, string> connections = ConnectionHelper.GetMailConnections();
            connections.Add("Obdenix", "");
            var connFieldDropdown = new FieldDropdown(connections);

            AppendDummyInput()
                .AppendField(Loc("PBStoreScreenControlGroupInHubBlock_StoreScreenshotOf"))
                .AppendField(groupFieldDropdown, "GROUP")
                .AppendField(Loc("_General_In"))
                .AppendField(_screen);

            // The FOLDER text is seeded from State, so a folder chosen before shows again when the
            // block is rebuilt.
            AppendDummyInput()
                .AppendField(Loc("PBStoreScreenControlGroupInHubBlock_ToFfolder"))
                .AppendField(CreatePathIconField())
                .AppendField(State.Get("FOLDER"), "FOLDER");

            AppendValueInput("FILENAME")
                .SetCheck("String")
                .AppendField(Loc("PBStoreScreenControlGroupInHubBlock_WitheFilename"));
            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);
        }

        public override CodeInfo GenerateCode()
        {
            string screenGroup = GetFieldValue<string>("GROUP");
            // A null folder becomes an empty string, and an unconnected FILENAME becomes the empty
            // Lua string literal.
            string path = GetFieldValue<string>("FOLDER") ?? string.Empty;
            string filename = Blockx.Lua.ValueToCode(this, "FILENAME", Order.None) ?? "''";

            // Example: screen "Main", group "G1", folder "shots" and FILENAME code 'a.png' give
            // screens['Main'].groups['G1'].storeinhub('shots', 'a.png').
            return $"screens['{_screen}'].groups['{screenGroup}'].storeinhub('{path}', {filename})\n";
        }

        // Checks the currently selected group against the screen through ValidationHelper, so a
        // group that is no longer valid marks the block invalid.
        protected override bool ValidateCore()
        {
            string screenGroup = GetFieldValue<string>("GROUP");
            return ValidationHelper.IsScreenGroupValid(_screen, screenGroup);
        }

        // Opens the hub resource dialog starting at the folder kept in State. On OK, the chosen
        // resource's full path, or an empty string when none was returned, replaces both the field
        // and State.
        protected void HandleMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dlgOpenPath = new Obdenix.Designer.ObdenixHubResourceDialog(true, false, null, true)
            {
                Owner = MainWindow.Current,
                Folder = this.State.Get("FOLDER")
            };

            if (dlgOpenPath.ShowDialog() == true)
            {
                var result = dlgOpenPath.Resource?.FullPath ?? string.Empty;

                this.SetFieldValue(result, "FOLDER");
                this.State.Set("FOLDER", result);
            }
        }

        // Halves the icon's opacity while the pointer is over it; the leave handler restores full
        // opacity.
        private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Viewbox).Opacity = 0.5;
        }

        private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Viewbox).Opacity = 1.0;
        }

        // Builds the folder icon with an arrow cursor and a localized tooltip, wires the hover
        // dimming, and opens the hub dialog on a left-button press.
        private FieldPath CreatePathIconField()
        {
            var fieldIcon = new FieldPath("M21.75 23.25C22.1478 23.25 22.5287 23.0669 22.81 22.7423C23.0913 22.4177 23.25 21.9783 23.25 21.5192V6C23.25 5.54097 23.0913 5.07458 22.81 4.75C22.5287 4.42542 22.1478 4.25 21.75 4.25H15H8.25V2.48077C8.25 2.02174 8.09196 1.58151 7.81066 1.25693C7.52936 0.932348 7.14782 0.75 6.75 0.75H2.25C1.85218 0.75 1.47064 0.932348 1.18934 1.25693C0.908035 1.58151 0.75 2.02174 0.75 2.48077V11.1346V21.5192C0.75 21.9783 0.908035 22.4177 1.18934 22.7423C1.47064 23.0669 1.85218 23.25 2.25 23.25H21.75Z", 20, 20, 24, 24);
            var tooltip = ResourcesHelper.GetValue("_General_SelectObdenixHubPath");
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
