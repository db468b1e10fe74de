/*
 * Describes one filter condition as an operator with a left and a right operand, read from and
 * written to JSON under the one-letter keys o, l and r.
 */
using Newtonsoft.Json;

namespace Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI;

public class HubListContitionBlockItemModel
{
    [JsonProperty("o")]
    public HubListDataFilterChangerOperators Operator { get; set; }
    
    [JsonProperty("l")]
    public HubListConditionBlockValueDataModel LeftValue { get; set; }
    
    [JsonProperty("r")]
    public HubListConditionBlockValueDataModel RightValue { get; set; }
}
