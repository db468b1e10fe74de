/*
 * Named Swagger example with null Summary and Description. Its form-encoded proxy settings string
 * is reachable only through the ISwaggerExample<string> interface.
 */
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.WebServer.Swagger.ExampleModels;

public sealed class ProxyPostSwaggerExampleModel : ISwaggerExample<string>
{
	public string Name => "Example 1";
	public string Summary => null;
	public string Description => null;
	string ISwaggerExample<string>.Value => @"Enable=1&Address=TestAddress&BypassProxyOnLocal=1&BypassList=bypassAddress1;bypassAddress2";
}
