/*
 * Builds a String value block that turns a screenshot of a chosen control group into base64 text
 * in the generated Lua. The whole block data is the screen name. The group comes from a dropdown
 * filled from ScreenHelper, and GenerateCode and ValidateCore both use it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_screen_control_group_to_base64")]
    [BlockDescription(
        Description = "Creates a screenshot from a control group and turns it into a base64 string.",
        Outputs = "String",
        Block_I = "GROUP:Enum")]
    class PBScreenControlGroupAsBase64 : Block
    {
        private string _screen;
        public PBScreenControlGroupAsBase64(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            _screen = data;

            var groups = ScreenHelper.GetScreenGroups(_screen);

            string group = null;
            FieldDropdown dropdown = null;

            // A screen with no groups gives an invalid block with an empty dropdown. Otherwise the
            // first group is preselected.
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
               .AppendField(Loc("SnippetsCollection_ConvertScreenshotOfGroup"))
               .AppendField(dropdown, "GROUP")
               .AppendField(Loc("_General_In"))
               .AppendField(_screen);

            #region Initialize UI

            // Color, Connections
            SetColour(Constants.BlocksHueFunctions);
            SetOutput(true, "String");

            #endregion

            SetToolTip(Loc("SnippetsCollection_ScreenshotToBase64Desc"));
        }
        public override CodeInfo GenerateCode()
        {
            string group = (string)GetFieldValue("GROUP");
            // Example: screen S and group G give screens['S'].groups['G'].to64image(), which is an
            // expression with no trailing newline.
            return ($"screens['{_screen}'].groups['{group}'].to64image()", 0);
        }
        protected override bool ValidateCore()
        {
            string group = (string)GetFieldValue("GROUP");
            // The block is valid only while the selected group exists on the screen.
            return ValidationHelper.IsScreenGroupValid(_screen, group);
        }
    }
}
