/*
 * Reads, writes, removes and counts HubFlow rows through the database context inherited from
 * Repository, and loads related project, user group and output list data where a method needs it.
 * AddOrUpdateHubFlowAsync only stages its change, so the caller must save the context afterwards,
 * while RemoveHubFlowAsync saves by itself.
 */
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data.Repositories
{
    public class HubFlowRepository : Repository<HubFlow>
    {
        public HubFlowRepository(ObdenixHubDataBaseContext context)
            : base(context)
        {
        }

        public async Task<HubFlow> AddOrUpdateHubFlowAsync(HubFlow hubFlow)
        {
            // A positive id marks a row that is already stored, so it is attached as modified.
            // Zero or a negative id means a new row whose key is set on save.
            if(hubFlow.HubFlowId > 0)
            {
                Context.HubFlows.Update(hubFlow);
            }
            else
            {
                await Context.HubFlows.AddAsync(hubFlow);
            }
            // Returns the same instance that was passed in, and nothing is written until
            // SaveChangesAsync runs on the context.
            return hubFlow;
        }

        public async Task<HubFlow> GetHubFlowAsync(int hubFlowId)
        {
            // Yields null for an unknown id.
            var flow = await Context.HubFlows.Where(f => f.HubFlowId == hubFlowId)
                .Include(f => f.HubFlowProject).ThenInclude(p => p.LastUpdatedByUserGroup).Include(f => f.HubFlowOutputLists)
                .FirstOrDefaultAsync();
            return flow;
        }

        public async Task<bool> CheckFlowUserAsync(int hubFlowId, int userId)
        {
            // Loads the matching flow with its project's user groups and their members, then
            // checks in memory whether any group contains the user. For example, a user in one of
            // two linked groups gives true, and an unknown flow gives an empty list and so false.
            return (await Context.HubFlows.Where(a => a.HubFlowId == hubFlowId)
                    .Include(f => f.HubFlowProject).ThenInclude(p => p.UserGroupHubFlowProjects).ThenInclude(u => u.UserGroup).ThenInclude(g => g.UserGroupUsers)
                    .ToListAsync())
                    .Any(a => a.HubFlowProject.UserGroupHubFlowProjects.Any(u => u.UserGroup.UserGroupUsers.Any(b => b.UserId == userId)));
        }

        public async Task RemoveHubFlowAsync(int hubFlowId)
        {
            var recordToDelete = await Context.HubFlows.Where(f => f.HubFlowId == hubFlowId)
                .Include(f => f.HubFlowOutputLists).FirstOrDefaultAsync().ConfigureAwait(false);
            // An unknown id yields null here, and nothing is removed then.
            if (recordToDelete != null)
                Context.HubFlows.Remove(recordToDelete);
            // Saves even when nothing was removed, which also commits any other changes pending on
            // the same context.
            await Context.SaveChangesAsync().ConfigureAwait(false);
        }

        public async Task<HubFlow> GetHubFlowByProjectFlowIdAsync(int projectId, string projectFlowId)
        {
            // Returns the first flow of the given project whose ProjectFlowId equals the given
            // value, with its output lists, or null if none matches.
            var flow = await Context.HubFlows
                .Include(f => f.HubFlowOutputLists)
                .Where(h => h.HubFlowProjectId == projectId)
                .Where(h => h.ProjectFlowId.Equals(projectFlowId))
                .FirstOrDefaultAsync();
            return flow;
        }

        /// <inheritdoc />
        public Task<int> CountFlowsExceptProjectAsync(string excludedApplicationId)
        {
            // No nice null semantic available in C# / LINQ
            return Context.HubFlows.CountAsync(
                f => excludedApplicationId == null || f.HubFlowProject.ApplicationId != excludedApplicationId);
        }
        
        /// <summary>
        /// Counts every flow with no filter.
        /// </summary>
        public Task<int> CountFlowsAsync()
        {
            return Context.HubFlows.CountAsync();
        }
    }
}
