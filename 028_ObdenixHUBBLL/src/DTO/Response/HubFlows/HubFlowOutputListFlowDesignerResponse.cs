/*
 * Builds the designer node of one flow: its id and name, plus one designer entry for each output
 * list on the database flow, tagged as hubFlow.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.HubFlows
{
    public class HubFlowOutputListFlowDesignerResponse
    {
        public int HubFlowId { get; set; }

        public string Name { get; set; }

        public List<HubFlowOutputListDesignerResponse> OutputLists { get; set; }

        public string TypeName => "hubFlow";


        public HubFlowOutputListFlowDesignerResponse(HubFlow dbModel)
        {
            this.HubFlowId = dbModel.HubFlowId;
            this.Name = dbModel.Name;

            // Set before the check so a flow with null or no output lists yields an empty list,
            // not null.
            this.OutputLists = new List<HubFlowOutputListDesignerResponse>();

            if (dbModel.HubFlowOutputLists != null && dbModel.HubFlowOutputLists.Any())
            {
                foreach (var outputList in dbModel.HubFlowOutputLists)
                {
                    this.OutputLists.Add(new HubFlowOutputListDesignerResponse(outputList));
                }
            }
        }
    }
}
