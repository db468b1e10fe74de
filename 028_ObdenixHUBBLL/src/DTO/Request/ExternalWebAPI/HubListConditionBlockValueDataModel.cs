/*
 * Holds one operand of a filter condition, serialized under the short JSON keys rv and rtv.
 */
using Newtonsoft.Json;
namespace Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI;

public class HubListConditionBlockValueDataModel
{
    [JsonProperty("rv")]
    public string RawValue { get; set; }
    
    [JsonProperty("rtv")]
    public string RuntimeValue { get; set; }
}
