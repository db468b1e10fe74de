/*
 * Binds the alert list query from the query string and describes the body of a new alert, with
 * McpParameter text describing each field.
 */
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.Common;

namespace Obdenix.HUB.Public.Api.Models.Request.Alert
{
  public class GetAlertsRequest
  {
    /// <summary>
    /// Page numbers start at 0; an omitted value binds as 0, which is the first page.
    /// </summary>
    [McpParameter("Page number (first page is 0)")]
    [FromQuery(Name = "pageNumber")]
    public int PageNumber { get; set; }

    [McpParameter("Page size (items on a page)")]
    [FromQuery(Name = "pageSize")]
    public int PageSize { get; set; }
  }

  public class SendAlertRequest
  {
    [McpParameter("Sender of the alert", mandatory: true)]
    public string Sender { get; set; }

    [McpParameter("Description of the alert", mandatory: true)]
    public string Description { get; set; }

    [McpParameter("Priority of the alert (0: Info, 1: Warning, 2: Problem)", mandatory: true)]
    public int Priority { get; set; }
  }
}
