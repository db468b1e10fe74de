/*
 * Supplies the Swagger sample for UpdateBoxListRecordRequest: row 4 of list1 on box PB1245 gets
 * new values, keyed by column name.
 */
using Obdenix.HUB.Public.Api.Models.Request.Box;
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.HUB.Public.Api.Swagger.Examples.Box;

public class SwaggerUpdateBoxListRecordRequestExample : IExamplesProvider<UpdateBoxListRecordRequest>
{
	public UpdateBoxListRecordRequest GetExamples()
	{
		return new UpdateBoxListRecordRequest()
		{
			BoxId = "PB1245",
			RowNumber = 4,
			ListName = "list1",
			Data = new Dictionary<string, object>
			{
				{ "ColumnName1", "ColumnValue1" },
				{ "ColumnName2", "ColumnValue2" }
			}
		};
	}
}
