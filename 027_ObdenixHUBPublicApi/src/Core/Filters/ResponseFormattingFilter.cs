using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Obdenix.HUB.Public.Api.Core.Attributes;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.Public.Api.Core.Filters;

/// <summary>
/// Ensures consistent response formatting:
/// ResponseResult processing + SuccessPostResult {"data":"Success"} + object-result
/// unwrap.
/// </summary>
public class ResponseFormattingFilter : IActionFilter
{
    void IActionFilter.OnActionExecuting(ActionExecutingContext context)
    {
        // Nothing to do before action execution.
    }

    void IActionFilter.OnActionExecuted(ActionExecutedContext context)
    {
        // Only results whose value is a ResponseResult are touched; every other result passes
        // through unchanged.
        ResponseResult? responseResult = context.Result switch
        {
            ObjectResult { Value: ResponseResult rr } => rr,
            JsonResult { Value: ResponseResult rr } => rr,
            _ => null,
        };

        if (responseResult != null)
        {
            // Error results that arrive as HTTP 200 are re-statused so the client receives
            // the real response object (status 500 when the handler set none).
            if (responseResult.Errors?.Count > 0 && context.HttpContext.Response.StatusCode == 200)
            {
                var statusCode = responseResult.StatusCode ?? 500;

                switch (context.Result)
                {
                    // An OkResult carries no value, so the switch never sees one here;
                    // OkObjectResult matches the ObjectResult case.
                    case OkResult:
                    case ObjectResult:
                        context.Result = new ObjectResult(responseResult) { StatusCode = statusCode };
                        break;
                    case JsonResult:
                        context.Result = new JsonResult(responseResult) { StatusCode = statusCode };
                        break;
                }

                return;
            }

            // Only set the status code if it hasn't been explicitly set
            // (because of a failed model validation e.g. another action filter).
            if (responseResult.StatusCode == null)
            {
                switch (context.HttpContext.Request.Method)
                {
                    // Only mutating verbs may collapse to the fixed success body; GET always falls
                    // through to the unwrapping below.
                    case "POST" or "PUT" or "DELETE":
                        // Handle result for actions marked with the SuccessPostResult attribute.
                        if (context.Result is OkObjectResult { StatusCode: >= 200 and < 300 } okResult
                            && context.Controller is ControllerBase controllerBase)
                        {
                            // The method is taken from the action descriptor of the executed action.
                            var methodInfo = (context.ActionDescriptor as ControllerActionDescriptor)?.MethodInfo;
                            var mutatorAttribute = methodInfo?.GetCustomAttribute<SuccessPostResultAttribute>();

                            if (mutatorAttribute != null)
                            {
                                context.Result = new JsonResult(new { data = "Success" })
                                {
                                    StatusCode = okResult.StatusCode,
                                };
                                return;
                            }
                        }

                        break;
                }

                // The status is written onto the shared result object before unwrapping, which
                // also covers the fallback case where the whole ResponseResult is returned.
                responseResult.StatusCode = 200;
                // Object-returning actions are returned unwrapped.
                context.Result = new ObjectResult(responseResult.GetDataValue() ?? responseResult)
                {
                    StatusCode = 200,
                };
            }
        }
    }
}
