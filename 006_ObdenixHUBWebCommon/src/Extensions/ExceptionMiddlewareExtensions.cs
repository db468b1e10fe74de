/*
 * Installs a global exception handler that writes a JSON ResponseResult for any unhandled
 * exception. MessageException supplies its own status code and text; every other exception gets a
 * resource-based generic message with status 500, so its details are not returned to the client.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.HUB.Web.Common.Exceptions;

namespace Obdenix.HUB.Web.Common.Extensions;

public static class ExceptionMiddlewareExtensions
{
    public static void ConfigureExceptionHandler(this IApplicationBuilder app)
    {
        app.UseExceptionHandler(appError =>
        {
            appError.Run(async context =>
            {
                // Set before the feature check, so when no exception feature exists the reply is a
                // 500 with a JSON content type and an empty body.
                context.Response.StatusCode = 500;
                context.Response.ContentType = "application/json";
                var contextFeature = context.Features.Get<IExceptionHandlerFeature>();
                if (contextFeature != null)
                {
                    ResponseResult response;
                    if (contextFeature.Error is MessageException messageException)
                    {
                        context.Response.StatusCode = (int)messageException.StatusCode;
                        // For example, a 404 "Not found" yields status 404 and errors ["Not
                        // found"], while a 500 "Timeout" yields "An error occurred: Timeout.
                        // Please try again later."
                        response = messageException.StatusCode == System.Net.HttpStatusCode.InternalServerError
                            ? new ResponseResult($"An error occurred: {messageException.ErrorMessage}. Please try again later.")
                            : new ResponseResult(messageException.ErrorMessage);
                    }
                    else
                    {
                        response = new ResponseResult(ResourcesHelper.GetValue("ExceptionMiddlewareExtensions_OopsSomethingWentWrongPleaseTryAgainLater"));
                    }

                    // Output holds warnings, errors and StatusCode; HasErrors is ignored, and
                    // StatusCode is null because none is passed here.
                    var serializedResponse = JsonConvert.SerializeObject(response);
                    await context.Response.WriteAsync(serializedResponse);
                }
            });
        });
    }
}
