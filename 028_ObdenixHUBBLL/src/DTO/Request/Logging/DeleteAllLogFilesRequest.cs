/*
 * Carries one file name string for a log file deletion request.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Logging
{
	public class DeleteAllLogFilesRequest
	{
		public string FileName { get; set; }
	}
}
