namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementLocationRequest
{
	/// <summary>
	/// Locations start and end with a slash.
	/// </summary>
	public string location { get; set; } // "/" is root, "/dir1/subdir1/" : get contents of subdir1 i.e dir1/subdir1/
}
