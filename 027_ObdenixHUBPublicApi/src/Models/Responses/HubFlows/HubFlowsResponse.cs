namespace Obdenix.HUB.Public.Api.Models.Responses.HubFlows;

/// <summary>
/// Response model carrying information about a work project.
/// </summary>
public class HubFlowProjectResponse
{
	/// <summary>
	/// The unique identifier of the work project.
	/// </summary>
	public int ProjectId { get; set; }

	/// <summary>
	/// The application identifier of the work project.
	/// </summary>
	public string? ApplicationId { get; set; }

	/// <summary>
	/// The name of the work project.
	/// </summary>
	public string? Name { get; set; }

	/// <summary>
	/// Indicates whether this is the active project.
	/// </summary>
	public bool IsSetActive { get; set; }

	/// <summary>
	/// The date of the last update to the project.
	/// </summary>
	public string? LastUpdated { get; set; }

	/// <summary>
	/// The date of the last activation of the project.
	/// </summary>
	public string? LastActivated { get; set; }

	/// <summary>
	/// A collection of hubFlows within the project.
	/// </summary>
	public List<HubFlowResponse>? HubFlows { get; set; }
}

/// <summary>
/// Response model carrying information about a hub flow.
/// </summary>
public class HubFlowResponse
{
	/// <summary>
	/// The unique identifier of the hubFlow.
	/// </summary>
	public int HubFlowId { get; set; }

	/// <summary>
	/// The name of the hubFlow.
	/// </summary>
	public string? Name { get; set; }

	/// <summary>
	/// The last date and time the hubFlow was started.
	/// </summary>
	public DateTime? LastStarted { get; set; }

	/// <summary>
	/// A collection of output lists related to the hubFlow.
	/// </summary>
	public List<HubFlowOutputListResponse>? OutputLists { get; set; }
}

/// <summary>
/// Response model carrying information about a hub flow output list.
/// </summary>
public class HubFlowOutputListResponse
{
	/// <summary>
	/// The unique identifier of the output list.
	/// </summary>
	public int ListId { get; set; }

	/// <summary>
	/// The name of the data source associated with the output list.
	/// </summary>
	public string DataName { get; set; }
}
