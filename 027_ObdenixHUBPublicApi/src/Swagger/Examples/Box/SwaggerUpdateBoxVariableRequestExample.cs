/*
 * Supplies the Swagger sample for UpdateBoxVariableRequest, setting variable var1 on box PB1245 to
 * the number 500.
 */
using Obdenix.HUB.Public.Api.Models.Request.Box;
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.HUB.Public.Api.Swagger.Examples.Box;

public class SwaggerUpdateBoxVariableRequestExample : IExamplesProvider<UpdateBoxVariableRequest>
{
	public UpdateBoxVariableRequest GetExamples()
	{
		return new UpdateBoxVariableRequest()
		{
			BoxId = "PB1245", VariableName = "var1", Value = 500
		};
	}
}
