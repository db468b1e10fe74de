/*
 * Reads an uploaded certificate package into memory once and sends the same bytes, with a numeric
 * store identifier, to each box whose ID appears in a comma-separated list. For each box it loads
 * the box record and the current session user's user-group link, then calls the box connection. An
 * upload failure on one box is logged and added to a combined message, and the loop goes on to the
 * next box. The result is an error holding that message if any box failed, otherwise a bool true
 * result; an empty file or an exception outside the per-box step ends with an error result.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services
{
    /// <summary>
    /// Basisklasse für alle BOX Services
    /// </summary>
    public abstract partial class BoxBaseService
    {
        /// <summary>
        /// Uploads a certificate package to a list of boxes.
        /// </summary>
        /// <param name="strstore"> Certificate store identifier </param>
        /// <param name="strboxIds"> Comma separated list of Box IDs</param>
        /// <param name="file"> The uploaded certificate package </param>
        /// <returns>
        /// Response with the errors of the boxes that failed, otherwise true
        /// </returns>
        public async Task<ResponseResult> UploadPackageNoSasAsync(
               StringValues strstore, StringValues strboxIds, IFormFile file)
        {
            try
            {
                // Non-numeric store text throws a FormatException here, which the outer catch
                // turns into an error result.
                int store = Convert.ToInt32((string)strstore);
                String[] strBoxIds = strboxIds.ToString().Split(',');
                // Select is lazy, so int.Parse runs as the foreach enumerates; an ID such as "x"
                // in "1,x" throws only after box 1 has been processed.
                var boxIds = strBoxIds.Select(int.Parse);
                // A zero-length upload returns the localized error without contacting any box.
                if (file.Length > 0)
                {
                    await using var target = new MemoryStream();

                    await file.CopyToAsync(target);
                    // The bytes are copied out once and the same array goes to every box.
                    var byteValues = target.ToArray();

                    var message = new StringBuilder();
                    foreach (var boxId in boxIds)
                    {
                        var box = await ObdenixDatabase.Boxes
                            .FirstOrDefaultAsync(p => p.BoxId == boxId);

                        var userGroupBox = await ObdenixDatabase.UserGroupRepository
                            .GetUserGroupBoxAsync(boxId, Session.UserID);

                        // The inner try keeps one box's failure from stopping the uploads to the
                        // remaining boxes.
                        try
                        {
                            await ObdenixBoxConnection.AddCertificateAsync(
                                new BoxConnectionInfo(box, userGroupBox),
                                byteValues,
                                store);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, ex.Message);
                            // The lazy pattern strips each tag-like "<...>" piece, so "Denied
                            // <b>x</b>" becomes "Denied x"; each entry ends with two br tags for
                            // HTML display.
                            message.AppendLine($"{box.Name}: {Regex.Replace(ex.Message, "<.*?>", string.Empty)}<br/><br/>");
                        }
                    }

                    // A single failed box makes the whole result an error, even if the other boxes
                    // succeeded.
                    if (message.Length > 0)
                    {
                        return new ResponseResult(message.ToString());
                    }

                    return new ResponseResult<bool>(data: true);
                }
                else
                {
                    return new ResponseResult(ResourcesHelper.GetValue("BoxBaseControllerHandler_ThereWasAnErrorOnUploadingFile"));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(errors: new() { ex.Message });
            }
        }
    }
}
