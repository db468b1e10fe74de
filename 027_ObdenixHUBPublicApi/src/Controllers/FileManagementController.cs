using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Public.Api.Core.Attributes;
using Obdenix.HUB.Public.Api.Models.Request.Files;
using Obdenix.HUB.Public.Api.Providers;
using Serilog;

namespace Obdenix.HUB.Public.Api.Controllers;

/// <summary>
/// Unlike the box controllers, these actions have no try/catch, so exceptions from the services
/// reach the framework's handling.
/// </summary>
[ApiVersion("1.0")]
[Route("v{version:apiVersion}/files")]
[Tags("FileManagement")]
public class FileManagementController : BaseController
{
    private readonly IFileManagementService _fileManagementService;
    private readonly IUserGroupService _userGroupService;

    public FileManagementController(
        ISessionProvider sessionProvider,
        IUserGroupService userGroupService,
        IFileManagementService fileManagementService) : base(sessionProvider)
    {
        _fileManagementService = fileManagementService;
        _userGroupService = userGroupService;
    }

    /// <summary>
    /// Gets a list of all files and directories inside of the requested directory
    /// </summary>
    /// <param name="path">Path where to search for files and directories (starts at root)</param>
    /// <response code="200">Returns a list of all files and subdirectories</response>
    [HttpGet]
    [Authorize(Policy = "ReadFiles")]
    [McpEndpoint("list_files", "Gets a list of all files and directories inside of the requested directory", true)]
    public async Task<ActionResult> GetFiles([FromQuery] string path = "/")
    {
        // Every file action scopes by the group key, not the raw UserGroupId.
        var userGroupKey = await _userGroupService.GetUserGroupKey(UserGroupId);
        var result = await _fileManagementService.ListAccessableFilesByUserGroupKeyAsync(userGroupKey, path);

        return Ok(result);
    }

    /// <summary>
    /// Upload and update have no McpEndpoint attribute, so they are not offered as tools, as with
    /// DownloadFile.
    /// </summary>
    [HttpPost]
    [RequestSizeLimit(20971520)]
    [Authorize(Policy = "WriteFiles")]
    public async Task<ActionResult> CreateFile([FromForm] FileManagementCreateRequest request)
    {
        if (request.File is null)
        {
            return BadRequest("Missing file.");
        }

        var file = request.File;
        var filename = file.FileName;
        // A missing path falls back to the root, matching the GetFiles default.
        var path = request.Path ?? "/";
        // Uploads without a username are recorded under "API-User".
        var username = request.Username ?? "API-User";
        var userGroupKey = await _userGroupService.GetUserGroupKey(UserGroupId);
        // The stream lives until the action returns, so the service must finish reading it before
        // then.
        using var fileStream = file.OpenReadStream();
        var result = await _fileManagementService.CreateFileByUserGroupKeyAsync(userGroupKey, path, filename, username, fileStream);
        if (result.HasErrors)
        {
            // When the service gives no status code, errors are sent as 400.
            return StatusCode(result.StatusCode ?? 400, result.Errors);
        }

        return Ok();
    }

    /// <summary>
    /// Gets all the metadata and version metadata of the given file.
    /// </summary>
    /// <param name="headId">Database Head ID of the file, the ID is returned when creating a file or any of the list actions."/></param>
    /// <response code="200">File and all its versions</response>
    [HttpGet("{headId}")]
    [Authorize(Policy = "ReadFiles")]
    [McpEndpoint("get_file", "Gets all the metadata and version metadata of the given file.", true)]
    public async Task<ActionResult> GetFile(long headId)
    {
        var userGroupKey = await _userGroupService.GetUserGroupKey(UserGroupId);
        var result = await _fileManagementService.GetFileByUserGroupKeyAsync(userGroupKey, headId);
        return Ok(result);
    }
    
    /// <summary>
    /// Replaces the given file with the one in the request.
    /// </summary>
    /// <param name="headId">Database Head ID of the file, the ID is returned when creating a file or any of the list actions."/></param>
    /// <response code="200">Update successful</response>
    [HttpPut("{headId}")]
    [RequestSizeLimit(20971520)]
    [Authorize(Policy = "WriteFiles")]
    public async Task<ActionResult> UpdateFile(long headId, [FromForm] FileManagementUpdateRequest request)
    {
        if (request.File is null)
        {
            return BadRequest("Missing file.");
        }
        
        // The name of the uploaded file is passed along, so a replacement may carry a different
        // name than the current version.
        var filename = request.File.FileName;
        var username = request.Username ?? "API-User";
        var userGroupKey = await _userGroupService.GetUserGroupKey(UserGroupId);
        using var fileStream = request.File.OpenReadStream();
        var result = await _fileManagementService.UpdateFileByUserGroupKeyAsync(userGroupKey, username, filename, headId, fileStream);
        if (result.HasErrors)
        {
            return StatusCode(result.StatusCode ?? 400, result.Errors);
        }

        return Ok();
    }
    
    /// <summary>
    /// Deletes the given file and all its versions
    /// </summary>
    /// <param name="headId">Database Head ID of the file, the ID is returned when creating a file or any of the list actions."/></param>
    /// <response code="200">Deletion successful</response>
    [HttpDelete("{headId}")]
    [Authorize(Policy = "WriteFiles")]
    [McpEndpoint("delete_file", "Deletes the given file and all its versions", false)]
    public async Task<ActionResult> DeleteFile(long headId)
    {
        var userGroupKey = await _userGroupService.GetUserGroupKey(UserGroupId);
        var result = await _fileManagementService.DeleteFileByUserGroupKeyAsync(userGroupKey, headId);
        if (result.HasErrors)
        {
            return StatusCode(result.StatusCode ?? 400, result.Errors);
        }

        return Ok();
    }

    /// <summary>
    /// Downloads the given files latest version.
    /// </summary>
    /// <param name="headId">Database Head ID of the file, the ID is returned when creating a file or any of the list actions."/></param>
    /// <response code="200">Downloads file in the response body.</response>
    [HttpGet("{headId}/download")]
    [Authorize(Policy = "ReadFiles")]
    public async Task<ActionResult> DownloadFile(long headId)
    {
        var userGroupKey = await _userGroupService.GetUserGroupKey(UserGroupId);
        // The name is fetched in its own call before the content, so the file is read twice for
        // one download.
        var filename = await _fileManagementService.GetFileNameByUserGroupKeyAsync(userGroupKey, headId);
        var fileContent = await _fileManagementService.DownloadFileByUserGroupKeyAsync(userGroupKey, headId);
        // An empty array is treated as missing, so a stored zero-byte file also yields 404.
        if (fileContent.Length < 1)
        {
            return NotFound("File not found.");
        }

        // The content is always sent as octet-stream whatever the file type; the name sets the
        // attachment file name.
        return File(fileContent, "application/octet-stream", filename);
    }
}
