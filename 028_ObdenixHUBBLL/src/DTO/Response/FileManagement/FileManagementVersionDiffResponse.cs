
/*
 * JSON shape of a version's stored differences; FileManagementVersion deserializes
 * blob.Differences into it, nesting sections, then named changes, then individual detail changes.
 */
namespace Obdenix.HUB.BLL.DTO.Response.FileManagement;

[Serializable]
public class FileManagementVersionDiffResponse
{
    public bool IsInitialVersion { get; set; }
    public bool IsVersionUpdate { get; set; }
    public bool IsAvailable { get; set; }
    public List<DifferenceSection> Sections { get; set; }
}

[Serializable]
public class DifferenceSection
{
    public string Section { get; set; }
    public List<DifferenceInfo> Differences { get; set; }

    public DifferenceSection()
    {
    }
}

[Serializable]
public class DifferenceInfo
{
    public string Name { get; set; }
    /// <summary>
    /// Kind of change for the whole item; each entry in Details carries its own Type.
    /// </summary>
    public ChangeType ChangeType { get; set; }
    public string Description { get; set; }
    public List<Difference> Details { get; set; }
}

public class Difference
{
    public ChangeType Type { get; set; }
    public string Change { get; set; }
}
