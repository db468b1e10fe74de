using System.Text.Json.Serialization;
using System.Runtime.Serialization;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    /// <summary>
    /// Provides information about an extension to the host
    /// </summary>
    [DataContract]
    public class ExtensionLoadData
    {
        /// <summary>
        /// The short JSON names and DataMember order are the wire contract, so keep them stable on
        /// both sides.
        /// </summary>
        [JsonPropertyName("s")]
        [DataMember(Order = 0)]
        public ExtensionStartupInfo StartupInfo { get; set; }
        [JsonPropertyName("e")]
        [DataMember(Order = 1)]
        public string[] ElementNames { get; set; }
    }
}
