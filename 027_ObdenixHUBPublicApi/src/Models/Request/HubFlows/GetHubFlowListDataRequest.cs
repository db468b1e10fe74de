/*
 * Paging and sorting options for reading a hub flow list, and a request naming one hub flow.
 */
using System.ComponentModel.DataAnnotations;

namespace Obdenix.HUB.Public.Api.Models.Request.HubFlows
{
  public class GetHubFlowListDataRequest
  {
    public int ListId { get; set; }

    public string? SortColumn { get; set; }

    public string? SortOrder { get; set; }

    public int? SkipRows { get; set; }

    /// <summary>
    /// Range allows 1 to 1000; a null MaxRows passes the check, and an omitted one stays 1000.
    /// </summary>
    [Range(1, 1000, ErrorMessage = "The value for MaxRows must be between 1 and 1000.")]
    public int? MaxRows { get; set; } = 1000;
  }

  public class HubFlowRequest
  {
    public int HubFlowId;
  }
}
