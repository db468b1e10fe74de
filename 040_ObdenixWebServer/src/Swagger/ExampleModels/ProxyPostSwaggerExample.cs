/*
 * Supplies Swashbuckle example data as a one-item list holding a ProxyPostSwaggerExampleModel with
 * its form-encoded example string.
 */
using Swashbuckle.AspNetCore.Filters;
using System.Collections.Generic;

namespace Obdenix.WebServer.Swagger.ExampleModels;

public class ProxyPostSwaggerExample : IExamplesProvider<List<ProxyPostSwaggerExampleModel>>
{
	public List<ProxyPostSwaggerExampleModel> GetExamples()
	{
		return new List<ProxyPostSwaggerExampleModel>()
	{
	new ProxyPostSwaggerExampleModel()
	};
	}
}
