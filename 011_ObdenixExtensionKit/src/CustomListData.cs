/*
 * Carries the list name, a tag and the named properties sent to a custom list, using short JSON
 * keys.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    public class CustomListData
    {
        [DataMember(Order = 0)]
        [JsonPropertyName("l")]
        public string ListName { get; set; }

        [DataMember(Order = 1)]
        [JsonPropertyName("t")]
        public string Tag { get; set; }

        [DataMember(Order = 2)]
        [JsonPropertyName("p")]
        [Obsolete("Not used anymore, use Properties instead.")]
        public string Parameter { get; set; }

        /// <summary>
        /// Starts as an empty collection, so a new instance never has null Properties until
        /// something assigns null.
        /// </summary>
        [DataMember(Order = 3)]
        [JsonPropertyName("pl")]
        public KeyValueItemCollection Properties { get; set; } = new KeyValueItemCollection();
    }
}
