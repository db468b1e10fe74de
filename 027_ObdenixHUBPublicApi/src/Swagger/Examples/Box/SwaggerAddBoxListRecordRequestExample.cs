/*
 * Supplies the sample body Swagger shows for AddBoxListRecordRequest: one row for list1 on box
 * PB1245, given as column name to value pairs.
 */
using Obdenix.HUB.Public.Api.Models.Request.Box;
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.HUB.Public.Api.Swagger.Examples.Box;

public class SwaggerAddBoxListRecordRequestExample : IExamplesProvider<AddBoxListRecordRequest>
{
	public AddBoxListRecordRequest GetExamples()
	{
		return new AddBoxListRecordRequest()
		{
			BoxId = "PB1245",
			ListName = "list1",
			Data = new Dictionary<string, object>
			{
				{ "ColumnName1", "ColumnValue1" },
				{ "ColumnName2", "ColumnValue2" }
			}
		};
	}
}
