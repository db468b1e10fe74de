/*
 * Supplies the Swagger sample for DeleteVariableListItemRequest, which names the list and
 * identifies the row by its id, 142.
 */
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.HUB.Public.Api.Swagger.Examples;

public class SwaggerDeleteVariableListItemRequestExample : IExamplesProvider<DeleteVariableListItemRequest>
{
	public DeleteVariableListItemRequest GetExamples()
	{
		return new DeleteVariableListItemRequest()
		{
			RowId = 142, ListName = "YourListName"
		};
	}
}
