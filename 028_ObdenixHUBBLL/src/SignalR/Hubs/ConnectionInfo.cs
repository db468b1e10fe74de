/*
 * Holds one connection's user identity, plus the group names and flow keys it has joined, so they
 * can be cleaned up later.
 */
namespace Obdenix.HUB.BLL.SignalR.Hubs;

public record ConnectionInfo
{
    public required string ConnectionId { get; init; }
    public required UserData UserData { get; init; }
    public HashSet<string> Groups { get; init; } = [];
    public HashSet<string> WatchedFlows { get; init; } = [];
}

public record UserData
{
    public int UserId { get; init; }
    public string UserName { get; init; }
}
