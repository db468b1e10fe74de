/*
 * Maps a JSON response whose "data" object holds boolean permission flags, wrapped in the same
 * errors, statusCode and hasErrors envelope as the login response.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Obdenix.WebServer.Authentication
{
    public class ObdenixHubBoxPermissionsResponse
    {
        /// <summary>
        /// Data stays null when "data" is absent or null, so callers must check it before reading
        /// flags.
        /// </summary>
        [JsonProperty("data")]
        public ObdenixHubBoxPermissions? Data { get; set; }

        [JsonProperty("errors")]
        public List<string>? Errors { get; set; }

        [JsonProperty("statusCode")]
        public int? StatusCode { get; set; }

        [JsonProperty("hasErrors")]
        public bool HasErrors { get; set; }

        /// <summary>
        /// JsonIgnore keeps this flag out of both serialization and deserialization, so it is false
        /// after parsing and can only be set in code.
        /// </summary>
        [JsonIgnore]
        public bool TrustedBoxPermissionsNotFoundInHubServer { get; set; }
    }

    public class ObdenixHubBoxPermissions
    {
        /// <summary>
        /// Each flag is bound to its camelCase JSON key; a key missing from the JSON leaves its
        /// flag at the bool default of false.
        /// </summary>
        [JsonProperty("manageUsers")]
        public bool ManageUsers { get; set; }

        [JsonProperty("manageLogs")]
        public bool ManageLogs { get; set; }

        [JsonProperty("manageApplications")]
        public bool ManageApplications { get; set; }

        [JsonProperty("readData")]
        public bool ReadData { get; set; }

        [JsonProperty("writeData")]
        public bool WriteData { get; set; }

        [JsonProperty("setProperties")]
        public bool SetProperties { get; set; }

        [JsonProperty("setResources")]
        public bool SetResources { get; set; }

        [JsonProperty("takeScreenshot")]
        public bool TakeScreenshot { get; set; }

        [JsonProperty("systemSettings")]
        public bool SystemSettings { get; set; }

        [JsonProperty("allowCloudCommunication")]
        public bool AllowCloudCommunication { get; set; }
    }
}
