namespace Obdenix.HUB.Common;

/// <summary>
/// Process-wide facts about the running host; each host's start sets <see cref="CurrentProject"/>
/// before anything else runs.
/// </summary>
public static class ApplicationContext
{
    public static ProjectType CurrentProject { get; set; }
}
