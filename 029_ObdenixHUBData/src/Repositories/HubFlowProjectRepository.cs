/*
 * Reads and writes hub flow projects through the database context, scoping most lookups to the
 * projects a user group is linked to through UserGroupHubFlowProjects rows. The group-scoped
 * lookups first collect the group's linked project IDs and then filter projects by them. They
 * throw UnauthorizedAccessException when a matching project exists but is not linked to that
 * group. Add, rename, start and stop all go through the application-ID lookup, so they share its
 * access check. Only add saves, and delete runs straight in the database; rename, start and stop
 * just mark the entity as updated.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
[SuppressMessage("ReSharper", "UnusedMember.Global")]
public class HubFlowProjectRepository(ObdenixHubDataBaseContext context) : Repository<HubFlowProject>(context)
{
    /// <summary>
    /// Loads every project with its group links, with no group filtering.
    /// </summary>
    public Task<List<HubFlowProject>> GetHubFlowProjectsAsync()
    {
        return Context.HubFlowProjects
            .Include(p => p.UserGroupHubFlowProjects)
            .ToListAsync();
    }

    /// <summary>
    /// All projects with their links and groups are loaded first and then filtered in memory by the
    /// group's Key, so every project row is read whatever the group; string.Equals here is ordinal
    /// and case-sensitive.
    /// </summary>
    public async Task<List<HubFlowProject>> GetUserGroupHubFlowProjectsAsync(string groupKey)
    {
        return (await Context.HubFlowProjects
                .Include(p => p.UserGroupHubFlowProjects)
                .ThenInclude(g => g.UserGroup)
                .ToListAsync())
            .Where(f => f.UserGroupHubFlowProjects.Any(g => g.UserGroup.Key.Equals(groupKey)))
            .ToList();
    }

    /// <summary>
    /// Starts from the user's memberships and walks down to projects, their flows and output lists,
    /// so the returned projects carry their flows.
    /// </summary>
    public async Task<List<HubFlowProject>> GetHubFlowProjectsForUserAsync(int userId)
    {
        var user = await Context.UserGroupUsers
            .Where(u => u.UserId == userId)
            .Include(u => u.UserGroup)
            .ThenInclude(g => g.UserGroupHubFlowProjects)
            .ThenInclude(p => p.HubFlowProject)
            .ThenInclude(p => p.HubFlows)
            .ThenInclude(f => f.HubFlowOutputLists)
            .ToListAsync();
        // Projects from all of the user's group memberships are merged; a user with no membership
        // gets an empty list.
        return user.SelectMany(u => u.UserGroup.UserGroupHubFlowProjects).Select(p => p.HubFlowProject).Distinct().ToList();
    }

    /// <summary>
    /// Returns null only when no project has this applicationId at all; when one exists but is
    /// outside the group's linked IDs, an exception is thrown instead.
    /// </summary>
    public async Task<HubFlowProject> GetFlowProjectByAppIdAsync(string groupKey, string applicationId, bool includeChildren = false)
    {
        var flowIds = await GetFlowProjectIdsForUserGroupAsync(groupKey);

        // Both branches take the first match, so at most one project is returned per application
        // ID; includeChildren only adds flows and their output lists.
        var result = includeChildren
            ? await Context.HubFlowProjects
                .Include(p => p.HubFlows)
                .ThenInclude(f => f.HubFlowOutputLists)
                .Where(h => flowIds.Contains(h.HubFlowProjectId) && h.ApplicationId == applicationId)
                .FirstOrDefaultAsync()
            : await Context.HubFlowProjects
                .Where(h => flowIds.Contains(h.HubFlowProjectId) && h.ApplicationId == applicationId)
                .FirstOrDefaultAsync();
        
        // A null result alone cannot tell "absent" from "not linked to this group", so this
        // unscoped check decides between returning null and throwing.
        if (result == null && await Context.HubFlowProjects.AnyAsync(h => h.ApplicationId == applicationId))
        {
            throw new UnauthorizedAccessException("The requested application is already running. Your user group does not have access to the matching hub flow. Please contact an administrator for changing access rights.");
        }
        
        return result;
    }
    
    /// <summary>
    /// Same pattern keyed by project ID: if project 7 is linked only to another group, flowIds
    /// lacks 7, the result is null, AnyAsync finds 7 and the call throws.
    /// </summary>
    public async Task<HubFlowProject> GetFlowProjectAsync(string groupKey, int flowProjectId)
    {
        var flowIds = await GetFlowProjectIdsForUserGroupAsync(groupKey);

        var result = await Context.HubFlowProjects
            .Where(h => flowIds.Contains(h.HubFlowProjectId) && h.HubFlowProjectId == flowProjectId)
            .FirstOrDefaultAsync();
        
        if (result == null && await Context.HubFlowProjects.AnyAsync(h => h.HubFlowProjectId == flowProjectId))
        {
            throw new UnauthorizedAccessException("The requested application is already running. Your user group does not have access to the matching hub flow. Please contact an administrator for changing access rights.");
        }
        
        return result;
    }

    /// <summary>
    /// Finds the group by Key and returns the IDs of all projects linked to it; callers pass the
    /// list to Contains, which EF Core turns into an IN filter.
    /// </summary>
    private async Task<List<int>> GetFlowProjectIdsForUserGroupAsync(string groupKey)
    {
        var userGroup = await Context.UserGroups.FirstOrDefaultAsync(g => g.Key == groupKey);
        return await Context.UserGroupHubFlowProjects.Where(u => u.UserGroupId == userGroup.UserGroupId)
            .Select(u => u.HubFlowProjectId)
            .ToListAsync();
    }

    /// <summary>
    /// Going through the access-checked lookup means an application held by another group throws
    /// here before anything is written.
    /// </summary>
    public async Task<HubFlowProject> AddOrUpdateHubFlowProjectAsync(string groupKey, string applicationId, string fileName)
    {
        var existing = await GetFlowProjectByAppIdAsync(groupKey, applicationId, true);
        var userGroup = await Context.UserGroups.FirstOrDefaultAsync(g => g.Key == groupKey);

        if (existing != null)
        {
            // The update path records the calling group and a UTC timestamp on the existing
            // project.
            existing.LastUpdatedByUserGroupId = userGroup.UserGroupId;
            existing.LastUpdated = DateTime.UtcNow;
            Context.HubFlowProjects.Update(existing);
        }
        else
        {
            // New projects start inactive with no activation time, and fileName becomes their
            // display name.
            existing = new HubFlowProject
            {
                ApplicationId = applicationId,
                DisplayName = fileName,
                LastUpdatedByUserGroupId = userGroup.UserGroupId,
                LastUpdated = DateTime.UtcNow,
                IsActive = false,
                LastActivated = null
            };
            await Context.HubFlowProjects.AddAsync(existing).ConfigureAwait(false);
            await Context.SaveChangesAsync().ConfigureAwait(false); // neccessary to get an ID for access-record
            
            // Links the new project to the creating group so later group-scoped lookups find it.
            var userGroupHubFlowProject = new UserGroupHubFlowProject
            {
                HubFlowProjectId = existing.HubFlowProjectId,
                UserGroupId = userGroup.UserGroupId
            };
            await Context.UserGroupHubFlowProjects.AddAsync(userGroupHubFlowProject).ConfigureAwait(false);
        }
        
        // Commits either the updated project or the new access link.
        await Context.SaveChangesAsync().ConfigureAwait(false);
        return existing;
    }

    public async Task RenameHubFlowProjectAsync(string groupKey, string applicationId, string name)
    {
        var hubFlowProjectExists = await GetFlowProjectByAppIdAsync(groupKey, applicationId);

        if (hubFlowProjectExists == null)
        {
            throw new Exception("There is no hub flow project with the given project ID.");
        }

        // The rename is only tracked here and reaches the database when the context is next saved.
        hubFlowProjectExists.DisplayName = name;
        Context.Update(hubFlowProjectExists);
    }

    public async Task RemoveHubFlowProjectAsync(HubFlowProject hubFlowProject)
    {
        if (hubFlowProject != null)
        {
            // Deletes every project sharing this ApplicationId directly in the database, outside
            // change tracking; a null argument does nothing.
            await Context.HubFlowProjects
                .Where(p => p.ApplicationId.Equals(hubFlowProject.ApplicationId))
                .ExecuteDeleteAsync();
        }
    }

    public async Task SetStartHubFlowProjectAsync(string groupKey, string applicationId)
    {
        var hubFlowProject = await GetFlowProjectByAppIdAsync(groupKey, applicationId).ConfigureAwait(false);

        if (hubFlowProject == null)
        {
            throw new InvalidOperationException("The requested application is not available in the database, please add the application before starting.");
        }

        // Marks the project active with a UTC activation time; nothing is saved in this method.
        hubFlowProject.IsActive = true;
        hubFlowProject.LastActivated = DateTime.UtcNow;
        Context.HubFlowProjects.Update(hubFlowProject);
    }

    public async Task<List<int>> GetUserGroupIdsForApplicationIdAsync(string applicationId)
    {
        // Not group-scoped: returns each distinct group linked to any project with this
        // application ID.
        return await Context.UserGroupHubFlowProjects
            .Where(u => u.HubFlowProject.ApplicationId == applicationId)
            .Select(u => u.UserGroupId)
            .Distinct()
            .ToListAsync();
    }

    public async Task SetStopHubFlowProjectAsync(string groupKey, string applicationId)
    {
        var hubFlowProject = await GetFlowProjectByAppIdAsync(groupKey, applicationId);

        if (hubFlowProject == null)
        {
            throw new InvalidOperationException("The requested application is not available in the database, please add the application before starting.");
        }

        // Clears only IsActive, so LastActivated keeps the time of the last start.
        hubFlowProject.IsActive = false;
        Context.HubFlowProjects.Update(hubFlowProject);
    }
}
