namespace Obdenix.HUB.Public.Api.Models.Responses.Box;

/// <summary>
/// Data transfer object for Box Global function response
/// </summary>
public class BoxGlobalFunctionResponse
{
	/// <summary>
	/// Gets or sets the name of the global function.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// Gets or sets the description of the global function.
	/// </summary>
	public string Description { get; set; }

	/// <summary>
	/// Gets or sets the return type of the global function.
	/// </summary>
	public string ReturnType { get; set; }

	/// <summary>
	/// Gets or sets the list of parameters for the global function.
	/// </summary>
	public List<BoxGlobalFunctionParameter> Parameters { get; set; }
}
