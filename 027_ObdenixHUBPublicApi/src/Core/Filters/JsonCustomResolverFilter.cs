using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Obdenix.HUB.Public.Api.Core.Attributes;

namespace Obdenix.HUB.Public.Api.Core.Filters;

public class JsonCustomResolverFilter : IActionFilter
{
    public void OnActionExecuting(ActionExecutingContext context)
    {
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
        if (context?.Result is OkObjectResult result)
        {
            if (context.Controller is not ControllerBase controllerBase)
            {
                return;
            }

            // Lookup uses the method bound to the action descriptor, so overloaded or renamed
            // actions resolve to the exact method that ran.
            var method = (context.ActionDescriptor as ControllerActionDescriptor)?.MethodInfo;
            var resolverAttribute = method?.GetCustomAttribute<CustomSerializerSettingsAttribute>();

            if (resolverAttribute == null)
                return;

            // A new resolver instance is built per response; the resolver type needs a public
            // parameterless constructor and must implement IContractResolver or the cast fails.
            var settings = new JsonSerializerSettings
            {
                ContractResolver = (IContractResolver)Activator.CreateInstance(resolverAttribute.ResolverType)!,
            };
            var jsonString = JsonConvert.SerializeObject(result.Value, settings);

            // Replacing the OkObjectResult drops its own status code, so the status is recomputed
            // from the returned value instead.
            context.Result = new ContentResult
            {
                Content = jsonString,
                ContentType = "application/json",
                StatusCode = StatusCodeOf(result.Value),
            };
        }
    }

    /// <summary>
    /// Resolves the HTTP status code of a controller return value so it can be
    /// re-applied after the JSON result is rebuilt: a ResponseResult's own StatusCode,
    /// otherwise 500 when it has errors, anything else 200.
    /// </summary>
    private static int StatusCodeOf(object? value) => value is Web.Common.DTO.ResponseResult rr
        ? rr.StatusCode ?? (rr.HasErrors ? 500 : 200)
        : 200;
}
