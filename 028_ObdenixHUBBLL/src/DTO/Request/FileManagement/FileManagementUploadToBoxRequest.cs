namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementUploadToBoxRequest : FileManagementBaseRequest
{
	/// <summary>
	/// A single target box; uploadDefinedVariables is a JSON string.
	/// </summary>
	public int boxId { get; set; }

	/// <summary>
	/// this is a json string with a dictionary of key value pairs of { componentPath#parameterName : parameterValue, ... }
	/// </summary>
	public string uploadDefinedVariables { get; set; }
}
