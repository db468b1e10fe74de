/*
 * Upload models: creating a file reuses the update fields, the file and the uploader name, and
 * adds an optional destination Path.
 */
using Obdenix.HUB.Common;
using System.ComponentModel.DataAnnotations;

namespace Obdenix.HUB.Public.Api.Models.Request.Files
{
  public class FileManagementCreateRequest : FileManagementUpdateRequest
  {
    [McpParameter("Destination location of the file")]
    public string Path { get; set; }
  }

  public class FileManagementUpdateRequest
  {
    /// <summary>
    /// Required makes model validation reject a request without a file.
    /// </summary>
    [Required]
    [McpParameter("File to upload", mandatory: true)]
    public IFormFile File { get; set; }

    [McpParameter("User uploading the file")]
    public string Username { get; set; }
  }
}
