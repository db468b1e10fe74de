/*
 * Accepts a batch of box trust requests over POST and passes them to the box service, which builds
 * the ResponseResult sent back as JSON. The HUBAuthorize attribute lists the APIWebModules and
 * AP_BoxTrust rights for the endpoint.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.BoxTrustRequest;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Provides API methods for trusted boxes.
    /// </summary>
    public class BoxTrustController : BaseApiAuthController
    {
        private readonly IBoxService _boxService;
        /// <summary>
        /// Session and security services go only to the base controller; this class keeps just the
        /// box service.
        /// </summary>
        public BoxTrustController(IBoxService boxService, IAuthSessionService session, ISecurityService security)
            : base(session, security)
        {
            _boxService = boxService;
            
        }
        #region IActionResult

        #region POST

        /// <summary>
        /// Returns a <see cref="ResponseResult"/> with <see cref="ResponseResult.Data"/> contains the requested data
        /// </summary>
        [HttpPost]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.APIWebModules, AccessRightEnum.AP_BoxTrust }, false)]
        public async Task<ActionResult<ResponseResult>> AddTrustedBoxes([FromBody] TrustedBoxesSaveRequest trustedBoxesSaveRequest)
        {
            // The service decides success or error; the controller adds no checks of its own.
            ResponseResult response = await _boxService.AddTrustedBoxesAsync(trustedBoxesSaveRequest.BoxTrustRequests);
            return Json(response);
        }

        #endregion

        #endregion
    }
}
