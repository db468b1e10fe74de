/*
 * Builds the tree node of one flow and derives a dash-joined TreeId from the parent's id. It
 * passes that id and the flow name down to each output list child.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.HubFlows
{
    public class HubFlowOutputListFlowResponse
    {
        public int HubFlowId { get; set; }

        public string TreeId { get; set; }

        public string Name { get; set; }

        public DateTime? LastStarted { get; set; }

        public List<HubFlowOutputListResponse> Child { get; set; }

        public string TypeName => "hubFlow";


        public HubFlowOutputListFlowResponse(string parentTreeId, HubFlow dbModel)
        {
            this.HubFlowId = dbModel.HubFlowId;
            // With parent "4" and flow 12 the TreeId is "4-12"; a null or empty parent gives just
            // "12".
            this.TreeId = (!string.IsNullOrEmpty(parentTreeId) ? parentTreeId + "-" : string.Empty) + dbModel.HubFlowId.ToString();
            this.Name = dbModel.Name;
            this.LastStarted = dbModel.LastStarted;

            this.Child = new List<HubFlowOutputListResponse>();

            if (dbModel.HubFlowOutputLists != null && dbModel.HubFlowOutputLists.Any())
            {
                foreach (var outputList in dbModel.HubFlowOutputLists)
                {
                    // The child extends this node's TreeId, so output list 7 under "4-12" becomes
                    // "4-12-7".
                    this.Child.Add(new HubFlowOutputListResponse(this.TreeId, outputList, dbModel.Name));
                }
            }
        }
    }
}
