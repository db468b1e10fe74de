/*
 * Builds the tree root for a project's output lists, using the project id as TreeId and adding a
 * flow node per flow. Each flow node in turn adds its output list leaves. Timestamps become
 * strings with a " UTC" suffix, and a missing last-updating user group becomes an empty string.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.HubFlows
{
    public class HubFlowOutputListProjectResponse
    {
        public int HubFlowProjectId { get; set; }

        public string TreeId { get; set; }

        public string Name { get; set; }

        public string ApplicationId { get; set; }

        public bool IsActive { get; set; }

        public string LastUpdatedByUserGroup { get; set; }

        public string LastUpdated { get; set; }

        public string LastActivated { get; set; }

        public List<HubFlowOutputListFlowResponse> Child { get; set; }

        public string TypeName => "hubFlowProject";


        /// <summary>
        /// By default flows without output lists are dropped; passing true keeps them with empty
        /// Child lists.
        /// </summary>
        public HubFlowOutputListProjectResponse(HubFlowProject dbModel, bool includeWithoutList = false)
        {
            this.HubFlowProjectId = dbModel.HubFlowProjectId;
            this.TreeId = dbModel.HubFlowProjectId.ToString();
            this.Name = dbModel.DisplayName;
            this.ApplicationId = dbModel.ApplicationId;
            this.IsActive = dbModel.IsActive;
            this.LastUpdatedByUserGroup = dbModel.LastUpdatedByUserGroup is null
                ? string.Empty
                : dbModel.LastUpdatedByUserGroup.Name;
            this.LastUpdated = $"{dbModel.LastUpdated.ToString()} UTC";
            this.LastActivated = $"{dbModel.LastActivated.ToString()} UTC";

            this.Child = new List<HubFlowOutputListFlowResponse>();

            if (dbModel.HubFlows != null && dbModel.HubFlows.Any())
            {
                foreach (var flow in dbModel.HubFlows)
                {
                    // A null output list collection counts as empty through the ?? false, so such
                    // a flow is skipped unless includeWithoutList is true.
                    if (!includeWithoutList && !(flow.HubFlowOutputLists?.Any() ?? false))
                        continue;

                    this.Child.Add(new HubFlowOutputListFlowResponse(this.TreeId, flow));
                }
            }
        }
    }
}
