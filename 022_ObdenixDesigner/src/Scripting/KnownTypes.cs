/*
 * Keeps a thread-safe list of assemblies to scan and a lazily built map of mock types found in
 * them. The assembly list starts as this assembly alone or all loaded assemblies, depending on
 * UseCurrentAssemblyOnly when it is first read. If that flag is off, the AssemblyLoad handler adds
 * assemblies loaded later. Each added assembly sets _regenerateKnownTypes, so the next read of
 * KnownMockTypes rescans every known assembly under the shared lock.
 */
using System.Security;
using System.Reflection;
using System.Collections.ObjectModel;
using Obdenix.Designer.Scripting.Mocks;

namespace Obdenix.Designer.Scripting;

internal static class KnownTypes
{
    /// <summary>
    /// Guards _knownAssemblies, _knownMockTypes and _regenerateKnownTypes. The same thread may take
    /// it again, because RegisterAssembly is called while KnownAssemblies already holds the lock.
    /// </summary>
    private static readonly object _lock = new();

    /// <summary>
    /// Set whenever an assembly is added, and cleared only after the mock map has been rebuilt.
    /// </summary>
    private static bool _regenerateKnownTypes;
    private static List<Assembly>? _knownAssemblies;
    /// <summary>
    /// Maps a name with "Mock" removed to its mock type, for example "ButtonMock" under "Button".
    /// </summary>
    private static Dictionary<string, Type>? _knownMockTypes;

    /// Determines whether only currently known types of the calling assembly should be considered.<br/>
    /// This should be left on, if all types of interest are part of the calling assembly to avoid
    /// getting types that are usually not available at runtime. For example mock dependency
    /// properties that don't have actual behavior and only exist to deliver correct values at
    /// runtime.
    public static bool UseCurrentAssemblyOnly
    {
        get;
        set;
    } = true;

    /// <summary>
    /// When set, only public exported types are scanned for mocks instead of all types.
    /// </summary>
    public static bool UseExportedTypesOnly
    {
        get;
        set;
    }

    /// <summary>
    /// Subscribes to assembly loads for the life of the process, before any member is used.
    /// </summary>
    [SecuritySafeCritical]
    static KnownTypes()
    {
        AppDomain.CurrentDomain.AssemblyLoad += OnCurrentDomainAssemblyLoad;
    }

    private static void OnCurrentDomainAssemblyLoad(object? sender, AssemblyLoadEventArgs e)
    {
        // The flag is read on every load, so turning it off later also lets later loads in.
        if (!UseCurrentAssemblyOnly)
        {
            RegisterAssembly(e.LoadedAssembly);
        }
    }

    public static ReadOnlyCollection<Assembly> KnownAssemblies
    {
        get
        {
            // Double-checked lazy initialisation. Which assemblies seed the list depends on
            // UseCurrentAssemblyOnly at the first read only.
            if (_knownAssemblies == null)
            {
                lock (_lock)
                {
                    if (_knownAssemblies == null)
                    {
                        _knownAssemblies = new();
                        foreach (var assembly in UseCurrentAssemblyOnly
                                     ? new[] { typeof(KnownTypes).Assembly }
                                     : AppDomain.CurrentDomain.GetAssemblies())
                        {
                            // RegisterAssembly reads KnownAssemblies again; the field is already
                            // non-null, so that call returns at once instead of recursing.
                            RegisterAssembly(assembly);
                        }
                    }
                }
            }

            // Returns a wrapper over the live list, so later registrations show up in it.
            return _knownAssemblies.AsReadOnly();
        }
    }

    private static void RegisterAssembly(Assembly assembly)
    {
        // Cheap check outside the lock, repeated inside because another thread may add the same
        // assembly between the two checks.
        if (KnownAssemblies.Contains(assembly))
        {
            return;
        }

        lock (_lock)
        {
            if (_knownAssemblies!.Contains(assembly))
            {
                return;
            }

            _knownAssemblies.Add(assembly);
            _regenerateKnownTypes = true;
        }
    }

    /// <summary>
    /// Each read may trigger a rescan and returns a new read-only wrapper around the current map.
    /// </summary>
    public static ReadOnlyDictionary<string, Type> KnownMockTypes
    {
        get
        {
            RetrieveKnownMockTypes();
            return new(_knownMockTypes!);
        }
    }

    private static void RetrieveKnownMockTypes()
    {
        if (_knownMockTypes != null && !_regenerateKnownTypes)
        {
            return;
        }

        lock (_lock)
        {
            if (_knownMockTypes != null && !_regenerateKnownTypes)
            {
                return;
            }

            var assemblies = KnownAssemblies;
            var result = new Dictionary<string, Type>();
            // ReSharper disable once ForCanBeConvertedToForeach
            for (var index = 0; index < assemblies.Count; ++index)
            {
                var assembly = assemblies[index];
                try
                {
                    // A type is a mock when it shares FrameworkElementMock's namespace and its
                    // name ends in "Mock". Replace removes every "Mock" in the name, so
                    // "MockPanelMock" becomes "Panel". On a duplicate key, the type found first,
                    // by assembly order, is kept.
                    foreach (var type in UseExportedTypesOnly ? assembly.GetExportedTypes() : assembly.GetTypes())
                    {
                        if (type.Namespace == typeof(FrameworkElementMock).Namespace
                            && type.Name.EndsWith("Mock"))
                        {
                            var name = type.Name.Replace("Mock", string.Empty);
                            if (!result.ContainsKey(name))
                            {
                                result.Add(name, type);
                            }
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }

            // Any assembly whose types cannot be read is skipped entirely. The finished map is
            // assigned before the flag is cleared, so readers never see a cleared flag with a
            // stale map.
            _knownMockTypes = result;
            _regenerateKnownTypes = false;
        }
    }
}
