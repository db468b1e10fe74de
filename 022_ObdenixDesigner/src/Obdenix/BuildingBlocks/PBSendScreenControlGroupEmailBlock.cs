/*
 * Builds a statement block that mails a screenshot of a chosen control group, taking the
 * recipient, subject and body from connected String inputs. The constructor fills one dropdown
 * with the screen's groups and another with the mail connections plus one extra entry.
 * GenerateCode joins the group, the three input expressions and the selected connection into a
 * single sendasmail call line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_send_screen_control_group_email")]
    [BlockDescription(
        Description = "—",
        Outputs = "Statement",
        Block_I = "CONTENT:dynamic; GROUP:Enum; RECEIVER:dynamic; TITLE:dynamic")]
    class PBSendScreenControlGroupEmailBlock : Block
    {
        private string _screen;
        public PBSendScreenControlGroupEmailBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            // The block data is used whole as the screen name.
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

            var connections = ConnectionHelper.GetMailConnections();
            // The extra entry has an empty value. Choosing it makes GenerateCode leave out the
            // connection argument.
            connections.Add("Obdenix", "");            
            var connectionField = new FieldDropdown(connections);

            AppendDummyInput()
                .AppendField(Loc("PBSendScreenControlGroupEmailBlock_SendScreenshotOf"))
                .AppendField(dropdown, "GROUP")
                .AppendField(Loc("_General_In"))
                .AppendField(_screen)
                .AppendField(Loc("PBSendScreenControlGroupEmailBlock_Via"))
                .AppendField(connectionField, "CONNECTION");

            // Each of the three inputs accepts String blocks and is right-aligned below the first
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

            // An unconnected input falls back to the empty Lua string ''.
            string mail = Blockx.Lua.ValueToCode(this, "EMAIL",
                Order.Atomic) ?? "''";

            string subject = Blockx.Lua.ValueToCode(this, "SUBJECT",
                Order.Atomic) ?? "''";
            string body = Blockx.Lua.ValueToCode(this, "MAILBODY",
                Order.Atomic) ?? "''";

            string connection = (string)GetFieldValue("CONNECTION");
            // A set connection becomes a quoted fourth argument; a null or empty one adds nothing.
            connection = (string.IsNullOrEmpty(connection)) ? string.Empty : ", '" + connection + "'";
            // Example: EMAIL code addr, with no other inputs connected and connection Smtp1, gives
            // screens['S'].groups['G'].sendasmail(addr, '', '', 'Smtp1') followed by a newline.
            return $"screens['{_screen}'].groups['{group}'].sendasmail({mail}, {subject}, {body}{connection})\n";

        }

        protected override bool ValidateCore()
        {
            string group = (string)GetFieldValue("GROUP");
            string connection = (string)GetFieldValue("CONNECTION");
            // The result depends only on whether the group is known for the screen.
            return ValidationHelper.IsScreenGroupValid(_screen, group);
        }
    }
}
