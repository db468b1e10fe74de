/*
 * Carries the column names, a sort column, a filter given as a string and an SQL script for a hub
 * list request.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI;

public class HubListRequest
{
	public List<string> Columns { get; set; }
	public string SortColumnName { get; set; }
	public string DataFilter { get; set; }
	public string SqlScript { get; set; }
}
