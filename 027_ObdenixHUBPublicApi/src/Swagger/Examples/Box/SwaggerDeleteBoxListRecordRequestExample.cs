/*
 * Supplies the Swagger sample for DeleteBoxListRecordRequest, which deletes row 4 of list1 on box
 * PB1245.
 */
using Obdenix.HUB.Public.Api.Models.Request.Box;
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.HUB.Public.Api.Swagger.Examples.Box;

public class SwaggerDeleteBoxListRecordRequestExample : IExamplesProvider<DeleteBoxListRecordRequest>
{
	public DeleteBoxListRecordRequest GetExamples()
	{
		return new DeleteBoxListRecordRequest()
		{
			BoxId = "PB1245", RowNumber = 4, ListName = "list1"
		};
	}
}
