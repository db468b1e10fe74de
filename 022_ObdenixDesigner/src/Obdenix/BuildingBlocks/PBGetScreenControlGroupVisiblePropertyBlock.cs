/*
 * Builds a Boolean value block that reads the visible flag of a control group on a fixed screen.
 * The screen comes from the block data once. The group comes from a dropdown filled with that
 * screen's groups, and GenerateCode and ValidateCore both use the selected group.
 */
using System;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_screen_control_group_visible_property")]
    [BlockDescription(
        Description = "—",
        Outputs = "Boolean",
        Block_I = "Boolean:Enum; GROUP:Enum",
        Xml = "<block type=\"pb_get_screen_control_group_visible_property\" data=\"Screen1\">" +
                   "<field name=\"GROUP\">Group2</field>" +
              "</block>")]
    class PBGetScreenControlGroupVisiblePropertyBlock : Block
    {
        private string _screen;
        public PBGetScreenControlGroupVisiblePropertyBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            // The data holds a single part, the screen name; the sample uses Screen1.
            _screen = DataHelper.SplitData<string>(data);

            var groups = ScreenHelper.GetScreenGroups(_screen);

            string group = null;
            FieldDropdown dropdown = null;

            // With no groups, the block is marked invalid and gets an empty dropdown. Otherwise
            // the first group is preselected.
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
                .AppendField(Loc("_General_Get_1"))
                .AppendField(Loc("LM_IsVisible"))
                .AppendField(Loc("_General_Of"))
                .AppendField(dropdown, "GROUP")
                .AppendField(Loc("_General_In"))
                .AppendField(_screen);

            #region Initialize UI

            // Color, Connections
            SetColour(Constants.BlocksHueControls); //Control standard color
            SetOutput(true, "Boolean");

            #endregion
        }
        public override CodeInfo GenerateCode()
        {
            string group = (string)GetFieldValue("GROUP");
            // With the sample's Screen1 and Group2, this yields
            // screens['Screen1'].groups['Group2'].visible as an expression, not as a statement
            // line.
            return ($"screens['{_screen}'].groups['{group}'].visible", 0);
        }
        protected override bool ValidateCore()
        {
            string group = (string)GetFieldValue("GROUP");
            // Validation fails once the chosen group is no longer known for the screen.
            return ValidationHelper.IsScreenGroupValid(_screen, group);
        }
    }
}
