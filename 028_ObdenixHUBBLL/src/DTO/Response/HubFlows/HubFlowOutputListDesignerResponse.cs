/*
 * Maps a database output list to a designer entry holding its id and data name, tagged with the
 * fixed type name hubFlowOutputList.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.HubFlows
{
    public class HubFlowOutputListDesignerResponse
    {
        public int HubFlowOutputListId { get; set; }

        public string Name { get; set; }

        public string TypeName => "hubFlowOutputList";


        public HubFlowOutputListDesignerResponse(HubFlowOutputList dbModel)
        {
            this.HubFlowOutputListId = dbModel.HubFlowOutputListId;
            this.Name = dbModel.DataName;
        }
    }
}
