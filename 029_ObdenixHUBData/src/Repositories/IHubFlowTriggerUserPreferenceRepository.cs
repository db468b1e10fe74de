using Obdenix.HUB.Data.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data.Repositories
{
    /// <summary>
    /// Stores each user's last used trigger function and parameters per flow, at most one record
    /// per flow and user pair.
    /// </summary>
    public interface IHubFlowTriggerUserPreferenceRepository : IRepository<HubFlowTriggerUserPreference>
    {
        Task<HubFlowTriggerUserPreference> GetByFlowAndUserAsync(int hubFlowId, int userId);

        /// <summary>
        /// Creates or overwrites the single record for this flow and user and saves at once.
        /// </summary>
        Task SavePreferenceAsync(int hubFlowId, int userId, string functionName, string parametersJson);

        /// <summary>
        /// Returns flows matching the given project and projectFlowIds, including their user preferences.
        /// </summary>
        Task<List<HubFlow>> GetFlowsWithPreferencesAsync(int hubFlowProjectId, List<string> projectFlowIds);

        /// <summary>
        /// Removes existing preferences from the database
        /// </summary>
        Task RemoveInvalidPreferencesAsync(IEnumerable<HubFlowTriggerUserPreference> preferences);
    }
}
