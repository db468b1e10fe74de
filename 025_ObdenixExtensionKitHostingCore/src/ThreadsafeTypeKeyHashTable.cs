namespace Obdenix.ExtensionKit.Hosting.Core;

using System.Collections.Concurrent;

/// <summary>
/// Per-type cache of the compiled union serializers; reads take no lock.
/// </summary>
internal class ThreadsafeTypeKeyHashTable<TValue>
{
    private readonly ConcurrentDictionary<Type, TValue> _table;

    public ThreadsafeTypeKeyHashTable(int capacity, float loadFactor)
    {
        _table = new ConcurrentDictionary<Type, TValue>(Environment.ProcessorCount, capacity);
    }

    public bool TryGetValue(Type key, out TValue value) => _table.TryGetValue(key, out value);

    public bool TryAdd(Type key, TValue value) => _table.TryAdd(key, value);
}
