/*
 * Builds a statement block that mails a screenshot of a chosen control group, emitting a
 * sendasmailinbody call where the sibling mail block emits sendasmail. The constructor fills a
 * group dropdown for the screen named by the block data and a connection dropdown with one extra
 * empty-valued entry. It then adds String inputs for the recipient, subject and body. GenerateCode
 * joins these into one Lua call line, and ValidateCore checks only the group.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_send_screen_control_group_email_in_body")]
    [BlockDescription(
        Description = "—",
        Outputs = "Statement",
        Block_I = "CONTENT:dynamic; GROUP:Enum; RECEIVER:dynamic; TITLE:dynamic")]
    class PBSendScreenControlGroupEmailInBodyBlock : Block
    {
        private string _screen;
        public PBSendScreenControlGroupEmailInBodyBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            // The block data is used whole as the screen name.
            _screen = data;

            var groups = ScreenHelper.GetScreenGroups(_screen);

            string group = null;
            FieldDropdown dropdown = null;

            // A screen without groups gives an invalid block with an empty dropdown. Otherwise the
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

            var connections = ConnectionHelper.GetMailConnections();
            // The added entry's empty value makes GenerateCode omit the connection argument when
            // that entry is selected.
            connections.Add("Obdenix", "");
            var connectionField = new FieldDropdown(connections);

            AppendDummyInput()
                .AppendField(Loc("PBSendScreenControlGroupEmailBlock_SendScreenshotOf"))
                .AppendField(dropdown, "GROUP")
                .AppendField(Loc("_General_In"))
                .AppendField(_screen)
                .AppendField(Loc("PBSendScreenControlGroupEmailBlock_Via"))
                .AppendField(connectionField, "CONNECTION");

            // The three value inputs accept String blocks and line up on the right below the first
            // row.
            AppendValueInput("EMAIL")
                .SetCheck("String")
                .SetAlign(FieldAlignment.Right)
                .AppendField(Loc("_General_ToRecipient"));

            AppendValueInput("SUBJECT")
                .SetCheck("String")
                .SetAlign(FieldAlignment.Right)
                .AppendField(Loc("_General_WithSubject"));

            AppendValueInput("MAILBODY")
                .SetCheck("String")
                .SetAlign(FieldAlignment.Right)
                .AppendField(Loc("_General_AndContent"));

            #region Initialize UI

            // Color, Connections
            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);

            #endregion
        }

        public override CodeInfo GenerateCode()
        {
            string group = (string)GetFieldValue("GROUP");

            // If nothing is connected to an input, its argument becomes the empty Lua string ''.
            string mail = Blockx.Lua.ValueToCode(this, "EMAIL",
                Order.Atomic) ?? "''";

            string subject = Blockx.Lua.ValueToCode(this, "SUBJECT",
                Order.Atomic) ?? "''";
            string body = Blockx.Lua.ValueToCode(this, "MAILBODY",
                Order.Atomic) ?? "''";

            string connection = (string)GetFieldValue("CONNECTION");
            // A non-empty connection is appended as a quoted fourth argument; otherwise the call
            // keeps three arguments.
            connection = (string.IsNullOrEmpty(connection)) ? string.Empty : ", '" + connection + "'";
            // Example: with no inputs connected and no connection value, screen S and group G give
            // screens['S'].groups['G'].sendasmailinbody('', '', '') followed by a newline.
            return $"screens['{_screen}'].groups['{group}'].sendasmailinbody({mail}, {subject}, {body}{connection})\n";

        }

        protected override bool ValidateCore()
        {
            string group = (string)GetFieldValue("GROUP");
            string connection = (string)GetFieldValue("CONNECTION");
            // Validity depends only on the selected group still existing on the screen.
            return ValidationHelper.IsScreenGroupValid(_screen, group);
        }
    }
}
