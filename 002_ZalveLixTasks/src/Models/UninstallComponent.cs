using ZalveLix.Tasks.Interfaces;

namespace ZalveLix.Tasks.Models;

/// <summary>
/// A part of an installation the user may choose to remove; its tasks run only when it is
/// required or selected.
/// </summary>
public class UninstallComponent
{
    public string Id { get; set; } = string.Empty;
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? Warning { get; set; }
    public bool Required { get; set; }
    public bool DefaultSelected { get; set; }
    public List<ISetupTask> Tasks { get; set; } = new();
}
