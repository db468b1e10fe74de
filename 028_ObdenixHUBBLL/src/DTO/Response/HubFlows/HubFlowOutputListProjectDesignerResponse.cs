/*
 * Builds the designer node of a project from its id, display name and active flag. It adds one
 * flow designer node per database flow, and each of those carries its own output lists.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.HubFlows
{
    public class HubFlowOutputListProjectDesignerResponse
    {
        public int HubFlowProjectId { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public List<HubFlowOutputListFlowDesignerResponse> Flows { get; set; }

        public string TypeName => "hubFlowProject";


        public HubFlowOutputListProjectDesignerResponse(HubFlowProject dbModel)
        {
            this.HubFlowProjectId = dbModel.HubFlowProjectId;
            this.Name = dbModel.DisplayName;
            this.IsActive = dbModel.IsActive;

            // Set before the loop so a project with null or no flows returns an empty Flows list.
            this.Flows = new List<HubFlowOutputListFlowDesignerResponse>();

            if (dbModel.HubFlows != null && dbModel.HubFlows.Any())
            {
                foreach (var flow in dbModel.HubFlows)
                {
                    this.Flows.Add(new HubFlowOutputListFlowDesignerResponse(flow));
                }
            }
        }
    }
}
