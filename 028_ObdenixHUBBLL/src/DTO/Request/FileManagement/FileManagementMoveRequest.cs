namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementMoveRequest : FileManagementListBaseRequest
{
	/// <summary>
	/// target path
	/// </summary>
	public string destination { get; set; }

	/// <summary>
	/// target commonfilename
	/// </summary>
	public string[] fullPaths { get; set; }

	/// <summary>
	/// overwrites existing file versions on true
	/// </summary>
	public bool overwrite { get; set; }
}
