using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

/// <summary>
/// Live-session + history tracking for Web-Runtime client devices, one row per (instance,
/// device) pair, upserted in lock-step with the foreground WebSocket.
/// </summary>
public class WebRuntimeClientConnectionRepository : Repository<ObdenixLinkClientConnection>
{
    public WebRuntimeClientConnectionRepository(ObdenixHubDataBaseContext context) : base(context)
    {
    }

    /// <summary>
    /// Upserts row for (instance, device) and, if <paramref name="userId"/> is set, binds the
    /// authenticated user (covers the fresh /connect and the /auth-refresh re-bind).
    /// Returns the row id, or null when the instance does not exist.
    /// </summary>
    public async Task<long?> RecordConnectAsync(string instanceId, int webRuntimeDeviceId, int? userId = null)
    {
        var webRuntimeInstanceRowId = await ResolveInstanceRowIdAsync(instanceId).ConfigureAwait(false);
        // An unknown instance writes nothing, and the caller sees null rather than an exception.
        if (webRuntimeInstanceRowId is null)
            return null;

        var existingId = await FindRowIdAsync(webRuntimeInstanceRowId.Value, webRuntimeDeviceId).ConfigureAwait(false);
        // One timestamp is shared by every field set in this call, so ConnectedAt and
        // DisconnectedAt match exactly on a new row.
        var now = DateTime.UtcNow;

        if (existingId is not null)
        {
            // Only the id was fetched above, so the entity is loaded here to be tracked and
            // updated by SaveChangesAsync.
            var existing = await Context.ObdenixLinkClientConnections
                .FirstAsync(c => c.ObdenixLinkClientConnectionId == existingId.Value).ConfigureAwait(false);
            // OpenSessions counts concurrent sessions on this pair, so a second tab from the same
            // device adds to the existing row rather than adding a row.
            existing.OpenSessions += 1;
            existing.ConnectedAt = now;
            // Clearing the flag ends the denied rate-limit window for this pair, and the row shows
            // as a normal session again.
            existing.WasDenied = false;
            // Re-bind on /auth-refresh (userId set); leave the existing binding when null.
            if (userId is not null)
                existing.UserId = userId;
            await Context.SaveChangesAsync().ConfigureAwait(false);
            return existingId;
        }

        var connection = new ObdenixLinkClientConnection
        {
            ObdenixLinkInstanceId = webRuntimeInstanceRowId.Value,
            ObdenixLinkDeviceId = webRuntimeDeviceId,
            OpenSessions = 1,
            ConnectedAt = now,
            DisconnectedAt = now,
            WasDenied = false,
            UserId = userId
        };
        await Context.ObdenixLinkClientConnections.AddAsync(connection).ConfigureAwait(false);
        await Context.SaveChangesAsync().ConfigureAwait(false);
        // The id is populated by SaveChangesAsync, so it must be read after the save and not
        // before.
        return connection.ObdenixLinkClientConnectionId;
    }

