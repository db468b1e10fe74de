/*
 * Defines a statement block that starts a flow chosen from a dropdown, emitting
 * `flows.<name>.start()`. It answers to three type names, marks itself invalid when no flows are
 * listed, and validates the chosen name through ValidationHelper.
 */
using Obdenix.Designer.Helpers;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_flow_start", "pb_flow_load", "pb_reloadflow_load")]
    [BlockDescription("Projects flows not added yet")]
    public class PBStartFlowBlock : Block
    {
        public PBStartFlowBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            // Basic check
            string[] flowNames = DataHelper.GetFlows();
            // Without flows the block is flagged invalid, but the dropdown is still built from
            // flowNames.
            if (flowNames == null || flowNames.Length == 0)
            {
                SetIsValid(false);
            }

            // Setup ui
            AppendDummyInput()
                .AppendField(Loc("_General_StartFlow"))
                .AppendFieldDropdown(flowNames, "FLOW");
            SetColour(Constants.BlocksHueGlobalVariables);
            SetPreviousStatement(true);
            SetNextStatement(true);

            // ToolTip
            SetToolTip(Loc("_General_StartTheSelectedFlow"));
        }

        public override CodeInfo GenerateCode()
        {
            string flow = (string)this.GetFieldValue("FLOW");
            // A null selection produces a script comment instead of a call; for example, FLOW =
            // Main gives flows.Main.start().
            if (flow == null)
            {
                return "-- !!! The block lacks the flow !!!\n";
            }
            return "flows." + flow + ".start()\n";
        }

        protected override bool ValidateCore()
        {
            // Override default validation for warning

            string selectedOption = (string)this.GetFieldValue("FLOW");
            // ValidationHelper decides whether the selected flow name is valid, in place of the
            // default validation.
            return ValidationHelper.IsFlowValid(selectedOption);
        }
    }
}
