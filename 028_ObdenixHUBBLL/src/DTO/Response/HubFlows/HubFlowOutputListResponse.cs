/*
 * Maps a database output list to a tree leaf holding its id, data name, owning flow id and the
 * flow name supplied by the caller.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.HubFlows
{
    public class HubFlowOutputListResponse
    {
        public int HubFlowOutputListId { get; set; }

        public string TreeId { get; set; }

        public string Name { get; set; }

        public int? HubFlowId { get; set; }

        public string HubFlowName { get; set; }

        public string TypeName => "hubFlowOutputList";


        public HubFlowOutputListResponse(string parentTreeId, HubFlowOutputList dbModel, string hubFlowName)
        {
            this.HubFlowOutputListId = dbModel.HubFlowOutputListId;
            // Parent "4-12" and list 7 give "4-12-7"; a null or empty parent gives "7".
            this.TreeId = (!string.IsNullOrEmpty(parentTreeId) ? parentTreeId + "-" : string.Empty) + dbModel.HubFlowOutputListId.ToString();
            this.Name = dbModel.DataName;
            this.HubFlowId = dbModel.HubFlowId;
            this.HubFlowName = hubFlowName;
        }
    }
}
