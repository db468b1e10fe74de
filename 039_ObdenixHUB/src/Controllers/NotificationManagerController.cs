/*
 * Lets a caller authenticated by user group create a notification through a single POST action.
 * The action passes the request body, the full encoded URL of the current request and the caller's
 * UserGroupKey to INotificationService.Notify, then returns the result as JSON.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Notifications;
using Obdenix.HUB.Data;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Notifications controller
    /// </summary>
    public class NotificationManagerController : BaseApiUserGroupAuthController
    {
        #region Properties

        private readonly INotificationService _notificationService;

        #endregion Properties

        #region Constructors

        /// <inheritdoc />
        public NotificationManagerController(INotificationService notificationService,
            IObdenixHUBDatabase obdenixDatabase) : base(obdenixDatabase)
        {
            _notificationService = notificationService;
        }

        #endregion Constructors

        #region Service methods

        /// <summary>
        /// Creates a new notification
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> Notify([FromBody] NotifyRequest notifyParams) {
            // GetEncodedUrl builds the scheme, host, path and query string of this request in
            // encoded form, and the service receives it together with the group key.
            var result = await _notificationService.Notify(notifyParams, Request.GetEncodedUrl(), UserGroupKey);
            return Json(result);
        }

        #endregion Service methods

    }
}
