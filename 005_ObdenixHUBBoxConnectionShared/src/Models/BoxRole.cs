/*
 * Describes a named role and its permission flags; each flag is a plain bool that defaults to
 * false, so a newly built role grants nothing until the flags are set.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxRole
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
}
