/*
 * Writes the error body for a response whose status code is already set. It picks JSON when the
 * matched endpoint carries UseJsonResultForErrorsAttribute and a small HTML page otherwise.
 * GenerateJsonErrorResult builds the same JSON shape for a message the caller supplies.
 */
using Obdenix.WebServer.Core;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Obdenix.WebServer.Core.Attributes;

namespace Obdenix.WebServer.Helpers;

public static class ContentHelper
{
    public static async Task GenerateErrorPageAsync(HttpContext context)
    {
        var endpoint = context.GetEndpoint();
        // With no matched endpoint this yields an empty array, so the request falls through to the
        // HTML branch.
        var jsonResultsAttributes = endpoint?.Metadata.GetOrderedMetadata<UseJsonResultForErrorsAttribute>() ?? Array.Empty<UseJsonResultForErrorsAttribute>();
        
        var message = ReasonPhrases.GetReasonPhrase(context.Response.StatusCode);
        string stringToWrite;
        
        if (jsonResultsAttributes.Count > 0) //Use json response for apis.
        {
            // For 401, a message stored in HttpContext.Items under "AuthErrorMessage" replaces the
            // reason phrase. For 403, a permission note is appended to it.
            message = context.Response.StatusCode switch
            {
                403 => $"{message}: You don't have permission to access the requested resource on this server.",
                401 => context.Items["AuthErrorMessage"]?.ToString() ?? message,
                _ => message
            };
            
            // errorID and errorDetails are filled with empty strings, and the message is escaped
            // with JsonEscape before insertion. A null message becomes "Unknown error.".
            stringToWrite = "{{\r\n\t\"error\": \"{0}\",\r\n\t\"errorID\": \"{1}\"\r\n,\t\"errorDetails\": \"{2}\"\r\n}}"
                .ReplaceWith(message?.JsonEscape() ?? "Unknown error.", string.Empty, string.Empty);
            context.Response.ContentType = "application/json";
        }
        else
        {
            stringToWrite = "<html><body><pre>Status Code: " + context.Response.StatusCode + "; " + message + "</pre></body></html>";
            context.Response.ContentType = "text/html";
        }

        await context.Response.WriteAsync(stringToWrite).ConfigureAwait(false);
    }
    
    public static string GenerateJsonErrorResult(string errorMessage)
    {
        return "{{\r\n\t\"error\": \"{0}\",\r\n\t\"errorID\": \"{1}\"\r\n,\t\"errorDetails\": \"{2}\"\r\n}}"
            .ReplaceWith(errorMessage?.JsonEscape() ?? "Unknown error.", string.Empty, string.Empty);
    }
}
