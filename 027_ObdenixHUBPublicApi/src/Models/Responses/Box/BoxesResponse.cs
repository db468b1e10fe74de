using System.Text.Json.Serialization;

namespace Obdenix.HUB.Public.Api.Models.Responses.Box;

/// <summary>
/// Represents a response containing information about a Obdenix Box.
/// </summary>
public class BoxesResponse
{
	public string Name { get; set; }

	/// <summary>
	/// Version of the Runtime used by the box
	/// </summary>
	public string RuntimeVersion { get; set; }

	public string BoxID { get; set; }

	public string Group { get; set; }

	/// <summary>
	/// State is left out of the serialized JSON when it is null, which is the default value for a
	/// string.
	/// </summary>
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
	public string State { get; set; }

	public string IPAddress { get; set; }

	public string BoxGroup { get; set; }
}
