/*
 * Lets callers list web runtime users and turn a user's license on or off. Both are POST actions
 * that return the service's ResponseResult as JSON.
 */
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.WebRuntime;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.Controllers;

/// <summary>
/// The class-level attribute names Admin as the right for both actions.
/// </summary>
[HUBAuthorize(new[] { AccessRightEnum.Admin })]
public class WebRuntimeUserController : BaseApiAuthController
{
    private readonly IWebRuntimeService _webRuntimeService;

    public WebRuntimeUserController(IWebRuntimeService webRuntimeService, IAuthSessionService session, ISecurityService security)
        : base(session, security)
    {
        _webRuntimeService = webRuntimeService;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> GetWebRuntimeUsers()
    {
        ResponseResult result = await _webRuntimeService.GetUsersAsync();
        return Json(result);
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> SetWebRuntimeUserLicense([FromBody] WebRuntimeUserLicenseRequest param)
    {
        // Only the two request fields are passed on, and Json sends its default status, so callers
        // read the outcome from the ResponseResult.
        ResponseResult result = await _webRuntimeService.SetUserLicenseAsync(param.UserId, param.Licensed);
        return Json(result);
    }
}
