using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.Common;
using System.ComponentModel.DataAnnotations;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Provides API methods for <see cref="BoxGroupUptimeSchedule"/>es.
    /// </summary>
    public class BoxGroupUptimeScheduleController : BaseApiAuthController
    {
        /// <summary>
        /// Set once in the constructor and never reassigned here.
        /// </summary>
        private readonly IBoxGroupUptimeScheduleService _scheduleService;

        public BoxGroupUptimeScheduleController(IBoxGroupUptimeScheduleService service, IAuthSessionService authSessionService, ISecurityService security) 
            : base(authSessionService, security)
        {
            _scheduleService = service;
        }

        /// <summary>
        /// Gets uptime schedule for <see cref="BoxGroup"/> with given id.
        /// </summary>
        /// <param name="boxGroupId">Requested box group id.</param>
        /// <returns><see cref="ResponseResult"/> contains schedule as <see cref="BoxUptimeScheduleResponse"/>.</returns>
        [HttpPost]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.APIWebModules, AccessRightEnum.BoxGroups }, false)]
        public async Task<ResponseResult> GetUptimeSchedule([FromBody] BoxScheduleGetRequest request)
        {
            // These actions return the result type directly instead of an action result, so every
            // outcome, errors included, goes out as the serialized result.
            var response = await _scheduleService.GetUptimeSchedule(request.BoxGroupId);
            return response;
        }

        /// <summary>
        /// Adds a new uptime schedule for <see cref="BoxGroup"/> with given id.
        /// </summary>
        /// <param name="request.BoxGroupId">Requested box group id.</param>
        /// <param name="request.StartUpTimes">The new start up times.</param>
        /// <param name="request.ShutDownTimes">The new shut down times.</param>
        /// <returns>A <see cref="ResponseResult"/> with no data.</returns>
        [HttpPost]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.APIWebModules, AccessRightEnum.BoxGroups }, false)]
        public async Task<ResponseResult> AddUptimeSchedule([FromBody] BoxScheduleAddRequest request)
        {
            // The start-up and shut-down lists are passed as separate arguments; any rule that
            // they pair up or have equal length is left to the service.
            var response = await _scheduleService.AddUptimeSchedule(request.BoxGroupId, request.StartUpTimes, request.ShutDownTimes);
            return response;
        }

        /// <summary>
        /// Updates schedule with given <paramref name="request.BoxGroupUptimeScheduleId"/>.
        /// </summary>
        /// <param name="request.BoxGroupUptimeScheduleId">Requested schedule id.</param>
        /// <param name="request.StartUpTimes">The new start up times.</param>
        /// <param name="request.ShutDownTimes">The new shut down times.</param>
        /// <returns>A <see cref="ResponseResult"/> with the result of the update.</returns>
        [HttpPost]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.APIWebModules, AccessRightEnum.BoxGroups }, false)]
        public async Task<ResponseResult> UpdateUptimeSchedule([FromBody] BoxScheduleUpdateRequest request)
        {
            // Updates are keyed by schedule id, not box group id, so the caller must first read
            // the schedule to learn its id.
            var response = await _scheduleService.UpdateUptimeSchedule(request.BoxGroupUptimeScheduleId, request.StartUpTimes, request.ShutDownTimes);
            return response;
        }

        /// <summary>
        /// Deletes schedule with given <paramref name="request.BoxGroupUptimeScheduleId"/>.
        /// </summary>
        /// <param name="request.BoxGroupUptimeScheduleId">Requested schedule id.</param>
        /// <returns>A <see cref="ResponseResult"/> with no data.</returns>
        [HttpPost]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.APIWebModules, AccessRightEnum.BoxGroups }, false)]
        public async Task<ResponseResult> DeleteUptimeSchedule([FromBody] BoxScheduleDeleteRequest request)
        {
            // Deletion is also keyed by schedule id; an unknown id is reported through the
            // returned result, not through this action.
            var response = await _scheduleService.DeleteUptimeSchedule(request.BoxGroupUptimeScheduleId);
            return response;
        }
    }
}
