/*
 * A statement block that emits a Lua storeinhub call, saving a screenshot of a screen's control to
 * a hub folder. It needs no connection. The constructor parses the screen and control names from
 * data and builds the folder field from State, along with the file name, width and height inputs.
 * Pressing the path icon opens the hub resource dialog, and the chosen path is stored in both the
 * FOLDER field and State.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System.Windows;
using Obdenix.Designer;
using System.Windows.Input;
using Obdenix.ExtensionKit;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using System.Windows.Threading;
using static Obdenix.Designer.UI.DesignerTemplates.PackageThemeService;
using Obdenix.Designer.UI.DesignerTemplates;
using System;

namespace Obdenix.BuildingBlocks {
    [TypeName("pb_store_screen_video_control_in_hub")]
    [BlockDescription("—", "Statement", "FILENAME:dynamic; FOLDER:State; GROUP:Enum")]
    class PBStoreScreenVideoControlInHubBlock : Block {

        /// <summary>
        /// Both are set only when data splits on '~' into exactly two parts. Otherwise they stay
        /// null and appear as empty text in the label and the Lua output.
        /// </summary>
        string _screen;
        string _controlName;


        public PBStoreScreenVideoControlInHubBlock(Workspace workspace, string typeName, string id, [JsonOptional] string data, [JsonOptional] string state)
         : base(workspace, typeName, id, data, state) {

            if (!string.IsNullOrEmpty(data)) {
                var v = data.Split('~');
                if (v.Length == 2) {
                    _screen = v[0];
                    _controlName = v[1];
                }
            }

            AppendDummyInput()
                .AppendField(Loc("PBSendScreenControlGroupEmailBlock_SendScreenshotOf"))
                .AppendField(_controlName);

            // The initial folder text comes from State, so a folder picked earlier is shown again.
            AppendDummyInput()
                   .AppendField(Loc("PBStoreScreenControlGroupInHubBlock_ToFfolder"))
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
        }

        public override CodeInfo? GenerateCode() {
            string folder = (string)(GetFieldValue("FOLDER") ?? string.Empty);
            string fileName = Lua.ValueToCode(this, "FILENAME", Order.None) ?? "''";
            string width = Lua.ValueToCode(this, "WIDTH", Order.None) ?? "''";
            string height = Lua.ValueToCode(this, "HEIGHT", Order.None) ?? "''";
            return $"screens['{_screen}'].{_controlName}.storeinhub('{folder}', {fileName}, {width}, {height})\n";
        }


      
    

        /// <summary>
        /// Attached to MouseLeftButtonDown on the icon. The dialog opens with the folder currently
        /// held in State. After a true result, the resource's FullPath, or an empty string when
        /// there is no resource, replaces both field and State.
        /// </summary>
        protected void HandleMouseDoubleClick(object sender, MouseButtonEventArgs e) {

            var dlg = new ObdenixHubResourceDialog(true, false, null, true) {
                Owner = MainWindow.Current,
                Folder = this.State.Get("FOLDER")
            };

            if (dlg.ShowDialog() == true) {

                string path = dlg.Resource?.FullPath ?? string.Empty;
                this.SetFieldValue(path, "FOLDER");
                this.State.Set("FOLDER", path);
            }
        }
        /// <summary>
        /// Dims the icon on hover. The cast expects the sender to be a Viewbox.
        /// </summary>
        private void OnPathIconMouseEnter(object sender, MouseEventArgs e) {
            (sender as Viewbox).Opacity = 0.5;
        }

        private void OnPathIconMouseLeave(object sender, MouseEventArgs e) {
            (sender as Viewbox).Opacity = 1;
        }


        /// <summary>
        /// Builds the icon field from fixed geometry with a localized tooltip, and wires the hover
        /// and press handlers to its control.
        /// </summary>
        private FieldPath CreatePathIconField() {
            var pathField = new FieldPath(
                "M21.75 23.25C22.1478 23.25 22.5287 23.0669 22.81 22.7423C23.0913 22.4177 23.25 21.9783 23.25 21.5192V6C23.25 5.54097 23.0913 5.07458 22.81 4.75C22.5287 4.42542 22.1478 4.25 21.75 4.25H15H8.25V2.48077C8.25 2.02174 8.09196 1.58151 7.81066 1.25693C7.52936 0.932348 7.14782 0.75 6.75 0.75H2.25C1.85218 0.75 1.47064 0.932348 1.18934 1.25693C0.908035 1.58151 0.75 2.02174 0.75 2.48077V11.1346V21.5192C0.75 21.9783 0.908035 22.4177 1.18934 22.7423C1.47064 23.0669 1.85218 23.25 2.25 23.25H21.75Z",
                20, 20, 24, 24);

            string tooltip = ResourcesHelper.GetValue("_General_SelectObdenixHubPath");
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
