/*
 * A statement block that emits a Lua call saving a screenshot of a screen's control to a
 * SharePoint folder over a Microsoft Graph connection. The constructor takes the screen and
 * control names from data, then builds a connection dropdown, a folder field and inputs for the
 * file name, width and height. GenerateCode reads those fields and inputs back by their keys.
 * Pressing the path icon opens a folder dialog. The chosen folder is written to both the field and
 * State, and the constructor reads State to set the field's initial text.
 */
using static Obdenix.BuildingBlocks.Blockx;
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer;
using Obdenix.ExtensionKit;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_send_screen_video_control_sharepoint")]
    [BlockDescription("TBD")]
    public class PBSendScreenVideoControlMicrosoftSharePointBlock : Block
    {
        /// <summary>
        /// Both are filled only when data splits on '~' into exactly two parts. "Main~Video1" gives
        /// Main and Video1, while "a~b~c" or empty data leaves both null.
        /// </summary>
        private string _screen;
        private string _controlName;

        public PBSendScreenVideoControlMicrosoftSharePointBlock(Workspace workspace, string typeName, string id, [JsonOptional] string data, [JsonOptional] string state)
            : base(workspace, typeName, id, data, state)
        {
          

            if (!string.IsNullOrEmpty(data))
            {
                var v = data.Split('~');
                if (v.Length == 2)
                {
                    _screen = v[0];
                    _controlName = v[1];
                }
            }

            // With no Graph connections, the block is marked invalid but is still built with a
            // dropdown made from the empty or null list.
            var connections = ConnectionHelper.GetMicrosoftGraphConnection();
            if (connections == null || connections.Count == 0)
            {
                SetIsValid(false);
            }

            // The key CONNECTION is read by GenerateCode and by the dialog handler.
            FieldDropdown connField = new FieldDropdown(connections);

            AppendDummyInput()
                .AppendField(Loc("_General_ForConnection"))
                .AppendField(connField, "CONNECTION");

            // The control name is a fixed label taken at construction.
            AppendDummyInput()
                .AppendField(Loc("PBSendScreenControlGroupEmailBlock_SendScreenshotOf"))
                .AppendField(_controlName)
                .AppendField(Loc("PBSendScreenControlGroupEmailBlock_Via"))
                .AppendField(Loc("FileSourceType_SharePoint"));


            // The folder field starts from the value held in State under FOLDER.
            AppendDummyInput()
                    .AppendField(Loc("SnippetsCollection_To_Folder").ToLower())
                    .AppendField(CreatePathIconField())
                    .AppendField(State.Get("FOLDER"), "FOLDER");

            AppendValueInput("FILENAME")
                .SetCheck(new[] { "String" })
                .AppendField(Loc("PBStoreScreenControlGroupInHubBlock_WitheFilename"));

            AppendValueInput("WIDTH")
                .SetCheck(new[] { "Number" })
                .AppendField(Loc("_General_Resolution_Width").ToLower());

            AppendValueInput("HEIGHT")
                .SetCheck(new[] { "Number" })
                .AppendField(Loc("_General_Resolution_Height").ToLower());

            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("SnippetsCollection_Send_Screenshot_To_The_Specified_OneDrive_Folder"));
        }

        public override CodeInfo? GenerateCode()
        {
            string conn = (string)GetFieldValue("CONNECTION");
            string folder = (string)GetFieldValue("FOLDER");
            string fileName = Lua.ValueToCode(this, "FILENAME", Order.None) ?? "''";
            string width = Lua.ValueToCode(this, "WIDTH", Order.None) ?? "''";
            string height = Lua.ValueToCode(this, "HEIGHT", Order.None) ?? "''";

            // An empty connection yields a Lua comment line instead of the call.
            if (conn.IsNullOrEmpty())
            {
                return "-- !!! The block lacks the connection !!!\n";
            }

            return $"screens['{_screen}'].{_controlName}.savescreenshottosharepoint('{conn}', '{folder}', {fileName}, {width}, {height})\n";
        }


        /// <summary>
        /// Wired to MouseLeftButtonDown on the icon, so it runs on each left press. It looks up the
        /// connection chosen in the dropdown, casts it to MicrosoftGraphConnectionInfo, and shows a
        /// modal SharePoint library dialog. Field and State change only when the dialog returns
        /// true.
        /// </summary>
        protected void HandleMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectMicrosoftGraphPathDialog dialog = new SelectMicrosoftGraphPathDialog((MicrosoftGraphConnectionInfo)ConnectionHelper.GetConnectionById((string)GetFieldValue("CONNECTION")), Designer.Helpers.MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary, true)
            {
                Owner = MainWindow.Current
            };
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                SetFieldValue(dialog.FileIdentifier, "FOLDER");
                State.Set("FOLDER", dialog.FileIdentifier);
            }
        }

        /// <summary>
        /// Dims the icon while the mouse is over it. The cast assumes the sender is the Viewbox
        /// used as the field's control.
        /// </summary>
        private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 0.5;
        }

        private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 1;
        }


        /// <summary>
        /// Builds the clickable icon field from a fixed geometry string and size arguments, then
        /// hooks the hover and press handlers to its control.
        /// </summary>
        private FieldPath CreatePathIconField()
        {
            var pathField = new FieldPath(
                "M21.75 23.25C22.1478 23.25 22.5287 23.0669 22.81 22.7423C23.0913 22.4177 23.25 21.9783 23.25 21.5192V6C23.25 5.54097 23.0913 5.07458 22.81 4.75C22.5287 4.42542 22.1478 4.25 21.75 4.25H15H8.25V2.48077C8.25 2.02174 8.09196 1.58151 7.81066 1.25693C7.52936 0.932348 7.14782 0.75 6.75 0.75H2.25C1.85218 0.75 1.47064 0.932348 1.18934 1.25693C0.908035 1.58151 0.75 2.02174 0.75 2.48077V11.1346V21.5192C0.75 21.9783 0.908035 22.4177 1.18934 22.7423C1.47064 23.0669 1.85218 23.25 2.25 23.25H21.75Z",
                20, 20, 24, 24);

            string tooltip = "Select SharePoint folder";
            var handler = new MouseButtonEventHandler(HandleMouseDoubleClick);

            pathField.Control.Cursor = Cursors.Arrow;
            pathField.Control.ToolTip = tooltip;
            pathField.Control.MouseEnter += OnPathIconMouseEnter;
            pathField.Control.MouseLeave += OnPathIconMouseLeave;
            pathField.Control.MouseLeftButtonDown += handler;

            return pathField;
        }
    }
}
