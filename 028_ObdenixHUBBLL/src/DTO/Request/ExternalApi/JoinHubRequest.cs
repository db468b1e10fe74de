namespace Obdenix.HUB.BLL.DTO.Request.ExternalApi;

/// <summary>
/// Request with some inputs to join his Box onto the hub.
/// </summary>
public class JoinHubRequest
{
	/// <summary>
	/// Hostname or IP Address of HUB 
	/// </summary>
	public string HostnameOrIPAddress { get; set; }

	/// <summary>
	/// Id of his Box
	/// </summary>
	public string BoxId { get; set; }

	/// <summary>
	/// Username of OIDC User 
	/// </summary>
	public string Username { get; set; }

	/// <summary>
	/// Password of OIDC User 
	/// </summary>
	public string Password { get; set; }

}
