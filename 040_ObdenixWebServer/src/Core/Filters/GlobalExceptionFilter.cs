/*
 * Turns an unhandled action exception into a 500 response carrying the exception message, then
 * logs the full exception as critical. Endpoints marked with UseJsonResultForErrorsAttribute get
 * the body written straight to the response through ContentHelper. All other endpoints get a
 * JsonResult set as the context result.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Obdenix.Common.Logging;
using Obdenix.WebServer.Core.Attributes;
using Obdenix.WebServer.Helpers;

namespace Obdenix.WebServer.Core.Filters;

public class GlobalExceptionFilter : IExceptionFilter
{
    /// <summary>
    /// async void lets MVC continue before the awaited log finishes; the error body is written
    /// and the handled flag is set before the first await.
    /// </summary>
    public async void OnException(ExceptionContext exceptionContext)
    {
        if (exceptionContext?.Exception != null)
        {
            // Only one level is unwrapped: for an outer exception wrapping an inner one, the inner
            // message is sent and the inner exception is logged.
            var exception = exceptionContext.Exception.InnerException ?? exceptionContext.Exception;

            var endpoint = exceptionContext.HttpContext.GetEndpoint();

            var endpointAttribute = endpoint?.Metadata.GetOrderedMetadata<UseJsonResultForErrorsAttribute>() ?? Array.Empty<UseJsonResultForErrorsAttribute>();

            exceptionContext.HttpContext.Response.StatusCode = StatusCodes.Status500InternalServerError;

            // The write blocks on its task and leaves the context result unset, so the body is
            // already on the response when the exception is marked handled.
            if (endpointAttribute != null && endpointAttribute.Count > 0)
                exceptionContext.HttpContext.Response.WriteAsync(ContentHelper.GenerateJsonErrorResult(exception.Message)).GetAwaiter().GetResult();
            else
            {
                var response = exceptionContext.HttpContext.Response;
                exceptionContext.Result = new JsonResult(exception.Message);
                response.ContentType = "application/json";
            }

            // Marks the exception as handled so MVC does not rethrow it.
            exceptionContext.ExceptionHandled = true;

            await Log.Critical(exception.ToString()).ConfigureAwait(false);
        }
    }
}
