namespace Obdenix.HUB.Public.Api.Models.Responses.Box;

/// <summary>
/// Represents a constraint for a Box global function parameter.
/// </summary>
public class BoxGlobalFunctionConstraint
{
	/// <summary>
	/// Gets or sets the maximum value for the constraint.
	/// </summary>
	public int Max { get; set; }

	/// <summary>
	/// Gets or sets the minimum value for the constraint.
	/// </summary>
	public int Min { get; set; }

	/// <summary>
	/// Gets or sets the size of the tick for the constraint.
	/// </summary>
	public int TickSize { get; set; }

	/// <summary>
	/// Gets or sets the list of values for the constraint.
	/// </summary>
	public List<string> Values { get; set; }

	/// <summary>
	/// Gets or sets the type of the constraint.
	/// </summary>
	public string Type { get; set; }
}
