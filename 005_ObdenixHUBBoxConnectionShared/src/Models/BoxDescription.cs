/*
 * Describes a box for Newtonsoft.Json: screen size, runtime version, branch, OS and architecture,
 * host and network details, and an array of Obdenix entries. Each entry carries ID, version,
 * definition, title, description, upload time, card, required runtime, designer version and
 * resolution as strings. Nearly every field is a nullable string, so a missing JSON key leaves
 * null, and callers must check before parsing values such as screen width.
 */
using Newtonsoft.Json;

namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxDescription
    {
        public string? ScreenWidth { get; set; }
        public string? ScreenHeight { get; set; }
        public string? RuntimeVersion { get; set; }
        public string? BranchName { get; set; }
        public bool? DesktopOS { get; set; }
        public string? Architecture { get; set; }
        public string? DefaultID { get; set; }
        public string? BoxId { get; set; }
        public string? HostName { get; set; }
        public string? PhysicalAddresses { get; set; }
        /// <summary>
        /// The attribute pins the JSON key, so renaming the property keeps the wire format.
        /// </summary>
        [JsonProperty("Obdenixs")]
        public Obdenix[]? Obdenixs { get; set; }
        /// <summary>
        /// Not nullable, so a missing key yields false rather than null.
        /// </summary>
        public bool IsWindowsAdminUser { get; set; }
    }

    /// <summary>
    /// Each JsonProperty attribute pins its key; Id, for example, maps to the uppercase key ID.
    /// </summary>
    public class Obdenix
    {
        [JsonProperty("ID")]
        public string? Id { get; set; }
        [JsonProperty("Version")]
        public string? Version { get; set; }
        [JsonProperty("Definition")]
        public string? Definition { get; set; }
        [JsonProperty("Title")]
        public string? Title { get; set; }
        [JsonProperty("Description")]
        public string? Description { get; set; }
        [JsonProperty("UploadTime")]
        public string? UploadTime { get; set; }
        [JsonProperty("Card")]
        public string? Card { get; set; }
        [JsonProperty("RequiredRuntimeVersion")]
        public string? RequiredRuntimeVersion { get; set; }
        [JsonProperty("CreatedDesignerVersion")]
        public string? CreatedDesignerVersion { get; set; }
        [JsonProperty("Resolution")]
        public string? Resolution { get; set; }
    }
}
