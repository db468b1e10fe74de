using System.Collections;
using System.Collections.Concurrent;

namespace Obdenix.HUB.Flows.Models;

/// <summary>
/// The web runtime instances the hub hosts, keyed by instance id. The indexer gives null for an
/// unknown id.
/// </summary>
public class WebRuntimeCollection : IEnumerable<WebRuntimeManagementObject>, IDisposable
{
    private readonly ConcurrentDictionary<string, WebRuntimeManagementObject> _runtimes = new(StringComparer.OrdinalIgnoreCase);

    public WebRuntimeManagementObject this[string instanceId] =>
        instanceId != null && _runtimes.TryGetValue(instanceId, out var runtime) ? runtime : null;

    public void Add(WebRuntimeManagementObject runtime) => _runtimes.TryAdd(runtime.InstanceId, runtime);

    public bool ContainsKey(string instanceId) => instanceId != null && _runtimes.ContainsKey(instanceId);

    public bool Remove(string instanceId)
    {
        if (instanceId == null || !_runtimes.TryRemove(instanceId, out var runtime))
        {
            return false;
        }
        runtime.Dispose();
        return true;
    }

    public IEnumerator<WebRuntimeManagementObject> GetEnumerator() => _runtimes.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose()
    {
        foreach (var runtime in _runtimes.Values)
        {
            runtime.Dispose();
        }
        _runtimes.Clear();
    }
}
