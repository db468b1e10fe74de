/*
 * Serves file listing, download, upload and PBMX thumbnail reads over HTTP, and each action hands
 * its work to the file management service together with the caller's UserGroupKey from the base
 * controller. Paths use '/' as separator. Download and Thumbnail take the last segment as the file
 * name, and Thumbnail also keeps the folder prefix up to and including the last '/'.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Obdenix.HUB.Controllers;

public class FileManagerController : BaseApiUserGroupAuthController
{
    /// <summary>
    /// The service is injected once per controller instance, and every action here calls it.
    /// </summary>
    private readonly IFileManagementService _fileManagementService;

    /// <summary>
    /// The database goes straight to the base constructor, and this class keeps only the file
    /// service.
    /// </summary>
    public FileManagerController(IFileManagementService fileManagementService,
                                 IObdenixHUBDatabase obdenixDatabase) : base( obdenixDatabase )
    {
        _fileManagementService = fileManagementService;
    }

    /// <summary>
    /// Without a query value the listing starts at the root "/".
    /// </summary>
    [HttpGet]
    public async Task<ActionResult<ResponseResult>> List(
        [FromQuery] string path = "/" )
    {
        ResponseResult response;

        response =
            await _fileManagementService.ListFilesAsync( UserGroupKey,
                                                         path );

        return response;
    }


    [HttpGet]
    public async Task<ActionResult> Download(
        [FromQuery] string path )
    {
        try
        {
            byte[] fileContent;
            string fileName;

            // The byte array alone decides the outcome below, and an empty array is treated as a
            // missing file.
            fileContent =
                await _fileManagementService.DownloadFileByUserGroupKeyAsync( UserGroupKey,
                                                                              path );

            // The download name is the last '/' segment: "/docs/a.pbmx" gives "a.pbmx", and a path
            // ending in '/' gives an empty name.
            fileName = path.Split( '/' )[^1];

            // Zero bytes is answered with 404 rather than with an empty file.
            if ( fileContent.Length != 0 )
            {
                Stream stream = new MemoryStream( fileContent );
                return File( stream,
                             "application/octet-stream",
                             fileName );
            }
            else
            {
                return NotFound();
            }
        }
        catch ( Exception error )
        {
            // Any failure is logged, and its message is returned as plain content in place of a
            // file. This includes a null path, because Split cannot run on null.
            Log.Error( error,
                       error.Message );

            return Content( error.Message );
        }
    }

    /// <summary>
    /// RequestSizeLimit 20971520 bytes is 20 MiB, so the server rejects larger request bodies
    /// before the action runs.
    /// </summary>
    [HttpPost]
    [RequestSizeLimit( 20971520 )]
    public async Task<ActionResult<ResponseResult>> Upload(
        [FromForm] IFormCollection form )
    {
        // Only the first uploaded file is used and any others are ignored; a form with no files
        // gets 400.
        if ( form.Files.Count > 0 )
        {
            IFormFile
                file =
                    form.Files[0];

            string filename =
                form.Files[0].FileName;

            // The indexer returns the raw StringValues of the "path" form field, which is passed
            // on unchanged.
            var path = form["path"];

            // When this cast yields null, the fixed default uploader name below is sent instead.
            string username = (string)form["username"];

            ResponseResult response;
            // The stream is disposed when the using block ends, so the service must finish reading
            // it before its task completes.
            using ( Stream stream = file.OpenReadStream() )
            {
                response =
                    await _fileManagementService.UploadFileByUserGroupKeyAsync( UserGroupKey,
                                                                                path,
                                                                                filename,
                                                                                username ?? "Obdenix Designer User",
                                                                                stream );
            }

            return response;
        }
        else
        {
            return BadRequest( "Missing file." );
        }
    }

    [HttpGet]
    public async Task<ActionResult> Thumbnail(
        [FromQuery] string path )
    {
        try
        {
            // "/docs/a.pbmx" gives file "a.pbmx" and, through LastIndexOf('/') + 1, folder
            // "/docs/". A path with no '/' gets -1 + 1 = 0, so the folder is "" and the file is
            // the whole path.
            var split = path.Split( '/' );

            var file = split[^1];

            var folder = path.Substring( 0,
                                         path.LastIndexOf( '/' ) + 1 );

            var thumbnail =
                await _fileManagementService.GetPbmxThumbnailByUserGroupKeyAsync( folder,
                                                                                  file,
                                                                                  UserGroupKey );
            // Every thumbnail is sent under the fixed name thumb.png, whatever the source file is
            // called.
            return File( thumbnail,
                         "application/octet-stream",
                         "thumb.png" );
        }
        catch ( FileFormatException error )
        {
            // Format and not-found errors return their own messages as 400. Any other failure,
            // such as a null path, returns a generic 400 message.
            return BadRequest( error.Message );
        }
        catch ( FileNotFoundException error )
        {
            return BadRequest( error.Message );
        }
        catch ( Exception )
        {
            return BadRequest( "Unable to download thumbnail." );
        }
    }
}
