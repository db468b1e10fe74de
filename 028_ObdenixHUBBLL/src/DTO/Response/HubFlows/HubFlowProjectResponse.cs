/*
 * Builds the project tree for flow listings: project fields with " UTC"-suffixed update and
 * activation times, a flag for whether any flow has output lists, and one child per flow. Each
 * child's TreeId joins the project id and the flow id with a dash. IsRunning is not filled from
 * the model and stays false unless set after construction.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.HubFlows
{
    public class HubFlowProjectResponse
    {
        public int HubFlowProjectId { get; private set; }

        public string TreeId { get; private set; }

        public string ApplicationId { get; private set; }

        public string DisplayName { get; private set; }

        public bool IsActive { get; private set; }

        public bool IsRunning { get; set; }

        public string LastUpdatedByUserGroup { get; set; }

        public string LastUpdated { get; private set; }

        public string LastActivated { get; private set; }

        public List<HubFlowResponse> Child { get; private set; }

        public bool HasOutputLists { get; private set; }


        public HubFlowProjectResponse(HubFlowProject dbModel)
        {
            this.HubFlowProjectId = dbModel.HubFlowProjectId;
            this.ApplicationId = dbModel.ApplicationId;
            this.TreeId = this.HubFlowProjectId.ToString();
            this.DisplayName = dbModel.DisplayName;
            this.IsActive = dbModel.IsActive;
            this.LastUpdatedByUserGroup = dbModel.LastUpdatedByUserGroup is null
                ? string.Empty
                : dbModel.LastUpdatedByUserGroup.Name;
            this.LastUpdated = $"{dbModel.LastUpdated.ToString()} UTC";
            this.LastActivated = $"{dbModel.LastActivated.ToString()} UTC";

            this.Child = new List<HubFlowResponse>();
            // True only if the flows collection exists and some flow has a non-empty output list
            // collection; == true turns the null from missing flows into false.
            this.HasOutputLists = dbModel.HubFlows?.Any(f => f.HubFlowOutputLists != null && f.HubFlowOutputLists.Any()) == true;

            if (dbModel.HubFlows != null && dbModel.HubFlows.Any())
            {
                // Children are sorted by flow name, whereas the output-list views keep the
                // collection's own order.
                foreach (var flow in dbModel.HubFlows.OrderBy(f => f.Name))
                {
                    this.Child.Add(new HubFlowResponse(this.TreeId, flow));
                }
            }
        }
    }

    public class HubFlowResponse
    {
        public int HubFlowId { get; set; }

        public string Name { get; set; }

        public DateTime? LastStarted { get; set; }

        public string TreeId { get; set; }


        /// <summary>
        /// Leaves every property at its default, including a null TreeId.
        /// </summary>
        public HubFlowResponse()
        {
        }

        public HubFlowResponse(string parentTreeId, HubFlow dbModel)
        {
            this.HubFlowId = dbModel.HubFlowId;
            this.Name = dbModel.Name;
            this.LastStarted = dbModel.LastStarted;
            // Parent "4" and flow 12 give "4-12"; a null or empty parent gives "12".
            this.TreeId = string.IsNullOrEmpty(parentTreeId)
                ? this.HubFlowId.ToString()
                : $"{parentTreeId}-{this.HubFlowId.ToString()}";
        }
    }
}