    /// <summary>
    /// Writes the 403-denied marker, rate-limited to once per hour per (instance, device):
    /// a display looping on a stale pairing must not turn this into a write storm.
    /// </summary>
    public async Task<bool> RecordDeniedAsync(string instanceId, int webRuntimeDeviceId)
    {
        var webRuntimeInstanceRowId = await ResolveInstanceRowIdAsync(instanceId).ConfigureAwait(false);
        // An unknown instance returns false, which is the only false result. Skipped and written
        // markers both return true.
        if (webRuntimeInstanceRowId is null)
            return false;

        var existing = await Context.ObdenixLinkClientConnections
            .Where(c => c.ObdenixLinkInstanceId == webRuntimeInstanceRowId.Value
                        && c.ObdenixLinkDeviceId == webRuntimeDeviceId)
            .Select(c => new { c.ObdenixLinkClientConnectionId, c.WasDenied, c.ConnectedAt })
            .FirstOrDefaultAsync().ConfigureAwait(false);

        // The skip applies only while the row is already marked denied and its ConnectedAt is
        // under an hour old. ConnectedAt doubles as the time of the last denied write. For
        // example, with a denial written at minute 0, a retry at minute 40 returns true without
        // writing, and a retry at minute 65 writes again.
        if (existing is not null && existing.WasDenied
            && DateTime.UtcNow - existing.ConnectedAt < DeniedWriteInterval)
            return true;

        var now = DateTime.UtcNow;
        if (existing is not null)
        {
            // The earlier query projected an anonymous type that is not tracked. Loading the
            // entity is required for the update to be saved.
            var entity = await Context.ObdenixLinkClientConnections
                .FirstAsync(c => c.ObdenixLinkClientConnectionId == existing.ObdenixLinkClientConnectionId)
                .ConfigureAwait(false);
            entity.WasDenied = true;
            // This stamp is what the hourly check above reads on the next attempt. A successful
            // connect also rewrites it, but that connect clears WasDenied, so the next denial
            // always writes.
            entity.ConnectedAt = now;
            entity.DisconnectedAt = now;
        }
        else
        {
            await Context.ObdenixLinkClientConnections.AddAsync(new ObdenixLinkClientConnection
            {
                ObdenixLinkInstanceId = webRuntimeInstanceRowId.Value,
                ObdenixLinkDeviceId = webRuntimeDeviceId,
                OpenSessions = 0,
                ConnectedAt = now,
                DisconnectedAt = now,
                WasDenied = true
            }).ConfigureAwait(false);
        }

        await Context.SaveChangesAsync().ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Ends one session of the row (its foreground WebSocket closed): one open session fewer, and
    /// the row's disconnect time is now. An unknown row is ignored.
    /// </summary>
    public async Task CloseConnectionAsync(long connectionId)
    {
        var connection = await Context.ObdenixLinkClientConnections
            .FirstOrDefaultAsync(c => c.ObdenixLinkClientConnectionId == connectionId).ConfigureAwait(false);
        if (connection == null)
            return;

        connection.OpenSessions = Math.Max(0, connection.OpenSessions - 1);
        connection.DisconnectedAt = DateTime.UtcNow;
        await Context.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Closes every open session, as after a restart, when no runtime sends its disconnects.
    /// </summary>
    public async Task CloseAllOpenConnectionsAsync()
    {
        var now = DateTime.UtcNow;
        var open = await Context.ObdenixLinkClientConnections
            .Where(c => c.OpenSessions > 0).ToListAsync().ConfigureAwait(false);
        foreach (var connection in open)
        {
            connection.OpenSessions = 0;
            connection.DisconnectedAt = now;
        }

        await Context.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Per-device count of distinct instances with at least one open session — a
    /// single-instance device that opens a second tab stays "1 instance".
    /// </summary>
    public async Task<Dictionary<int, int>> GetOpenInstanceCountsByDeviceAsync()
    {
        // Distinct collapses repeated (device, instance) pairs before counting, so two tabs on one
        // instance still count as one instance.
        var pairs = await Context.ObdenixLinkClientConnections
            .Where(c => c.OpenSessions > 0)
            .Select(c => new { c.ObdenixLinkDeviceId, c.ObdenixLinkInstanceId })
            .Distinct()
            .ToListAsync().ConfigureAwait(false);

        return pairs.GroupBy(p => p.ObdenixLinkDeviceId)
            .ToDictionary(g => g.Key, g => g.Count());
    }

    /// <summary>
    /// Most recent disconnect (or, without one, connect) per device across ALL instances —
    /// the fleet list's "last seen" fallback.
    /// </summary>
    public async Task<Dictionary<int, DateTime>> GetLastDisconnectByDeviceAsync()
    {
        // Rows are materialised and grouped in memory. The work therefore grows with the whole
        // table, not with the number of devices.
        var rows = await Context.ObdenixLinkClientConnections
            .Select(c => new { c.ObdenixLinkDeviceId, Last = c.DisconnectedAt ?? c.ConnectedAt })
            .ToListAsync().ConfigureAwait(false);

        return rows.GroupBy(r => r.ObdenixLinkDeviceId)
            .ToDictionary(g => g.Key, g => g.Max(r => r.Last));
    }

    /// <summary>
    /// Boards per device (instance + project), fleet-wide — the "where is it used" column.
    /// </summary>
    public Task<List<WebRuntimeDeviceBoard>> GetBoardsByDeviceAsync()
        => Context.ObdenixLinkClientConnections
            .Select(c => new WebRuntimeDeviceBoard
            {
                DeviceId = c.ObdenixLinkDeviceId,
                InstanceName = c.ObdenixLinkInstance!.Name,
                ProjectName = c.ObdenixLinkInstance.ObdenixLinkProject!.DisplayName
            })
            .ToListAsync();

    /// <summary>
    /// Current user per device from sessions with a bound user, preferring sessions that are
    /// actually open, then the most recent connect.
    /// </summary>
    public async Task<Dictionary<int, string?>> GetCurrentUserNamesByDeviceAsync()
    {
        var rows = await Context.ObdenixLinkClientConnections
            .Where(c => c.UserId != null)
            .Select(c => new { c.ObdenixLinkDeviceId, c.OpenSessions, c.ConnectedAt, UserName = c.User!.UserName })
            .ToListAsync().ConfigureAwait(false);

        return rows.GroupBy(r => r.ObdenixLinkDeviceId)
            .ToDictionary(g => g.Key,
                g => g.OrderByDescending(r => r.OpenSessions > 0).ThenByDescending(r => r.ConnectedAt)
                    .First().UserName);
    }

    /// <summary>
    /// Retention purge for the hourly maintenance loop: closed sessions whose connect and
    /// disconnect are both older than the cutoff. Rows with open sessions are left alone;
    /// rows without a disconnect stamp are purged once their connect is older than the cutoff.
    /// </summary>
    public Task<int> PurgeOlderThanAsync(DateTime cutoffUtc)
        => Context.ObdenixLinkClientConnections
            .Where(c => c.OpenSessions == 0
                        && c.ConnectedAt < cutoffUtc
                        && (c.DisconnectedAt == null || c.DisconnectedAt < cutoffUtc))
            .ExecuteDeleteAsync();

    /// <summary>
    /// Per-device rows for the single-instance view, connected devices first, then by latest
    /// activity. LastSeen is null while the device is connected; offline it is DisconnectedAt,
    /// falling back to ConnectedAt. WasDenied is carried through so the detail modal can
    /// surface "denied attempt N min ago" alongside the normal history.
    /// </summary>
    /// <remarks>
    /// The account column is the user bound to the session; sessions without an
    /// authenticated user show null here.
    /// </remarks>
    public async Task<List<WebRuntimeInstanceClient>> GetClientsForInstanceAsync(
        int webRuntimeInstanceId, DateTime cutoffUtc)
    {
        // The cutoff filters on connect time only, so a row with a recent disconnect but an older
        // connect is left out.
        var rows = await Context.ObdenixLinkClientConnections
            .Where(c => c.ObdenixLinkInstanceId == webRuntimeInstanceId && c.ConnectedAt >= cutoffUtc)
            .Select(c => new
            {
                c.ObdenixLinkDeviceId,
                c.ConnectedAt,
                c.DisconnectedAt,
                c.OpenSessions,
                c.WasDenied,
                c.UserId,
                UserName = c.User!.UserName
            })
            .ToListAsync().ConfigureAwait(false);

        return rows
            .Select(r => new
            {
                Client = new WebRuntimeInstanceClient
                {
                    DeviceId = r.ObdenixLinkDeviceId,
                    IsConnected = r.OpenSessions > 0,
                    WasDenied = r.WasDenied,
                    LastSeen = r.OpenSessions > 0
                        ? null
                        : (r.DisconnectedAt ?? r.ConnectedAt),
                    UserId = r.UserId,
                    UserName = r.UserName
                },
                LastActivity = r.DisconnectedAt > r.ConnectedAt ? r.DisconnectedAt!.Value : r.ConnectedAt
            })
            .OrderByDescending(a => a.Client.IsConnected)
            .ThenByDescending(a => a.LastActivity)
            .Select(a => a.Client)
            .ToList();
    }

    /// <summary>
    /// The cast to int? makes a missing instance come back as null instead of 0.
    /// </summary>
    private Task<int?> ResolveInstanceRowIdAsync(string instanceId)
        => Context.ObdenixLinkInstances
            .Where(i => i.InstanceId == instanceId)
            .Select(i => (int?)i.ObdenixLinkInstanceId)
            .FirstOrDefaultAsync();

    /// <summary>
    /// The cast to long? makes a missing pair come back as null instead of 0. The upsert relies on
    /// this to choose between update and insert.
    /// </summary>
    private Task<long?> FindRowIdAsync(int webRuntimeInstanceRowId, int webRuntimeDeviceId)
        => Context.ObdenixLinkClientConnections
            .Where(c => c.ObdenixLinkInstanceId == webRuntimeInstanceRowId
                        && c.ObdenixLinkDeviceId == webRuntimeDeviceId)
            .Select(c => (long?)c.ObdenixLinkClientConnectionId)
            .FirstOrDefaultAsync();

    // Minimum gap between denied markers for the same (instance, device) pair —
    // rate-limit defence for a display looping on a stale pairing.
    private static readonly TimeSpan DeniedWriteInterval = TimeSpan.FromHours(1);
}
