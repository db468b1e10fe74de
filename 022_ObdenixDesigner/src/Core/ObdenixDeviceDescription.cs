
namespace Obdenix.Designer.Core;

/// <summary>
/// Self-description a device reports about itself; several flags are kept as strings exactly as
/// they arrive.
/// </summary>
internal class ObdenixDeviceDescription : JsonResult
{
    public uint ScreenWidth { get; set; }

    public uint ScreenHeight { get; set; }

    public string RuntimeVersion { get; set; }

    public string InitialRuntimeVersion { get; set; }

    public string BranchName { get; set; }

    public string DefaultID { get; set; }

    /// <summary>
    /// May be null when the device lists none.
    /// </summary>
    public ObdenixDescription[] Obdenixs { get; set; }

    public string PbioUsername { get; set; }

    public bool RunPbioService { get; set; }

    public string Architecture { get; set; }

    public string PhysicalAddresses { get; set; }

    public string BoxId { get; set; }

    public string HostName { get; set; }

    public string UnsecureChannelDenied { get; set; }

    public string IsWindowsAdminUser { get; set; }

    public string RunOnBox { get; set; }
}
