/*
 * Result filter that turns a PipeServerResponse wrapped in an ObjectResult into a concrete MVC
 * result; any other result passes through unchanged. Error responses become content with the
 * response's own status when there is HTML or content to show. Otherwise they become an
 * error-message object result whose status is picked from the response's status code. File
 * responses become a byte result, with an optional inline Content-Disposition so the browser shows
 * the file. Remaining responses are sent as raw content, defaulting to JSON.
 */
using System;
using System.Net.Mime;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

namespace Obdenix.WebServer.Core.Filters;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public class ProcessActionResultAttribute : ResultFilterAttribute
{
    public override void OnResultExecuting(ResultExecutingContext context)
    {
        if (context != null)
            if (context.Result is ObjectResult {Value: PipeCommunication.PipeServerResponse serverResponse})
            {
                // Fehlerbehandlung
                if (serverResponse.HasError)
                {
                    IActionResult result;

                    // For HTML errors the content wins over the error message. With null content,
                    // the error message is sent as HTML under the response's status code.
                    if (serverResponse.ContentType == "text/html")
                        result = new ContentResult
                        {
                            Content = serverResponse.Content == null ? serverResponse.ErrorMessage : serverResponse.Content.ToString(),
                            StatusCode = serverResponse.StatusCode,
                            ContentType = serverResponse.ContentType
                        };
                    else if (serverResponse.Content != null)
                        result = new ContentResult
                        {
                            Content = serverResponse.Content.ToString(),
                            StatusCode = serverResponse.StatusCode,
                            ContentType = serverResponse.ContentType
                        };
                    else
                    {
                        // Without content, only 400 and 409 keep their code. Any other status, for
                        // example 404 or 503, is sent as 500 with the error message as body.
                        switch (serverResponse.StatusCode)
                        {
                            case StatusCodes.Status400BadRequest:
                                result = new BadRequestObjectResult(serverResponse.ErrorMessage);
                                break;
                            case StatusCodes.Status409Conflict:
                                result = new ConflictObjectResult(serverResponse.ErrorMessage);
                                break;
                            default:
                                result = new ObjectResult(serverResponse.ErrorMessage)
                                {
                                    StatusCode = StatusCodes.Status500InternalServerError
                                };
                                break;
                        }
                    }

                    context.Result = result;
                }
                // Datei-Ergebnis
                else if (serverResponse.IsFile)
                {
                    // Without inline display, no Content-Disposition header is added here and the
                    // file name is not passed on.
                    if (serverResponse.ShowFileInBrowser)
                    {
                        var disposition = new ContentDisposition
                        {
                            FileName = serverResponse.FileName,
                            Inline = true // Datei im Browser anzeigen
                        };
                        // The header is set directly on the response before the result runs, so it
                        // goes out together with the file bytes.
                        context.HttpContext.Response.Headers[HeaderNames.ContentDisposition] = disposition.ToString();
                    }

                    // A missing content type falls back to application/octet-stream.
                    context.Result = new FileContentResult(serverResponse.FileBytes, serverResponse.ContentType ?? "application/octet-stream");
                }
                // JSON-Ergebnis
                else
                {
                    // Content is the object's ToString, so a null Content gives an empty body
                    // under the given status code.
                    context.Result = new ContentResult
                    {
                        Content = serverResponse.Content?.ToString(),
                        StatusCode = serverResponse.StatusCode,
                        ContentType = serverResponse.ContentType ?? "application/json"
                    };
                }
            }

        // Called for every result, whether it was replaced above or not.
        base.OnResultExecuting(context);
    }
}
