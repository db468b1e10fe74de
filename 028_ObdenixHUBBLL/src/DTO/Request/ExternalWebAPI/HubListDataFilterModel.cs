/*
 * Models a filter as a list of condition items (JSON key ab) plus a list of OR-block items (JSON
 * key ob), each block holding its own condition list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI;

public class HubListDataFilterModel
{
    [JsonProperty("ab")]
    public List<HubListContitionBlockItemModel> AndBlockConditionItems { get; } = new List<HubListContitionBlockItemModel>();

    [JsonProperty("ob")]
    public List<HubListOrBlockItemModel> OrBlockItems { get; } = new List<HubListOrBlockItemModel>();
}
