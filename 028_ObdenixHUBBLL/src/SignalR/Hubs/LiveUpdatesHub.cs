/*
 * Tracks SignalR connections and lets clients join or leave entity update groups after permission
 * checks. Three static concurrent dictionaries hold state shared by every hub instance: connection
 * info by connection id, connection ids by group name, and connection ids by flow key. Join
 * methods validate through the validation service, add the connection to the SignalR group, then
 * record it locally. Leave methods undo both steps and notify the remaining members. Flow watching
 * counts watchers per flow key and toggles a flow update flag when the first watcher arrives or
 * the last one leaves. A static event lets code publish keyed data and lets waiters await the
 * first matching key.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.BackgroundOperations;
using Obdenix.HUB.BLL.SignalR.Core;
using Obdenix.HUB.BLL.SignalR.Helpers;
using Obdenix.HUB.BLL.SignalR.Services;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Serilog;

namespace Obdenix.HUB.BLL.SignalR.Hubs;

public class LiveUpdatesHub : Hub
{
    private readonly ISignalrValidationService _signalrValidationService;
    private readonly IAuthSessionService _authSessionService;
    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// Connection id to its info. The entry is added on connect and removed on disconnect, before
    /// that connection's groups are cleaned up.
    /// </summary>
    private static readonly ConcurrentDictionary<string, ConnectionInfo> _connections = [];
    /// <summary>
    /// Group name to the ids of connections in it. Each set is locked on itself whenever it is read
    /// or changed, and a group's entry is dropped once its set becomes empty.
    /// </summary>
    internal static readonly ConcurrentDictionary<string, HashSet<string>> GroupsList = [];
    /// <summary>
    /// Flow key ("applicationId:projectFlowId") to the ids of connections watching it, locked and
    /// emptied the same way as the group sets.
    /// </summary>
    internal static readonly ConcurrentDictionary<string, HashSet<string>> FlowWatchersList = [];

    public async Task AddToBoxUpdateGroup(List<int> boxIds, bool provideUsersListInThisGroup)
    {
        var canJoin = await _signalrValidationService.CanCurrentUserJoinToBoxesUpdates(boxIds);
        if (!canJoin)
        {
            throw new HubException("User is not allowed to join the boxes live updates.");
        }

        // The IP group needs both checks, so sensitive info gates it. For example, a user who has
        // only BoxesManageUserGroup joins the Box and BoxPrivileged groups for each box, but not
        // BoxSystemInformation.
        var canSeeSensitiveBoxInfo = await CanCurrentUserSeeSensitiveBoxInfoAsync();
        var canSeeBoxIpAddress = canSeeSensitiveBoxInfo && await CanCurrentUserSeeBoxIpAddressAsync();
        // Rights are resolved once above, then every box is joined concurrently with the same
        // flags.
        var tasks = new List<Task>();
        foreach (var boxId in boxIds)
        {
            tasks.Add(AddToBoxUpdateGroupInternal(boxId, canSeeSensitiveBoxInfo, canSeeBoxIpAddress));
        }

        await Task.WhenAll(tasks);
    }

    private async Task AddToBoxUpdateGroupInternal(
        int boxId,
        bool joinPrivilegedGroup,
        bool joinSystemInformationGroup)
    {
        // Every permitted box always gets its normal group. The other two groups depend on the
        // flags.
        var normalGroupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.Box, boxId);
        await AddToGroup(normalGroupName);
        if (joinPrivilegedGroup)
        {
            var privilegedGroupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.BoxPrivileged, boxId);
            await AddToGroup(privilegedGroupName);
        }

        if (joinSystemInformationGroup)
        {
            var systemInformationGroupName =
                SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.BoxSystemInformation, boxId);
            await AddToGroup(systemInformationGroupName);
        }
    }

    public async Task RemoveFromBoxUpdateGroup(List<int> boxIds)
    {
        // All three group variants are left for every box, whether or not this connection joined
        // them. Each leave still sends UserLeftGroup to that group's other members.
        var tasks = new List<Task>();
        foreach (var boxId in boxIds)
        {
            tasks.Add(RemoveFromGroup(SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.Box, boxId)));
            tasks.Add(RemoveFromGroup(SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.BoxPrivileged, boxId)));
            tasks.Add(
                RemoveFromGroup(SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.BoxSystemInformation, boxId)));
        }

        await Task.WhenAll(tasks);
    }

    private async Task<bool> CanCurrentUserSeeSensitiveBoxInfoAsync()
    {
        // The security service is resolved per call. A null service or an unauthorized user yields
        // false.
        var security = _serviceProvider.GetService<Abstractions.Services.ISecurityService>();
        if (security is not { IsAuthorized: true })
        {
            return false;
        }

        // Rights are checked in order and the first match returns. Only BoxesManageUserGroup needs
        // all three lookups.
        if (await security.HasUserAccessRight(nameof(AccessRightEnum.BoxesManage)))
        {
            return true;
        }

        if (await security.HasUserAccessRight(nameof(AccessRightEnum.ManageAll)))
        {
            return true;
        }

        return await security.HasUserAccessRight(nameof(AccessRightEnum.BoxesManageUserGroup));
    }

    private async Task<bool> CanCurrentUserSeeBoxIpAddressAsync()
    {
        // Same as the sensitive check but without BoxesManageUserGroup, so group-level managers
        // never see IP addresses.
        var security = _serviceProvider.GetService<Abstractions.Services.ISecurityService>();
        if (security is not { IsAuthorized: true })
        {
            return false;
        }

        if (await security.HasUserAccessRight(nameof(AccessRightEnum.BoxesManage)))
        {
            return true;
        }

        return await security.HasUserAccessRight(nameof(AccessRightEnum.ManageAll));
    }

    public async Task AddToBoxesOverviewUpdateGroup(int userGroupId, bool provideUsersListInThisGroup)
    {
        var canJoin = await _signalrValidationService.CanCurrentUserJoinToBoxOverviewUpdates(userGroupId);
        if (!canJoin)
        {
            throw new HubException("User is not allowed to join the boxes of the current user group live updates.");
        }

        var groupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.BoxesOverview, userGroupId);
        await AddToGroup(groupName);
    }

    public async Task RemoveFromBoxesOverviewUpdateGroup(int userGroupId)
    {
        var groupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.BoxesOverview, userGroupId);
        await RemoveFromGroup(groupName);
    }


    public LiveUpdatesHub(
        ISignalrValidationService signalrValidationService,
        IAuthSessionService authSessionService,
        IServiceProvider serviceProvider)
    {
        _signalrValidationService = signalrValidationService;
        _authSessionService = authSessionService;
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Static, so a key published through any hub instance reaches every subscriber, including
    /// pending WaitForKeyAsync waiters.
    /// </summary>
    public static event LiveUpdatesHubEventHandler<HubEventArgs<object>> EventFired;

    public override async Task OnConnectedAsync()
    {
        // Registered first so later joins on this connection can find its info in _connections.
        AddConnection(Context.ConnectionId, new UserData
        {
            UserName = _authSessionService.UserName,
            UserId = _authSessionService.UserID,
        });

        // Add background operation group for the user's organization
        var organizationId = _authSessionService.OrganizationID ?? 0;
        // The connection joins its background operation group only at the SignalR level. The group
        // is not recorded in GroupsList or ConnectionInfo.Groups, so RemoveConnection never
        // announces leaving it.
        var backupGroup = BackgroundOperationGroupKey.For(organizationId, _authSessionService.UserID);
        await Groups.AddToGroupAsync(Context.ConnectionId, backupGroup);

        await base.OnConnectedAsync();
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        // Local bookkeeping is cleared before the base disconnect handling runs.
        await RemoveConnection(Context.ConnectionId);

        Context.Items["Groups"] = Groups;
        await base.OnDisconnectedAsync(exception);
    }

    private async Task AddToGroup(string groupName)
    {
        // The SignalR join happens first. AddGroup then records it only if the connection is still
        // present in _connections.
        await Groups.AddToGroupAsync(Context.ConnectionId, groupName);
        AddGroup(Context.ConnectionId, groupName);
    }

    private async Task RemoveFromGroup(string groupName)
    {
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, groupName);
        // Indexing _connections throws KeyNotFoundException when this connection has no entry.
        await RemoveGroup(_connections[Context.ConnectionId], groupName);
    }

    private void AddConnection(string connectionId, UserData userData)
    {
        var connectionInfo = new ConnectionInfo
        {
            ConnectionId = connectionId,
            UserData = userData
        };

        // TryAdd keeps an existing entry for the same id and does not overwrite it.
        _connections.TryAdd(connectionId, connectionInfo);
    }

    private async Task RemoveConnection(string connectionId)
    {
        // The entry is removed before its groups are walked. Because of that, RemoveGroup's lookup
        // fails and never changes connection.Groups while the foreach enumerates it.
        if (_connections.TryRemove(connectionId, out var connection))
        {
            foreach (var group in connection.Groups)
            {
                await RemoveGroup(connection, group);
            }

            // Cleanup flow watchers for this connection
            await CleanupFlowWatchersAsync(connectionId, connection);
        }
    }

    private async Task CleanupFlowWatchersAsync(string connectionId, ConnectionInfo connection)
    {
        foreach (var flowKey in connection.WatchedFlows)
        {
            if (FlowWatchersList.TryGetValue(flowKey, out var watchers))
            {
                bool lastWatcher;
                // Removal and the emptiness check share one lock, so exactly one remover sees the
                // count reach zero. The flag call is awaited after the lock, because C# does not
                // allow await inside a lock statement.
                lock (watchers)
                {
                    watchers.Remove(connectionId);
                    lastWatcher = watchers.Count == 0;
                    if (lastWatcher)
                    {
                        FlowWatchersList.TryRemove(flowKey, out _);
                    }
                }

                if (lastWatcher)
                {
                    // The key splits at the first colon only. For example, "12:34" gives
                    // application "12" and flow "34".
                    var parts = flowKey.Split(':', 2);
                    if (parts.Length == 2)
                    {
                        await SetFlowUpdateFlagAsync(parts[0], parts[1], false);
                    }
                }
            }
        }
    }

    private static void AddGroup(string connectionId, string groupName)
    {
        // Adds connection to groupsList
        if (_connections.TryGetValue(connectionId, out var info))
        {
            // The connection's own group set is updated without a lock.
            info.Groups.Add(groupName);

            // A new group starts with a one-element set. An existing set gets the id added under
            // its own lock, and the same instance is returned.
            GroupsList.AddOrUpdate(groupName,
                _ => [connectionId],
                (_, groupConnections) =>
                {
                    lock (groupConnections)
                    {
                        groupConnections.Add(connectionId);
                    }

                    return groupConnections;
                });
        }
    }

    private async Task RemoveGroup(ConnectionInfo connectionInfo, string groupName)
    {
        // Removes connection from groupsList
        if (_connections.TryGetValue(connectionInfo.ConnectionId, out var info))
        {
            // This lookup is skipped when the connection was already removed from _connections, as
            // it is during disconnect.
            info.Groups.Remove(groupName);
        }

        if (GroupsList.TryGetValue(groupName, out var groupConnections))
        {
            lock (groupConnections)
            {
                groupConnections.Remove(connectionInfo.ConnectionId);
                if (groupConnections.Count == 0)
                {
                    // Done inside the lock so the emptiness check and the removal of the key
                    // happen together.
                    GroupsList.TryRemove(groupName, out _);
                }
            }
        }

        // Send user left group event to all clients in group with connection data
        await Clients.OthersInGroup(groupName).SendAsync("UserLeftGroup", connectionInfo.UserData);
    }

    /// <summary>
    /// Copies the ids under the lock, then yields lazily. Lookups run when the caller enumerates,
    /// and ids with no _connections entry are skipped.
    /// </summary>
    private static IEnumerable<ConnectionInfo> GetConnectionsByGroup(string groupName)
    {
        if (GroupsList.TryGetValue(groupName, out var connectionIds))
        {
            string[] snapshot;
            lock (connectionIds)
            {
                snapshot = connectionIds.ToArray();
            }

            foreach (var connectionId in snapshot)
                if (_connections.TryGetValue(connectionId, out var connectionInfo))
                {
                    yield return connectionInfo;
                }
        }
    }

    public static ConnectionInfo GetConnection(string connectionId)
    {
        // Returns null when the id is unknown.
        return !_connections.TryGetValue(connectionId, out var connection) ? null : connection;
    }

    public void PublishEventByKey(string key, object data)
    {
        PublishEvent(key, data);
    }

    private static void PublishEvent<T>(string key, T data)
    {
        // Handlers run synchronously on the caller's thread. With no subscribers, nothing happens.
        EventFired?.Invoke(new HubEventArgs<object>(key, data));
    }

    public static Task<T> WaitForKeyAsync<T>(string key, CancellationToken cancellationToken = default)
    {
        // RunContinuationsAsynchronously keeps the awaiting code from running inline inside the
        // publisher's event invocation.
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        LiveUpdatesHubEventHandler<HubEventArgs<object>> wrapper = null!;

        // The handler unsubscribes itself on the first matching key, so later events with that key
        // are ignored. Data is cast straight to T.
        wrapper = args =>
        {
            if (args.Key == key)
            {
                EventFired -= wrapper;
                tcs.TrySetResult((T)args.Data);
            }
        };

        // The default token is never registered because it cannot be canceled. Cancelling
        // unsubscribes the handler and cancels the task.
        if (cancellationToken != CancellationToken.None)
        {
            cancellationToken.Register(() =>
            {
                EventFired -= wrapper;
                tcs.TrySetCanceled();
            });
        }

        // Only events published after this subscription can complete the task.
        EventFired += wrapper;
        return tcs.Task;
    }

    public async Task AddToFlowProjectsUpdateGroup(int userGroupId, bool provideUsersListInThisGroup)
    {
        var canJoin = await _signalrValidationService.CanCurrentUserJoinToFlowProjectsUpdates(userGroupId);
        if (!canJoin)
        {
            throw new HubException("User is not allowed to join the flow projects live updates.");
        }

        var groupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.FlowProjects, userGroupId);
        await AddToGroup(groupName);
    }

    public async Task RemoveFromFlowProjectsUpdateGroup(int userGroupId)
    {
        var groupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.FlowProjects, userGroupId);
        await RemoveFromGroup(groupName);
    }

    public async Task WatchFlow(string applicationId, string projectFlowId)
    {
        // Same key format that CleanupFlowWatchersAsync splits apart again.
        var flowKey = $"{applicationId}:{projectFlowId}";
        var connectionId = Context.ConnectionId;
        var isFirst = false;
        // isFirst is set when the key is new, or when an existing set is found empty. Only the
        // first watcher turns the flow update flag on.
        FlowWatchersList.AddOrUpdate(flowKey,
            _ =>
            {
                isFirst = true;
                return [connectionId];
            },
            (_, watchers) =>
            {
                lock (watchers)
                {
                    if (watchers.Count == 0) isFirst = true;
                    watchers.Add(connectionId);
                }

                return watchers;
            });

        // Track flow watch on connection for cleanup
        if (_connections.TryGetValue(connectionId, out var connInfo))
        {
            // Recorded so that a disconnect without UnwatchFlow still releases this watch.
            connInfo.WatchedFlows.Add(flowKey);
        }

        if (isFirst)
        {
            await SetFlowUpdateFlagAsync(applicationId, projectFlowId, true);
        }
    }

    public async Task UnwatchFlow(string applicationId, string projectFlowId)
    {
        var flowKey = $"{applicationId}:{projectFlowId}";
        var connectionId = Context.ConnectionId;
        var lastWatcher = false;
        // The id is removed under the set's lock. The caller that empties the set drops the key
        // and becomes the one that turns the flag off.
        if (FlowWatchersList.TryGetValue(flowKey, out var watchers))
        {
            lock (watchers)
            {
                watchers.Remove(connectionId);
                if (watchers.Count == 0)
                {
                    FlowWatchersList.TryRemove(flowKey, out _);
                    lastWatcher = true;
                }
            }
        }

        // Remove flow watch from connection
        if (_connections.TryGetValue(connectionId, out var conn))
        {
            conn.WatchedFlows.Remove(flowKey);
        }

        if (lastWatcher)
        {
            await SetFlowUpdateFlagAsync(applicationId, projectFlowId, false);
        }
    }

    /// <summary>
    /// The flow management service and the pipe name are looked up per call. If either is null the
    /// call does nothing, and any exception is logged rather than rethrown, so hub calls and
    /// disconnects still complete.
    /// </summary>
    private async Task SetFlowUpdateFlagAsync(string applicationId, string projectFlowId, bool enabled)
    {
        try
        {
            var service = _serviceProvider.GetService(typeof(IFlowManagementService)) as IFlowManagementService;
            var pipeName = Obdenix.HUB.BLL.HostedServices.NamedPipeServerHostedService.PipeName;

            if (service != null && pipeName != null)
            {
                await service.SetFlowUpdateFlagAsync(applicationId, projectFlowId, enabled, pipeName);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to set flow update flag for {ApplicationId}:{ProjectFlowId} to {Enabled}",
                applicationId, projectFlowId, enabled);
        }
    }

    [HUBAuthorize(new[] { AccessRightEnum.Lists, AccessRightEnum.Users }, false)]
    public async Task AddToListUpdateGroup(int sharedVariableListId, bool provideUsersListInThisGroup)
    {
        var canJoin =
            await _signalrValidationService.CanCurrentUserJoinToListUpdates(sharedVariableListId);
        if (!canJoin)
        {
            // Stop the joining process and provide error feedback to user - on client side
            throw new HubException("User is not allowed to join the list live updates.");
        }

        // Bind connection to group - for live updates
        var groupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.List, sharedVariableListId);
        await AddToGroup(groupName);

        // The reply to the caller is either the other users in the group or just the group name.
        object data;
        if (provideUsersListInThisGroup)
        {
            var currentUserName = _authSessionService.UserName;
            // The group already includes this connection, so the current user is filtered out by
            // name, ignoring case. Distinct compares UserData records by value, so a user with two
            // connections appears once.
            var usersList = GetConnectionsByGroup(groupName)
                .Where(i => !string.Equals(i.UserData.UserName, currentUserName, StringComparison.OrdinalIgnoreCase))
                .Select(x => x.UserData)
                .Distinct()
                .ToList();

            data = usersList;
        }
        else
        {
            data = groupName;
        }

        await Clients.Caller.SendAsync(
            "ListGroupJoinConfirmed",
            data);

        // Other members are told this user joined. The indexer throws if this connection has no
        // _connections entry.
        await Clients.OthersInGroup(groupName).SendAsync(
            "UserJoinedListGroup",
            _connections[Context.ConnectionId].UserData);
    }

    [HUBAuthorize(new[] { AccessRightEnum.Lists, AccessRightEnum.Users }, false)]
    public async Task RemoveFromListUpdateGroup(int sharedVariableListId)
    {
        var groupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.List, sharedVariableListId);
        await RemoveFromGroup(groupName);
    }

    public async Task AddToVariablesUpdateGroup(int userGroupId, bool provideUsersListInThisGroup)
    {
        var canJoin =
            await _signalrValidationService.CanCurrentUserJoinToUserGroupVariablesUpdates(userGroupId);
        if (!canJoin)
        {
            // Stop the joining process and provide error feedback to user - on client side
            throw new HubException("User is not allowed to join the variables of the current user group live updates.");
        }

        // Bind connection to group - for live updates
        var groupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.Variable, userGroupId);
        await AddToGroup(groupName);
    }

    public async Task RemoveFromVariablesUpdateGroup(int userGroupId)
    {
        var groupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.Variable, userGroupId);
        await RemoveFromGroup(groupName);
    }

    // WebRuntimes hub methods
    public async Task AddToWebRuntimesUpdateGroup(int userGroupId, bool provideUsersListInThisGroup)
    {
        var canJoin = await _signalrValidationService.CanCurrentUserJoinToWebRuntimesUpdates(userGroupId);
        if (!canJoin)
        {
            throw new HubException("User is not allowed to join the web runtimes live updates.");
        }

        var groupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.WebRuntimes, userGroupId);
        await AddToGroup(groupName);
    }

    public async Task RemoveFromWebRuntimesUpdateGroup(int userGroupId)
    {
        var groupName = SignalrHelper.GetGroupNameForEnum(SignalrEntityEnum.WebRuntimes, userGroupId);
        await RemoveFromGroup(groupName);
    }
}
