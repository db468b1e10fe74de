/*
 * Builds a statement block that calls a fixed method, such as Hide in its sample, on a control
 * group of a fixed screen. The constructor reads the screen and the method from the block data
 * once and keeps them in fields. Only the group is picked, from a dropdown filled by ScreenHelper.
 * GenerateCode joins the three into one Lua call line, and ValidateCore checks that the selected
 * group still exists on the screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_screen_control_group_show_hide_method")]
    [BlockDescription(
        Description = "—",
        Outputs = "Statement",
        Block_I = "GROUP:Enum",
        Xml = "<block type=\"pb_get_screen_control_group_show_hide_method\" data=\"Assembly~Hide\">" +
                   "<field name=\"GROUP\">Group1</field>" +
                   "<next>" +
                            "<block type=\"pb_set_listitem_number_column_index\" data=\"False~True\">" +
                              "<field name=\"LIST\">CurrentAssembly</field>" +
                              "<field name=\"COLUMN\">CurrentStep</field>" +
                              "<value name=\"INDEX\">" +
                                "<block type=\"math_number\">" +
                                  "<field name=\"NUM\">0</field>" +
                                "</block></value></block></next></block>")]
    class PBGetScreenControlGroupShowHideMethodBlock : Block
    {
        /// <summary>
        /// Screen and method are fixed for each block instance and are shown as plain labels, not
        /// as editable fields.
        /// </summary>
        private string _screen;
        private string _method;
        public PBGetScreenControlGroupShowHideMethodBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            // In the sample data "Assembly~Hide", scr is Assembly and blockmethod is Hide.
            var (scr, blockmethod) = DataHelper.SplitData<string, string>(data);
            _screen = scr;
            _method = blockmethod;

            var groups = ScreenHelper.GetScreenGroups(_screen);

            string group = null;
            FieldDropdown dropdown = null;

            // A screen without groups marks the block invalid at once and gives it an empty
            // dropdown, so the block still renders.
            if (groups == null || groups.Length == 0)
            {
                SetIsValid(false);
                dropdown = new(System.Array.Empty<string>());
            }
            else
            {
                // Otherwise the first group is preselected.
                group = groups[0];
                dropdown = new FieldDropdown(groups, group);
            }

            AppendDummyInput()
                .AppendField(Loc("_General_Run"))
                .AppendField(_method)
                .AppendField(Loc("_General_Of"))
                .AppendField(dropdown, "GROUP")
                .AppendField(Loc("_General_In"))
                .AppendField(_screen);

            #region Initialize UI

            // Color, Connections
            SetColour(Constants.BlocksHueControls); //Control standard color
            // Previous and next connections make this a chainable statement, as the sample shows
            // by chaining a list-setting block after it.
            SetPreviousStatement(true);
            SetNextStatement(true);

            #endregion
        }
        public override CodeInfo GenerateCode()
        {
            string group = (string)GetFieldValue("GROUP");
            // The method is lower-cased for Lua and the line ends with a newline. The sample gives
            // screens['Assembly'].groups['Group1'].hide() followed by a newline.
            return $"screens['{_screen}'].groups['{group}'].{_method.ToLowerInvariant()}()\n";
        }

        protected override bool ValidateCore()
        {
            string group = (string)GetFieldValue("GROUP");
            return ValidationHelper.IsScreenGroupValid(_screen, group);
        }
    }
}
