/*
 * Groups a list of condition items under the JSON key ab; the list starts empty and the property
 * has no setter.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI;

public class HubListOrBlockItemModel
{
    [JsonProperty("ab")]
    public List<HubListContitionBlockItemModel> AndBlockConditionItems { get; } = new List<HubListContitionBlockItemModel>();
}
