using System.Diagnostics;
using Obdenix.HUB.Flows.PipeCommunication;

namespace Obdenix.HUB.Flows.Models;

/// <summary>
/// One flow project the hub knows: its runtime service process, when it runs, and the pipe client
/// that talks to that process.
/// </summary>
public class FlowProjectManagementObject : IDisposable
{
    public FlowProjectManagementObject(string applicationId)
    {
        ApplicationId = applicationId;
    }

    public string ApplicationId { get; }

    public Process Process { get; set; }

    public HubFlowPipeService PipeClientService { get; set; }

    /// <summary>True while the runtime service process of the project runs.</summary>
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

    /// <summary>Id of the runtime service process, null when none was started.</summary>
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

    public void Dispose()
    {
        Process?.Dispose();
        GC.SuppressFinalize(this);
    }
}
