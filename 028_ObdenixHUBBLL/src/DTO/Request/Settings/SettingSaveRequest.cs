/*
 * Describes one setting change: original and new name, value, and flags that mark it as new or as
 * being deleted.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Settings;

public class SettingSaveRequest
{
    public string OriginalName { get; set; }

    public string Name { get; set; }

    public string Value { get; set; }

    public bool IsNew { get; set; }

    public bool IsDeleting { get; set; }
}
