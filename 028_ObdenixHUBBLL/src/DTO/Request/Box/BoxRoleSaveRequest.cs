/*
 * One box role sent for saving: a string id, a name, and a separate bool permission flag for each
 * of these: logs, users, visualizations, pairing, reading data, writing data, properties,
 * resources, resolution, screenshots, system settings and cloud communication.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxRoleSaveRequest
{
    public string ID { get; set; }

    public string Name { get; set; }

    public bool CanManageLogs { get; set; }

    public bool CanManageUsers { get; set; }

    public bool CanManageVisualizations { get; set; }

    public bool CanPairWithPBIO { get; set; }

    public bool CanReadData { get; set; }

    public bool CanWriteData { get; set; }

    public bool CanSetProperties { get; set; }

    public bool CanSetResources { get; set; }

    public bool CanSetResolution { get; set; }

    public bool CanTakeScreenshot { get; set; }

    public bool CanSetSystemSettings { get; set; }

    public bool CanUseCloudCommunication { get; set; }
}
