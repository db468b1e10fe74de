/*
 * Gives data access to web runtime projects, their running instances and per-instance variables
 * through the EF Core context held by the base repository. Group-scoped reads first turn a group
 * key into the list of project ids linked to that group, then filter projects or instances by that
 * list. A record that exists but lies outside the list raises UnauthorizedAccessException instead
 * of returning null. Methods that only change tracked entities leave saving to the caller, the add
 * methods save at once, and the remove methods delete directly in the database.
 */
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

/// <summary>
/// Reaches the database through the Context supplied by the generic repository base, so all methods
/// here share one context and its change tracking.
/// </summary>
public class WebRuntimeProjectRepository(ObdenixHubDataBaseContext context)
    : Repository<ObdenixLinkProject>(context)
{
    /// <summary>
    /// Returns every project with its group link rows, with no group filtering.
    /// </summary>
    public Task<List<ObdenixLinkProject>> GetWebRuntimeProjectsAsync()
    {
        return Context.ObdenixLinkProjects
            .Include(p => p.UserGroupObdenixLinkProjects)
            .ToListAsync();
    }

    /// <summary>
    /// Only the first membership row found for the user is read, so the projects come from a single
    /// group; a user with no membership gets an empty list.
    /// </summary>
    public async Task<List<ObdenixLinkProject>> GetWebRuntimeProjectsForUserAsync(int userId)
    {
        var userGroupUser = await Context.UserGroupUsers
            .Where(u => u.UserId == userId)
            .Include(u => u.UserGroup)
            .ThenInclude(g => g.UserGroupObdenixLinkProjects)
            .ThenInclude(p => p.ObdenixLinkProject)
            .ThenInclude(p => p.ObdenixLinkInstances)
            .FirstOrDefaultAsync();

        // Null when no membership exists, and the next step turns that into an empty list.
        var group = userGroupUser?.UserGroup;

        return group is null
            ? []
            : [.. group.UserGroupObdenixLinkProjects.Select((p) => { return p.ObdenixLinkProject; })];
    }

    /// <summary>
    /// Returns the matching project when it belongs to the caller's group, and null when no project
    /// anywhere has the application id.
    /// </summary>
    public async Task<ObdenixLinkProject> GetProjectByAppIdAsync(string groupKey, string applicationId, bool includeChildren = false)
    {
        IQueryable<ObdenixLinkProject> queryable;
        // An unknown group key gives an empty id list, so no project can match below.
        var projectIds = await GetProjectIdsForUserGroupAsync(groupKey);

        queryable = Context.ObdenixLinkProjects
            .Include((p) => p.ObdenixLinkInstances)
            .AsQueryable();

        // Group link rows are loaded only on request, while instances are always loaded.
        if (includeChildren)
        {
            queryable = queryable.Include(p => p.UserGroupObdenixLinkProjects);
        }

        var project = await queryable
            .Where(h => projectIds.Contains(h.ObdenixLinkProjectId) && h.ApplicationId == applicationId)
            .FirstOrDefaultAsync();
        // Example: the group is linked to projects 3 and 7, and application id "a" belongs to
        // project 9. The filtered query finds nothing but the unfiltered check does, so the call
        // throws rather than returning null.
        if (project is null && await Context.ObdenixLinkProjects.AnyAsync(h => h.ApplicationId == applicationId))
        {
            throw new UnauthorizedAccessException("The requested web runtime already exists. Your user group does not have access to it. Please contact an administrator for changing access rights.");
        }
        return project;
    }

    /// <summary>
    /// True only when the project id is among those linked to the group; an unknown key gives
    /// false.
    /// </summary>
    public async Task<bool> IsProjectAccessibleAsync(string groupKey, int webRuntimeProjectId)
    {
        var projectIds = await GetProjectIdsForUserGroupAsync(groupKey);
        return projectIds.Contains(webRuntimeProjectId);
    }

    /// <summary>
    /// Projects whose source blob head id is null are left out.
    /// </summary>
    public Task<List<ObdenixLinkProject>> GetAllWithSourceFileAsync()
    {
        return Context.ObdenixLinkProjects
            .Where(p => p.SourceBlobHeadId != null)
            .ToListAsync();
    }

    /// <summary>
    /// Runs two queries: one finds the group by key, the other reads the project ids from its link
    /// rows. A missing group ends early with an empty list.
    /// </summary>
    public async Task<List<int>> GetProjectIdsForUserGroupAsync(string groupKey)
    {
        var group = await Context.UserGroups.FirstOrDefaultAsync(g => g.Key == groupKey);
        if (group is null)
        {
            return [];
        }

        return await Context.UserGroupObdenixLinkProjects
            .Where(u => u.UserGroupId == group.UserGroupId)
            .Select(u => u.ObdenixLinkProjectId)
            .ToListAsync();
    }

    /// <summary>
    /// Saves twice, first creating the project and then linking it to the group that created it.
    /// </summary>
    public async Task<ObdenixLinkProject> AddWebRuntimeProjectAsync(string groupKey, string applicationId, string displayName, long? sourceBlobHeadId, byte[]? thumbnail)
    {
        // The group's id serves both as the last updater and as the owner in the link row.
        var userGroup = await Context.UserGroups.FirstOrDefaultAsync(g => g.Key == groupKey);

        var project = new ObdenixLinkProject
        {
            ApplicationId = applicationId,
            DisplayName = displayName,
            SourceBlobHeadId = sourceBlobHeadId,
            Thumbnail = thumbnail,
            LastUpdatedByUserGroupId = userGroup.UserGroupId,
            LastUpdated = DateTime.UtcNow
        };

        // The first save is needed so the database assigns ObdenixLinkProjectId before the link
        // row below refers to it. A failure between the two saves leaves a project with no group
        // link.
        await Context.ObdenixLinkProjects.AddAsync(project).ConfigureAwait(false);
        await Context.SaveChangesAsync().ConfigureAwait(false);

        var userGroupProject = new UserGroupObdenixLinkProject
        {
            ObdenixLinkProjectId = project.ObdenixLinkProjectId,
            UserGroupId = userGroup.UserGroupId
        };
        await Context.UserGroupObdenixLinkProjects.AddAsync(userGroupProject).ConfigureAwait(false);

        await Context.SaveChangesAsync().ConfigureAwait(false);

        return project;
    }

    /// <summary>
    /// The null check guards the Value access; an empty id collection matches nothing.
    /// </summary>
    public Task<List<ObdenixLinkProject>> GetBySourceBlobHeadIdsAsync(ICollection<long> sourceBlobHeadIds)
    {
        return Context.ObdenixLinkProjects
            .Where(p => p.SourceBlobHeadId != null && sourceBlobHeadIds.Contains(p.SourceBlobHeadId.Value))
            .ToListAsync();
    }

    /// <summary>
    /// The access rules of GetProjectByAppIdAsync apply, so a project owned by another group throws
    /// UnauthorizedAccessException. The new name is only marked for update and is written when the
    /// caller saves.
    /// </summary>
    public async Task RenameWebRuntimeProjectAsync(string groupKey, string applicationId, string name)
    {
        var project = await GetProjectByAppIdAsync(groupKey, applicationId);
        if (project is null)
        {
            throw new Exception("There is no web runtime project with the given application ID.");
        }

        project.DisplayName = name;
        Context.Update(project);
    }

    /// <summary>
    /// Deletes by application id, so every project row sharing it is removed. The delete runs in
    /// the database at once, without SaveChanges, and entities the context already tracks are not
    /// updated. A null project does nothing.
    /// </summary>
    public async Task RemoveWebRuntimeProjectAsync(ObdenixLinkProject project)
    {
        if (project is not null)
        {
            await Context.ObdenixLinkProjects
                .Where(p => p.ApplicationId.Equals(project.ApplicationId))
                .ExecuteDeleteAsync();
        }
    }

    /// <summary>
    /// Distinct keeps one entry per group even when several link rows match.
    /// </summary>
    public async Task<List<int>> GetUserGroupIdsForApplicationIdAsync(string applicationId)
    {
        return await Context.UserGroupObdenixLinkProjects
            .Where(u => u.ObdenixLinkProject.ApplicationId == applicationId)
            .Select(u => u.UserGroupId)
            .Distinct()
            .ToListAsync();
    }

    /// <summary>
    /// No group check here; returns null when no project has the id.
    /// </summary>
    public Task<ObdenixLinkProject> GetByApplicationIdAsync(string applicationId)
    {
        return Context.ObdenixLinkProjects
            .FirstOrDefaultAsync(p => p.ApplicationId == applicationId);
    }

    public Task<List<ObdenixLinkInstance>> GetAllInstancesAsync()
    {
        return Context.ObdenixLinkInstances
            .Include((i) => i.ObdenixLinkProject)
            .ToListAsync();
    }

    /// <summary>
    /// Follows the same pattern as GetProjectByAppIdAsync: null when the instance id is unknown,
    /// UnauthorizedAccessException when it exists under a project outside the group. The owning
    /// project and its sibling instances are loaded with the result.
    /// </summary>
    public async Task<ObdenixLinkInstance> GetInstanceByIdAsync(string groupKey, string instanceId)
    {
        var projectIds = await GetProjectIdsForUserGroupAsync(groupKey);

        var instance = await Context.ObdenixLinkInstances
            .Include(i => i.ObdenixLinkProject).ThenInclude(p => p.ObdenixLinkInstances)
            .Where(i => projectIds.Contains(i.ObdenixLinkProjectId) && i.InstanceId == instanceId)
            .FirstOrDefaultAsync();
        if (instance is null && await Context.ObdenixLinkInstances.AnyAsync(i => i.InstanceId == instanceId))
        {
            throw new UnauthorizedAccessException("The requested web runtime instance exists. Your user group does not have access to it. Please contact an administrator for changing access rights.");
        }
        return instance;
    }

    /// <summary>
    /// The public id is a new GUID in "N" format, 32 hex digits without hyphens. The instance
    /// starts inactive and is saved at once, so its database id is set on return.
    /// </summary>
    public async Task<ObdenixLinkInstance> AddInstanceAsync(int webRuntimeProjectId)
    {
        var instance = new ObdenixLinkInstance
        {
            ObdenixLinkProjectId = webRuntimeProjectId,
            InstanceId = Guid.NewGuid().ToString("N"),
            Name = await BuildDefaultInstanceNameAsync(webRuntimeProjectId).ConfigureAwait(false),
            IsActive = false,
            CreatedAt = DateTime.UtcNow
        };

        await Context.ObdenixLinkInstances.AddAsync(instance).ConfigureAwait(false);
        await Context.SaveChangesAsync().ConfigureAwait(false);

        return instance;
    }

    /// <summary>
    /// Duplicate variable names for one instance would make ToDictionaryAsync throw.
    /// </summary>
    public async Task<Dictionary<string, string>> GetInstanceVariablesAsync(int webRuntimeInstanceId)
    {
        return await Context.ObdenixLinkInstanceVariables
            .Where(v => v.ObdenixLinkInstanceId == webRuntimeInstanceId)
            .ToDictionaryAsync(v => v.Name, v => v.Value)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Replaces the whole variable set: every existing row is marked for removal and the given
    /// pairs are added, so a key whose value is null ends up deleted. Nothing is saved here; the
    /// removals and additions take effect together on the caller's SaveChanges.
    /// </summary>
    public async Task SetInstanceVariablesAsync(int webRuntimeInstanceId, IDictionary<string, string> values)
    {
        var existingVariables = await Context.ObdenixLinkInstanceVariables
            .Where(v => v.ObdenixLinkInstanceId == webRuntimeInstanceId)
            .ToListAsync()
            .ConfigureAwait(false);

        Context.ObdenixLinkInstanceVariables.RemoveRange(existingVariables);

        foreach (var value in values)
        {
            if (value.Value is not null)
            {
                await Context.ObdenixLinkInstanceVariables.AddAsync(new ObdenixLinkInstanceVariable
                {
                    ObdenixLinkInstanceId = webRuntimeInstanceId,
                    Name = value.Key,
                    Value = value.Value,
                    UpdatedAt = DateTime.UtcNow
                }).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Builds "&lt;project name&gt; #&lt;n&gt;" with the lowest free n, compared case-insensitively
    /// against the names of the project's existing instances. Example: display name "Plant.PBMX"
    /// loses its suffix and becomes "Plant"; with "plant #1" and "Plant #2" taken, the result is
    /// "Plant #3". A missing project falls back to a fixed name.
    /// </summary>
    private async Task<string> BuildDefaultInstanceNameAsync(int webRuntimeProjectId)
    {
        const string suffix = ".pbmx";
        var project = await Context.ObdenixLinkProjects
            .FirstOrDefaultAsync(p => p.ObdenixLinkProjectId == webRuntimeProjectId)
            .ConfigureAwait(false);

        var projectName = project?.DisplayName ?? "Obdenix LINK";
        if (projectName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
        {
            // The range drops exactly the suffix's length from the end.
            projectName = projectName[..^suffix.Length];
        }

        var usedNames = new HashSet<string>(
            await Context.ObdenixLinkInstances
                .Where(i => i.ObdenixLinkProjectId == webRuntimeProjectId && i.Name != null)
                .Select(i => i.Name)
                .ToListAsync()
                .ConfigureAwait(false),
            StringComparer.OrdinalIgnoreCase);

        var index = 1;
        while (usedNames.Contains($"{projectName} #{index}"))
        {
            index++;
        }

        return $"{projectName} #{index}";
    }

    /// <summary>
    /// The access rules of GetInstanceByIdAsync apply; the name change is tracked and saved only
    /// when the caller saves.
    /// </summary>
    public async Task RenameInstanceAsync(string userGroupKey, string instanceId, string name)
    {
        var instance = await GetInstanceByIdAsync(userGroupKey, instanceId).ConfigureAwait(false);
        if (instance is null)
        {
            throw new Exception("There is no web runtime instance with the given id.");
        }

        instance.Name = name;
    }

    /// <summary>
    /// Deletes the single row by database id at once, bypassing change tracking; a null instance
    /// does nothing.
    /// </summary>
    public async Task RemoveInstanceAsync(ObdenixLinkInstance instance)
    {
        if (instance is not null)
        {
            await Context.ObdenixLinkInstances
                .Where(i => i.ObdenixLinkInstanceId == instance.ObdenixLinkInstanceId)
                .ExecuteDeleteAsync();
        }
    }

    public Task<int> CountInstancesAsync(int webRuntimeProjectId)
    {
        return Context.ObdenixLinkInstances.CountAsync(i => i.ObdenixLinkProjectId == webRuntimeProjectId);
    }

    /// <summary>
    /// LastActivated is set only on activation, so deactivating keeps the last activation time.
    /// </summary>
    public void SetInstanceActive(ObdenixLinkInstance instance, bool isActive)
    {
        instance.IsActive = isActive;
        if (isActive)
        {
            instance.LastActivated = DateTime.UtcNow;
        }

        Context.ObdenixLinkInstances.Update(instance);
    }

    /// <summary>
    /// Finds the groups linked to whichever project owns the instance, one entry per group.
    /// </summary>
    public async Task<List<int>> GetUserGroupIdsForInstanceIdAsync(string instanceId)
    {
        return await Context.UserGroupObdenixLinkProjects
            .Where(u => u.ObdenixLinkProject.ObdenixLinkInstances.Any(i => i.InstanceId == instanceId))
            .Select(u => u.UserGroupId)
            .Distinct()
            .ToListAsync();
    }
}
