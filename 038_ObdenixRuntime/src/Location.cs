using Newtonsoft.Json;


namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a location with name and coordinates.
    /// </summary>
    internal class Location 
    {
        /// <summary>
        /// Gets or sets the name of the location to diaply.
        /// </summary>
        [JsonProperty("display_name")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        [JsonProperty("lon")]
        public float Longitude { get; set; }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        [JsonProperty("lat")]
        public float Latitude { get; set; }
    }
}
