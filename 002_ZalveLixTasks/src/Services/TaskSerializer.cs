using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Services;

/// <summary>
/// Writes and reads uninstall manifests as JSON. Each task is written as an object whose
/// <c>$type</c> names the task class; reading looks that name up among the task classes of the
/// loaded assemblies and fails with "Unknown task type: Name." when none matches.
/// </summary>
public static class TaskSerializer
{
    private const string TypeProperty = "$type";

    private static readonly JsonSerializerOptions Options = CreateOptions();

    private static JsonSerializerOptions CreateOptions()
    {
        var options = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };
        options.Converters.Add(new JsonStringEnumConverter());
        options.Converters.Add(new SetupTaskConverter());
        return options;
    }

    public static string Serialize(UninstallManifest manifest) => JsonSerializer.Serialize(manifest, Options);

    public static UninstallManifest? Deserialize(string json) => JsonSerializer.Deserialize<UninstallManifest>(json, Options);

    /// <summary>Writes the manifest, creating its folder when needed.</summary>
    public static void SaveToFile(UninstallManifest manifest, string path)
    {
        ArgumentNullException.ThrowIfNull(manifest);
        string? directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);
        File.WriteAllText(path, Serialize(manifest));
    }

    /// <summary>
    /// Reads a manifest; null when the file does not exist. A file that cannot be parsed or names
    /// an unknown task type throws.
    /// </summary>
    public static UninstallManifest? LoadFromFile(string path)
    {
        if (!File.Exists(path))
            return null;
        return Deserialize(File.ReadAllText(path));
    }

    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Type> KnownTypes = new(StringComparer.Ordinal);

    private static Type? FindTaskType(string name)
    {
        if (KnownTypes.TryGetValue(name, out Type? known))
            return known;

        foreach (Assembly assembly in CandidateAssemblies())
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t is not null).ToArray()!; }

            Type? match = types.FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(ISetupTask).IsAssignableFrom(t));
            if (match is not null)
                return KnownTypes.GetOrAdd(name, match);
        }
        return null;
    }

    /// <summary>
    /// This library first, so its tasks win over a same-named class elsewhere; then the loaded
    /// assemblies, then those the program references but has not loaded yet, so a task class of a
    /// library no code has touched so far is still found.
    /// </summary>
    private static IEnumerable<Assembly> CandidateAssemblies()
    {
        Assembly own = typeof(TaskSerializer).Assembly;
        var seen = new HashSet<string>(StringComparer.Ordinal) { own.FullName! };
        yield return own;
        foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (!loaded.IsDynamic && seen.Add(loaded.FullName!))
                yield return loaded;
        }

        Assembly? entry = Assembly.GetEntryAssembly();
        if (entry is null)
            yield break;
        foreach (AssemblyName reference in entry.GetReferencedAssemblies())
        {
            if (seen.Contains(reference.FullName))
                continue;
            Assembly? referenced = null;
            try { referenced = Assembly.Load(reference); } catch { }
            if (referenced is not null && seen.Add(referenced.FullName!))
                yield return referenced;
        }
    }

    private sealed class SetupTaskConverter : JsonConverter<ISetupTask>
    {
        public override ISetupTask? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (JsonNode.Parse(ref reader) is not JsonObject node)
                throw new JsonException("A task must be a JSON object.");

            if (!node.TryGetPropertyValue(TypeProperty, out JsonNode? typeNode) || typeNode?.GetValue<string>() is not { Length: > 0 } typeName)
                throw new JsonException($"A task has no {TypeProperty}.");

            Type type = FindTaskType(typeName) ?? throw new JsonException($"Unknown task type: {typeName}.");
            node.Remove(TypeProperty);
            return (ISetupTask?)node.Deserialize(type, options);
        }

        public override void Write(Utf8JsonWriter writer, ISetupTask value, JsonSerializerOptions options)
        {
            var node = new JsonObject { [TypeProperty] = value.GetType().Name };
            if (JsonSerializer.SerializeToNode(value, value.GetType(), options) is JsonObject properties)
            {
                foreach (var property in properties.ToList())
                {
                    properties.Remove(property.Key);
                    node[property.Key] = property.Value;
                }
            }
            node.WriteTo(writer, options);
        }
    }
}
