using System.Reflection;

namespace ZalveLix.Tasks.Tasks.Archives;

internal static class EmbeddedResource
{
    /// <summary>Opens a manifest resource; a missing one throws naming it.</summary>
    public static Stream Open(Assembly assembly, string resourceName)
        => assembly.GetManifestResourceStream(resourceName)
           ?? throw new FileNotFoundException($"Embedded resource not found: {resourceName}");
}
