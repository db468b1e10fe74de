/*
 * Keeps, for each flow and user pair, the last trigger function name and parameter JSON that were
 * used. SavePreferenceAsync looks up the pair's row and then updates it or adds a new one. Other
 * methods load flows together with their preferences, or delete a set of preferences.
 */
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data.Repositories
{
    public class HubFlowTriggerUserPreferenceRepository : Repository<HubFlowTriggerUserPreference>
    {
        public HubFlowTriggerUserPreferenceRepository(ObdenixHubDataBaseContext context)
            : base(context) { }

        public async Task<HubFlowTriggerUserPreference> GetByFlowAndUserAsync(int hubFlowId, int userId)
        {
            // Returns null when no row matches the pair.
            return await Entities.FirstOrDefaultAsync(p =>
                p.HubFlowId == hubFlowId && p.UserId == userId);
        }

        public async Task SavePreferenceAsync(int hubFlowId, int userId, string functionName, string parametersJson)
        {
            var entity = await GetByFlowAndUserAsync(hubFlowId, userId);

            // No row exists yet, so a new one is created and added.
            if (entity == null)
            {
                entity = new HubFlowTriggerUserPreference
                {
                    HubFlowId = hubFlowId,
                    UserId = userId,
                    LastUsedTriggerFunctionName = functionName,
                    LastUsedParameters = parametersJson
                };
                Entities.Add(entity);
            }
            else
            {
                // The entity is tracked from the lookup, so changing its fields is enough for the
                // save to update it.
                entity.LastUsedTriggerFunctionName = functionName;
                entity.LastUsedParameters = parametersJson;
            }

            // One save covers both branches and any other changes pending on the context.
            await Context.SaveChangesAsync();
        }

        public async Task<List<HubFlow>> GetFlowsWithPreferencesAsync(int hubFlowProjectId, List<string> projectFlowIds)
        {
            // Contains on the list is translated to an IN filter, so an empty list gives no flows.
            return await Context.HubFlows
                .Where(f => f.HubFlowProjectId == hubFlowProjectId && projectFlowIds.Contains(f.ProjectFlowId))
                .Include(f => f.HubFlowTriggerUserPreferences)
                .ToListAsync();
        }

        public async Task RemoveInvalidPreferencesAsync(IEnumerable<HubFlowTriggerUserPreference> preferences)
        {
            // Deletes every given row, committed together in one save.
            Entities.RemoveRange(preferences);
            await Context.SaveChangesAsync();
        }
    }
}
