/*
 * Runs a right check before every action of derived controllers unless the action is marked
 * AllowAnonymous. The required rights come from HUBAuthorize attributes in the action's endpoint
 * metadata plus one found on the controller type. The caller's rights are loaded by the user id
 * the JWT service reports. The caller passes by holding any one required right; otherwise the
 * request ends with 403 and the action never runs.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Controllers.ExternalApi;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.Attributes;
using Serilog;
using System.Reflection;

namespace Obdenix.HUB.Controllers.ExternalApi;

[ApiController]
[Authorize(AuthenticationSchemes = "Bearer")]
[Route("api/external/[controller]")]
public class BaseApiJwtController : BaseApiController
{
    private IObdenixHUBDatabase _obdenixDatabase;

    private IJwtService _jwtService;

    public BaseApiJwtController(IObdenixHUBDatabase obdenixDatabase, IJwtService jwtService)
    {
        _obdenixDatabase = obdenixDatabase;
        _jwtService = jwtService;
    }

    /// <inheritdoc />
    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        if (!context.ActionDescriptor.EndpointMetadata.Any(meta => meta is AllowAnonymousAttribute))
        {
            var operationRights = context.ActionDescriptor.EndpointMetadata.OfType<HUBAuthorizeAttribute>().ToList();

            // Null means no right is required, which is not the same as an empty list, and only a
            // HUBAuthorize found here or below turns the check on.
            List<AccessRightEnum>? operationAccessRights = operationRights.Count == 0
                ? null
                : operationRights.SelectMany(a => a.AccessRights).ToList();

            // Searching with inherit set to true also finds an attribute placed on a base class,
            // and only the first one found is used.
            var location = context.Controller.GetType().GetCustomAttributes(typeof(HUBAuthorizeAttribute), true).FirstOrDefault();
            var controllerAttribute = (HUBAuthorizeAttribute)location;
            if (controllerAttribute is not null)
            {
                // When the action itself named no rights, the controller's rights start a new list
                // so that the check still runs.
                operationAccessRights ??= new List<AccessRightEnum>();
                operationAccessRights.AddRange(controllerAttribute.AccessRights);
            }

            //check if the user has access to operation.
            if (operationAccessRights is not null)
            {
                // Rights named in both places, or more than once, are collapsed so each is tested
                // a single time.
                operationAccessRights = operationAccessRights.Distinct().ToList();
                var hasAccess = false;

                // if the user is authenticated by Bearer token.
                var userAccessRightIds =
                    (await _obdenixDatabase.UserGroupAccessRightRepository.GetAccessRightsByUserId(_jwtService.UserId))
                    .Select(r => r.AccessRightId).ToList();

                // Check if there are any operation rights the user has.
                foreach (var accessRight in operationAccessRights)
                {
                    // Rights are ORed: if the action needs Admin and the controller needs another
                    // right, a user who holds only that other right still passes.
                    if (userAccessRightIds.Contains((int)accessRight))
                    {
                        hasAccess = true;
                        break;
                    }
                }

                if (!hasAccess)
                {
                    // Setting Result without calling next short-circuits the pipeline, so the
                    // action body is skipped and the empty object is the response body.
                    context.HttpContext.Response.StatusCode = 403;
                    context.Result = new JsonResult(new { });
                    return;
                }
            }
        }

        await base.OnActionExecutionAsync(context, next);
    }
}
