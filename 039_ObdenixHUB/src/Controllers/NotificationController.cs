/*
 * Serves notification page data, solving and deleting notifications, QR-code login, and the
 * adding, deleting and updating of email notification settings. Each action forwards its request
 * body to INotificationService and wraps the result with Json. The class attribute applies the
 * listed access rights to every action. Exceptions from the first four actions propagate
 * unchanged. The three email-setting actions catch every exception and treat a thrown error and a
 * null result alike, answering with a bare 403 status.
 */
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Notifications;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Notifications controller
    /// </summary>
    [HUBAuthorize(new[] { AccessRightEnum.InUseByServer, AccessRightEnum.AllowNotAssignedUserAccessNotifications })]
    public class NotificationController : BaseApiAuthController
    {
        #region Properties

        // This one service handles every action in this controller, notification and email-setting
        // calls alike.
        private readonly INotificationService _notificationControllerHandler;

        #endregion Properties

        #region Constructors

        /// <inheritdoc />
        public NotificationController(INotificationService notificationControllerHandler,
            IAuthSessionService session, ISecurityService security) : base(session, security)
        {
            _notificationControllerHandler = notificationControllerHandler;
        }

        #endregion Constructors

        #region Service methods

        /// <summary>
        /// Gets the notification page data
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> GetNotificationPageData([FromBody] NotificationPageDataRequest notificationPageDataParams)
        {
            var result = await _notificationControllerHandler.GetNotificationPageDataAsync(notificationPageDataParams);
            // Json produces a JsonResult, so the result is always written as JSON, whatever format
            // the client asks for.
            return Json(result);
        }

        /// <summary>
        /// Solves a notification
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> SolveNotification([FromBody] NotificationBaseRequest notificationBaseParams)
        {
            var result = await _notificationControllerHandler.SolveNotificationAsync(notificationBaseParams);
            return Json(result);
        }

        /// <summary>
        /// Deletes a notification
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> DeleteNotification([FromBody] NotificationDeleteRequest notificationBaseParams)
        {
            var result = await _notificationControllerHandler.DeleteNotificationAsync(notificationBaseParams);
            return Json(result);
        }

        /// <summary>
        /// Login and gets the token for the QR code sign in
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> LoginForQRCode([FromBody] LoginForQRCodeRequest LoginForQRCode)
        {
            // This service method has no Async suffix, but it is awaited like the others, and its
            // result is wrapped the same way.
            var result = await _notificationControllerHandler.LoginForQRCode(LoginForQRCode);
            return Json(result);
        }

        #endregion Service methods

        #region Url Methods

        /// <summary>
        /// Adds an email notification setting
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> AddEmailNotificationSetting([FromBody] EmailNotificationSettingRequest param)
        {
            // Starts as null so that an exception caught below leaves it null and leads into the
            // 403 branch.
            Web.Common.DTO.ResponseResult model = null;

            try
            {
                model = await _notificationControllerHandler
                    .AddEmailNotificationSettingAsync(param);
            }
            catch { }

            // A null result from the service and an exception swallowed above both end here, as
            // status 403 with no response body.
            if (model == null)
            {
                return StatusCode(403);
            }

            return Json(model);
        }
        
        /// <summary>
        /// Deletes an email notification setting
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> DeleteEmailNotificationSetting([FromBody] EmailNotificationSettingRequest param)
        {
            // Null until the service returns, so a swallowed exception is detected by the check
            // below.
            Web.Common.DTO.ResponseResult model = null;

            try
            {
                model = await _notificationControllerHandler
                    .DeleteEmailNotificationSettingAsync(param);
            }
            catch { }

            // Same rule as for adding: null or an exception becomes a 403 with no body.
            if (model == null)
            {
                return StatusCode(403);
            }

            return Json(model);
        }

        /// <summary>
        /// Updates an email notification setting
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> UpdateEmailNotificationSetting([FromBody] EmailNotificationSettingRequest param)
        {
            // The update uses the same request type as add and delete; only the service method
            // differs.
            Web.Common.DTO.ResponseResult model = null;

            try
            {
                model = await _notificationControllerHandler
                    .UpdateEmailNotificationSettingAsync(param);
            }
            catch { }

            // Again a null result or an exception gives 403; any other result, including a failed
            // ResponseResult, is returned as JSON.
            if (model == null)
            {
                return StatusCode(403);
            }

            return Json(model);
        }


        #endregion Url Methods
    }
}
