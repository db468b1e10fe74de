/*
 * Supplies the Swagger sample for HubListDataRequest: a list name plus an SQL script that selects
 * from that list.
 */
using Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI;
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.HUB.Public.Api.Swagger.Examples;

public class SwaggerHubListDataRequestExample : IExamplesProvider<HubListDataRequest>
{
	public HubListDataRequest GetExamples()
	{
		return new HubListDataRequest
		{
			Name = "list1", SqlScript = "select col2 from list1"
		};
	}
}
