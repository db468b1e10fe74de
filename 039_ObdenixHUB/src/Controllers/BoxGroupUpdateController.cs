using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Common;
using System.ComponentModel.DataAnnotations;
using Obdenix.HUB.Common.Resources;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Provides API methods for <see cref="BoxGroupUpdate"/>es.
    /// </summary>
    public class BoxGroupUpdateController : BaseApiAuthController
    {
        /// <summary>
        /// Set once in the constructor and never reassigned here.
        /// </summary>
        private IBoxGroupUpdateService _updateService;

        public BoxGroupUpdateController(IAuthSessionService authSessionService, ISecurityService security, IBoxGroupUpdateService updateService)
            : base(authSessionService, security)
        {
            _updateService = updateService;
        }

        /// <summary>
        /// Gets scheduled update for <see cref="BoxGroup"/> with given id.
        /// </summary>
        /// <param name="request.boxGroupId">Requested box group id.</param>
        /// <returns><see cref="ResponseResult"/> contains scheduled update as <see cref="BoxGroupScheduledUpdateResponse"/>.</returns>
        [HttpPost]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.APIWebModules, AccessRightEnum.BoxGroups }, false)]
        public async Task<ActionResult<ResponseResult>> GetBoxGroupScheduledUpdate([FromBody] BoxGroupBaseRequest request)
        {
            // No null check on the request, so a missing body fails before reaching the service.
            var response = await _updateService.GetBoxGroupScheduledUpdateAsync(request.boxGroupId);
            return response;
        }

        /// <summary>
        /// Adds a new scheduled update for <see cref="BoxGroup"/> with given id.
        /// </summary>
        /// <param name="boxGroupId">Requested box group id.</param>
        /// <param name="dateTime">Schedule date and time.</param>
        /// <returns>A <see cref="ResponseResult"/> with no data.</returns>
        [HttpPost]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.APIWebModules, AccessRightEnum.BoxGroups }, false)]
        public async Task<ActionResult<ResponseResult>> AddBoxGroupScheduledUpdate([FromBody] BoxGroupScheduledUpdateAddRequest request)
        {
                // A missing body is answered with the date-and-time prompt instead of an
                // exception; this is the only action in this controller that guards against a null
                // request.
                if (request == null)
                    return new ResponseResult(ResourcesHelper.GetValue("BoxGroupUpdateController_PleaseSelectDateAndTimeForTheUpdate"));

                // The date and time are passed on unchanged, so checks on past or invalid times
                // are left to the service.
                var response = await _updateService.AddBoxGroupScheduledUpdateAsync(request.boxGroupId, request.dateTime);
                return response;
        }

        /// <summary>
        /// Deletes scheduled update of box group with given <paramref name="request.boxGroupId"/>.
        /// </summary>
        /// <param name="request.boxGroupId">Requested box group id.</param>
        /// <returns>A <see cref="ResponseResult"/> with no data.</returns>
        [HttpPost]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.APIWebModules, AccessRightEnum.BoxGroups }, false)]
        public async Task<ActionResult<ResponseResult>> DeleteBoxGroupScheduledUpdate([FromBody] BoxGroupBaseRequest request)
        {
            // Like the get action, a missing body fails here rather than returning a message.
            var response = await _updateService.DeleteBoxGroupScheduledUpdateAsync(request.boxGroupId);
            return response;
        }

        /// <summary>
        /// Checks for box group update issues.
        /// </summary>
        /// <returns>A <see cref="ResponseResult"/> with the update issue status.</returns>
        [HttpPost]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.APIWebModules }, false)]
        public async Task<ActionResult<ResponseResult>> CheckUpdateIssues()
        {
            // Only the general web module right is needed, not the box group right, because the
            // check covers all groups rather than one.
            return await _updateService.CheckBoxGroupUpdateIssuesAsync();
        }

        /// <summary>
        /// Dismisses box group update issues.
        /// </summary>
        /// <returns>A <see cref="ResponseResult"/> with no data.</returns>
        [HttpPost]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.APIWebModules }, false)]
        public async Task<ActionResult<ResponseResult>> DismissUpdateIssues()
        {
            // Dismissal needs the same single right as the check, so any user who can see the
            // issues can also clear them.
            return await _updateService.DismissBoxGroupUpdateIssuesAsync();
        }
    }
}
