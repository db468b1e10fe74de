/*
 * Power BI report record holding the id and name from the reports response.
 */
using Newtonsoft.Json;

namespace Obdenix.Designer.DataModels.PowerBI
{
    public class Report
    {
        [JsonProperty("id")]
        public string? Id { get; set; }
        
        [JsonProperty("name")]
        public string? Name { get; set; }
    }
}
