/*
 * Supplies the Swagger sample for AddVariableListItemRequest: a new row for a shared variable
 * list, given as column name to value pairs.
 */
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.HUB.Public.Api.Swagger.Examples;

public class SwaggerAddVariableListItemRequestExample : IExamplesProvider<AddVariableListItemRequest>
{
	public AddVariableListItemRequest GetExamples()
	{
		return new AddVariableListItemRequest()
		{
			ListName = "YourListName",
			Data = new Dictionary<string, object>
			{
				{ "ColumnName1", "ColumnValue1" },
				{ "ColumnName2", "ColumnValue2" }
			}
		};
	}
}
