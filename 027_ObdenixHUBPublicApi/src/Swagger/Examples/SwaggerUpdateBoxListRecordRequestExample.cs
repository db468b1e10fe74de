/*
 * Supplies the Swagger sample for UpdateVariableListItemRequest, though its class name matches the
 * box example in another namespace. In this sample, row 142 of a shared list gets new column
 * values.
 */
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.HUB.Public.Api.Swagger.Examples;

public class SwaggerUpdateBoxListRecordRequestExample : IExamplesProvider<UpdateVariableListItemRequest>
{
	public UpdateVariableListItemRequest GetExamples()
	{
		return new UpdateVariableListItemRequest()
		{
			RowId = 142,
			ListName = "YourListName",
			Data = new Dictionary<string, object>
			{
				{ "ColumnName1", "ColumnValue1" },
				{ "ColumnName2", "ColumnValue2" }
			}
		};
	}
}
