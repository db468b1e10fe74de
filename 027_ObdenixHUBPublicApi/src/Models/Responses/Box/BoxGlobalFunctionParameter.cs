namespace Obdenix.HUB.Public.Api.Models.Responses.Box;

/// <summary>
/// Model for the parameter of the global function.
/// </summary>
public class BoxGlobalFunctionParameter
{
	/// <summary>
	/// Gets or sets the name of the parameter.
	/// </summary>
	public string ParameterName { get; set; }

	/// <summary>
	/// Gets or sets the type of the parameter.
	/// </summary>
	public string ParameterType { get; set; }

	/// <summary>
	/// Gets or sets the description of the parameter.
	/// </summary>
	public string Description { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to use a constraint for the parameter.
	/// </summary>
	public bool UseConstraint { get; set; }

	/// <summary>
	/// Gets or sets the constraints for the parameter.
	/// </summary>
	public BoxGlobalFunctionConstraint Constraint { get; set; }
}
