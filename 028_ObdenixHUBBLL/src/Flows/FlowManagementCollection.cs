using System.Collections;
using System.Collections.Concurrent;

namespace Obdenix.HUB.Flows.Models;

/// <summary>
/// The flow projects the hub manages, keyed by application id. The indexer gives null for an
/// unknown id; adding an id that is already present replaces nothing.
/// </summary>
public class FlowManagementCollection : IEnumerable<FlowProjectManagementObject>, IDisposable
{
    private readonly ConcurrentDictionary<string, FlowProjectManagementObject> _flowProjects = new(StringComparer.OrdinalIgnoreCase);

    public FlowProjectManagementObject this[string applicationId] =>
        applicationId != null && _flowProjects.TryGetValue(applicationId, out var flowProject) ? flowProject : null;

    public void Add(FlowProjectManagementObject flowProject) => _flowProjects.TryAdd(flowProject.ApplicationId, flowProject);

    public bool ContainsKey(string applicationId) => applicationId != null && _flowProjects.ContainsKey(applicationId);

    public bool Remove(string applicationId)
    {
        if (applicationId == null || !_flowProjects.TryRemove(applicationId, out var flowProject))
        {
            return false;
        }
        flowProject.Dispose();
        return true;
    }

    public IEnumerator<FlowProjectManagementObject> GetEnumerator() => _flowProjects.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose()
    {
        foreach (var flowProject in _flowProjects.Values)
        {
            flowProject.Dispose();
        }
        _flowProjects.Clear();
    }
}
