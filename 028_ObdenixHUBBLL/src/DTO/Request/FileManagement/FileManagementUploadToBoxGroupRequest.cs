using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementUploadToBoxGroupRequest : FileManagementBaseRequest
{
	public List<int> boxIds { get; set; }
	public int boxGroupId { get; set; }
	/// <summary>
	/// Keyed by int, with a string for each key.
	/// </summary>
	public Dictionary<int, string> uploadDefinedVariables { get; set; }

	/// <summary>
	/// n = only use upload definedVariables
	/// y = skip box values
	/// </summary>
	public bool skipBoxValues { get; set; } = false;
}
