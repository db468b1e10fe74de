// Stand-in for Syncfusion.Licensing (Syncfusion's licence registration; paid licence, not served).
// RegisterLicense does nothing: it makes nothing licensed and carries no bypass.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
