/*
 * Authenticates box callers itself by reading the Bearer token from the Authorization header and
 * validating it with the JWT service, with no Authorize attribute on the class. A valid token
 * fills UserGroupId and BoxId for the derived controller's action. A missing, malformed or invalid
 * token ends the request with 401. AllowAnonymous actions pass straight through, with these values
 * left at 0 and false.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Obdenix.HUB.BLL.Abstractions.Services;

namespace Obdenix.HUB.Controllers.ExternalApi;

[Route("api/external/[controller]")]
public class BaseBoxAuthApiJwtController : BaseApiController
{
    private IJwtService _jwtService;

    public BaseBoxAuthApiJwtController(IJwtService jwtService)
    {
        _jwtService = jwtService;
    }

    protected int UserGroupId { get; private set; }
    protected int BoxId { get; private set; }
    protected bool IsAuthenticated { get; private set; }

    /// <inheritdoc />
    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        if (!context.ActionDescriptor.EndpointMetadata.Any(meta => meta is AllowAnonymousAttribute))
        {
            string? authHeader = context.HttpContext.Request.Headers["Authorization"].FirstOrDefault();
            // The prefix match is case-sensitive, so a header of "bearer abc" is rejected.
            if (!string.IsNullOrEmpty(authHeader) && authHeader.StartsWith("Bearer "))
            {
                // For "Bearer abc" this leaves "abc".
                string token = authHeader.Substring("Bearer ".Length);

                var tokenValidationResult = await _jwtService.ValidateBoxJwtToken(token);
                if (tokenValidationResult.isValid)
                {
                    UserGroupId = tokenValidationResult.userGroupId;
                    BoxId = tokenValidationResult.boxId;
                    IsAuthenticated = true;
                    await base.OnActionExecutionAsync(context, next);
                    return;
                }
            }

            // This is reached both when the header is unusable and when validation fails.
            context.HttpContext.Response.StatusCode = 401;
            context.Result = new JsonResult("Invalid access token!");
        }
        else
        {
            await base.OnActionExecutionAsync(context, next);
        }
    }
}
