/*
 * Defines the block that emits a Lua break or a loop-continue statement, chosen by its TYPE
 * dropdown. The block stays enabled only while it sits inside a loop or in the trashcan. Workspace
 * load, add and remove events and connection changes all lead to DisableBlockIfOutsideOfLoop,
 * which sets the warning text and the enabled state together. Code generation reads only the TYPE
 * field.
 */
using System;
using System.Windows;
using Obdenix.Common;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    [TypeName("controls_flow_statements")]
    [BlockDescription(
    "Breaks or continues a loop",
    "Satement",
    "TYPE:ENUM(BREAK|CONTINUE)",
    "Can only be used inside of a loop",
    
    "<block type=\"controls_whileuntil\"> "+

      "<field name=\"MODE\">WHILE</field> "+

      "<value name=\"BOOL\"> "+

        "<block type=\"logic_boolean\" inputsInline=\"False\"> "+

          "<field name=\"BOOL\">TRUE</field> "+

        "</block> "+

      "</value> "+

      "<statement name=\"DO\"> "+

        "<block type=\"controls_ifelse_growable\" ELSEIFS=\"0\"> "+

          "<value name=\"IF0\"> "+

            "<block type=\"logic_compare\" inputsInline=\"True\"> "+

              "<value name=\"A\"> "+

                "<block type=\"math_random_int\" inputsInline=\"True\"> "+

                  "<value name=\"FROM\"> "+

                    "<block type=\"math_number\"> "+

                      "<field name=\"NUM\">0</field> "+

                    "</block> "+

                  "</value> "+

                  "<value name=\"TO\"> "+

                    "<block type=\"math_number\"> "+

                      "<field name=\"NUM\">5</field> "+

                    "</block> "+

                  "</value> "+

                "</block> "+

              "</value> "+

              "<field name=\"OP\">EQ</field> "+

              "<value name=\"B\"> "+

                "<block type=\"math_number\"> "+

                  "<field name=\"NUM\">3</field> "+

                "</block> "+

              "</value> "+

            "</block> "+

          "</value> "+

          "<statement name=\"DO0\"> "+

            "<block type=\"controls_flow_statements\"> "+

              "<field name=\"TYPE\">CONTINUE</field> "+

            "</block> "+

          "</statement> "+

          "<statement name=\"ELSE\"> "+

            "<block type=\"controls_flow_statements\"> "+

              "<field name=\"TYPE\">BREAK</field> "+

            "</block> "+

          "</statement> "+

        "</block> "+

      "</statement>"+

  "</block>"
    )]
    internal class ControlsFlowStatementsBlock : Block
    {
        public ControlsFlowStatementsBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            Input input = AppendDummyInput().AppendFieldDropdown(new OptionList
            {
                { Loc("ControlsFlowStatementsBlock_BREAK"), "BREAK" }, { Loc("ControlsFlowStatementsBlock_CONTINUE"), "CONTINUE" }
            }, "TYPE");
            // The extra trailing text is appended only when the UI culture is English; other
            // languages show the dropdown alone.
            if (CurrentCulture.TwoLetterISOLanguageName == "en")
            {
                input.AppendField(Loc("ControlsFlowStatementsBlock_OfLoop"), null);
            }

            SetColour(Constants.BlocksHueLoops);
            // Only a previous connection is set here, so the block hangs below another statement,
            // and this constructor gives it no next connection.
            SetPreviousStatement(true);
            SetToolTip(() =>
            {
                // A missing TYPE value falls back to the key suffix UNKNOWN, so the tooltip lookup
                // never concatenates null.
                var value = (string) GetFieldValue("TYPE") ?? "UNKNOWN";
                return Loc("ControlsFlowStatementsBlock_ToolTip_" + value);
            });
            SetOnChange(OnChange);
        }

        // Lua has a break keyword but no continue, so CONTINUE returns the shared
        // Constants.ContinueStatement. Every loop block in this document passes its body through
        // AddContinueLabel.
        public override CodeInfo GenerateCode()
        {
            var operation = (string)GetFieldValue("TYPE");
            if (operation == "BREAK")
            {
                return "break\n";
            }
            if (operation == "CONTINUE")
            {
                return Constants.ContinueStatement;
            }
            // Any value other than BREAK or CONTINUE, including null, produces no code.
            return string.Empty;
        }

        // Reconnecting the block can move it into or out of a loop, so the same check runs here as
        // after workspace events.
        public override void UpdateAfterConnectionChanged()
        {
            DisableBlockIfOutsideOfLoop();
        }

        protected virtual void OnChange(EventArgs e)
        {
            // Other event kinds are ignored; only a load, an add or a remove can change whether a
            // loop surrounds the block.
            if (e is WorkspaceLoadedEventArgs || e is BlockAddedEventArgs || e is BlockRemovedEventArgs)
            {
                DisableBlockIfOutsideOfLoop();
            }
        }

        private void DisableBlockIfOutsideOfLoop()
        {
            // A block in the trashcan counts as valid, so it is not flagged with a warning while
            // discarded.
            if (IsInTrashcan() || GetSurroundLoopBlock() != null)
            {
                // The warning is cleared only when one is present, so an already clear block gets
                // no redundant SetWarningText call.
                if (HasWarningText())
                {
                    SetWarningText(null);
                }
                SetEnabled(true);
            }
            else
            {
                // Outside a loop the warning and the disabled state are set together, and the next
                // passing check reverses both.
                SetWarningText(Loc("ControlsFlowStatementsBlock_Warning"));
                SetEnabled(false);
            }
        }
    }
}
