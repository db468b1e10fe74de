/*
 * Plain data holder describing a device: screen size, runtime versions and branch, its Obdenix
 * descriptions, CPU architecture, physical addresses, box id and host name.
 */
namespace Obdenix.Runtime;

internal class DeviceDescription
{
    public double ScreenWidth { get; set; }
    public double ScreenHeight { get; set; }
    public string? RuntimeVersion { get; set; }
    public string? InitialRuntimeVersion { get; set; }
    public string? BranchName { get; set; }
    public string? DefaultID { get; set; }
    public ObdenixDescription[]? Obdenixs { get; set; }
    public string? Architecture { get; set; }
    public string PhysicalAddresses { get; set; }
    public string BoxId { get; set; }
    public string HostName { get; set; }
    public string RunOnBox { get; set; }
}
