/*
 * Builds a statement block that prints a chosen control group of a fixed screen. The whole block
 * data is the screen name. The group dropdown is filled from ScreenHelper, and GenerateCode and
 * ValidateCore both use the selected group.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_print_screen_control_group")]
    [BlockDescription(
        Description = "—",
        Outputs = "Statement",
        Block_I = "GROUP:Enum",
        Xml = "<block type=\"pb_print_screen_control_group\" data=\"Screen1\">" +
                 "<field name=\"GROUP\">Group2</field>" +
              "</block>")]
    class PBPrintScreenControlGroupBlock : Block
    {
        private string _screen;
        public PBPrintScreenControlGroupBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            // The data is used whole as the screen name, without splitting.
            _screen = data;

            var groups = ScreenHelper.GetScreenGroups(_screen);

            string group = null;
            FieldDropdown dropdown = null;

            // With no groups, the block is invalid and has an empty dropdown. Otherwise the first
            // group is preselected.
            if (groups == null || groups.Length == 0)
            {
                SetIsValid(false);
                dropdown = new(System.Array.Empty<string>());
            }
            else
            {
                group = groups[0];
                dropdown = new FieldDropdown(groups, group);
            }

            AppendDummyInput()
                .AppendField(Loc("_General_Print"))
                .AppendField(dropdown, "GROUP")
                .AppendField(Loc("_General_In"))
                .AppendField(_screen)
                .AppendField(Loc("PBPrintScreenControlGroupBlock_OnDefaultPrinter"));

            #region Initialize UI

            // Color, Connections
            SetColour(Constants.BlocksHueControls); //Control standard color
            // Statement connections let the print call chain with other statements.
            SetPreviousStatement(true);
            SetNextStatement(true);

            #endregion
        }

        public override CodeInfo GenerateCode()
        {
            string group = (string)GetFieldValue("GROUP");
            // The sample's Screen1 and Group2 give screens['Screen1'].groups['Group2'].print()
            // followed by a newline.
            return $"screens['{_screen}'].groups['{group}'].print()\n";
        }
        protected override bool ValidateCore()
        {
            string group = (string)GetFieldValue("GROUP");
            // Validation fails when the group no longer exists on the screen.
            return ValidationHelper.IsScreenGroupValid(_screen, group);
        }
    }
}
