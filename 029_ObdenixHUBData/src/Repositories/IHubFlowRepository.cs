using Obdenix.HUB.Data.Models;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data.Repositories
{
    /// <summary>
    /// Repository contract for hub flows; the add/update method only stages changes, so callers
    /// must save through the context themselves.
    /// </summary>
    public interface IHubFlowRepository : IRepository<HubFlow>
    {
        public Task<HubFlow> AddOrUpdateHubFlowAsync(HubFlow hubFlow);
        public Task<HubFlow> GetHubFlowAsync(int hubFlowId);
        /// <summary>
        /// True when any user group linked to the flow's project contains the user; false for an
        /// unknown flow.
        /// </summary>
        public Task<bool> CheckFlowUserAsync(int hubFlowId, int userId);
        Task RemoveHubFlowAsync(int hubFlowId);
        /// <summary>
        /// Matches the project id and the project's own flow id together; returns null when none
        /// match.
        /// </summary>
        public Task<HubFlow> GetHubFlowByProjectFlowIdAsync(int projectId, string projectFlowId);

        /// <summary>
        /// Counts the flows transmitting to us.
        /// </summary>
        /// <param name="excludedApplicationId">If given, flows of this application are not counted.
        /// This is our own application for Hub data origin reporting.</param>
        Task<int> CountFlowsExceptProjectAsync(string excludedApplicationId);

        /// <summary>
        /// Counts the flows transmitting to us.
        /// </summary>
        Task<int> CountFlowsAsync();
    }
}
