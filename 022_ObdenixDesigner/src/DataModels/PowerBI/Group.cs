/*
 * Power BI group record from the groups response of PowerBiViewSession.GetGroupsAsync, with each
 * property mapped by JsonProperty to its JSON name.
 */
using Newtonsoft.Json;

namespace Obdenix.Designer.DataModels.PowerBI
{
    public class Group
    {
        [JsonProperty("id")]
        public string? Id { get; set; }
        
        [JsonProperty("isReadOnly")]
        public bool IsReadOnly { get; set; }
        
        [JsonProperty("isOnDedicatedCapacity")]
        public bool IsOnDedicatedCapacity { get; set; }
        
        [JsonProperty("name")]
        public string? Name { get; set; }
    }
}
