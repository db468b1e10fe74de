using System.Collections.Concurrent;
using System.Diagnostics;

namespace Obdenix.HUB.Flows.Models;

/// <summary>
/// One web runtime instance the hub hosts: its process, the named pipe it listens on, the board it
/// shows and how many viewers are connected.
/// </summary>
public class WebRuntimeManagementObject : IDisposable
{
    private int _connectedViewers;

    public WebRuntimeManagementObject(string instanceId, string boardId)
    {
        InstanceId = instanceId;
        BoardId = boardId;
    }

    public string InstanceId { get; }

    public string BoardId { get; set; }

    public string AccessCode { get; set; }

    public int ProjectId { get; set; }

    public Process Process { get; set; }

    /// <summary>The runtime listens on this pipe; the name is unique per instance.</summary>
    public string PipeName => $"ObdenixWebRuntime_{InstanceId}";

    public bool IsStarting { get; set; }

    /// <summary>True while the runtime process is up.</summary>
    public bool IsActive
    {
        get
        {
            try
            {
                return Process != null && !Process.HasExited;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }

    public int? Pid
    {
        get
        {
            try
            {
                return Process?.Id;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }

    public int ConnectedViewers => _connectedViewers;

    public void AddViewer() => Interlocked.Increment(ref _connectedViewers);

    /// <summary>Never goes below zero, so an unmatched removal does no harm.</summary>
    public void RemoveViewer()
    {
        int current;
        do
        {
            current = _connectedViewers;
            if (current == 0)
            {
                return;
            }
        }
        while (Interlocked.CompareExchange(ref _connectedViewers, current - 1, current) != current);
    }

    /// <summary>End of the window in which viewers show the find overlay; null when none is open.</summary>
    public DateTime? FindOverlayUntilUtc { get; set; }

    public string FindOverlayInstanceName { get; set; }

    /// <summary>The devices shown in the find overlay, keyed by device key.</summary>
    public ConcurrentDictionary<string, WebRuntimeFindOverlayDevice> FindOverlayDevices { get; set; }

    public void Dispose()
    {
        Process?.Dispose();
        GC.SuppressFinalize(this);
    }
}
