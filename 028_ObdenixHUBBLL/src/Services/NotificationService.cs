/*
 * Handles incoming alerts and the notification page. An alert is first validated and tied to a
 * user group, then stored, and then sent out as e-mails and a push message. The other methods let
 * the signed-in user page through, solve and delete their group's notifications, and manage the
 * group's e-mail recipients. The group of the session's UserID decides ownership: a record of
 * another group gets the same NotFound result as a missing one. The public methods that touch the
 * database catch exceptions, log them, and return a ResponseResult carrying the message instead of
 * throwing.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Notifications;
using Obdenix.HUB.BLL.DTO.Response.Notifications;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Repositories;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services
{
    public class NotificationService : INotificationService
    {
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        private readonly IObdenixHUBDatabase _obdenixDatabase;
        /// <summary>
        /// Sends the stored e-mail rows for a notification id once WriteNotificationAsync has
        /// created them.
        /// </summary>
        private readonly INotificationMessageService _notificationMessageService;
        private readonly IPushNotificationService _pushNotificationService;
        /// <summary>
        /// Supplies the UserID whose user group scopes page reads and every ownership check below.
        /// </summary>
        private readonly IAuthSessionService _session;
        private readonly IConfiguration _configuration;

        public NotificationService(IObdenixHUBDatabase obdenixDatabase,
            IAuthSessionService session,
            INotificationMessageService notificationService,
            IPushNotificationService pushNotificationService,
            IConfiguration configuration
            )
        {
            _obdenixDatabase = obdenixDatabase;
            _session = session;
            _notificationMessageService = notificationService;
            _pushNotificationService = pushNotificationService;
            _configuration = configuration;
        }

        /// <summary>
        /// Entry point keyed by a group key string. NotifyByUserGroupId takes a numeric id instead;
        /// both share validation and WriteNotificationAsync.
        /// </summary>
        public async Task<ResponseResult> Notify(NotifyRequest notifyParams, string requestUrl, string userGroupKey)
        {
            try
            {
                // A blank key throws, but the catch below turns it into an error ResponseResult,
                // so callers never see the exception.
                if (userGroupKey.IsNullOrWhiteSpace())
                {
                    throw new InvalidOperationException("UserGroupKey must have a value");
                }

                // Validation runs before any database access, so malformed input costs no lookup.
                var validationResult = ValidateNotifyRequest(notifyParams);
                if (validationResult != null)
                    return validationResult;

                UserGroup userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey).ConfigureAwait(true);
                // An unknown key is answered with 400 and nothing is stored.
                if (userGroup == null)
                {
                    return new ResponseResult<bool>("No user group was found for the provided UserGroupKey.",
                        null, false, (int)HttpStatusCode.BadRequest);
                }

                return await WriteNotificationAsync(notifyParams, requestUrl, userGroup.UserGroupId).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(ex.Message);
            }
        }

        public async Task<ResponseResult> NotifyByUserGroupId(NotifyRequest notifyParams, string requestUrl, int userGroupId)
        {
            try
            {
                var validationResult = ValidateNotifyRequest(notifyParams);
                if (validationResult != null)
                    return validationResult;

                // Looks up the group only to confirm that it exists; the id passed on comes from
                // the loaded record.
                UserGroup userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupId).ConfigureAwait(true);
                if (userGroup == null)
                {
                    return new ResponseResult<bool>("No user group was found for the provided user group id.",
                        null, false, (int)HttpStatusCode.BadRequest);
                }

                return await WriteNotificationAsync(notifyParams, requestUrl, userGroup.UserGroupId).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(ex.Message);
            }
        }

        /// <summary>
        /// Returns null when the request is acceptable, or a 400 result describing the first
        /// problem found. Only Description and Priority are checked, so BoxName and BoxDeviceID
        /// pass through as given.
        /// </summary>
        private static ResponseResult? ValidateNotifyRequest(NotifyRequest notifyParams)
        {
            if (notifyParams == null)
            {
                return new ResponseResult<bool>(
                    "The request body is missing or is not valid JSON. Send BoxName, Description, Priority and BoxDeviceID.",
                    null, false, (int)HttpStatusCode.BadRequest);
            }

            if (notifyParams.Description.IsNullOrWhiteSpace())
            {
                return new ResponseResult<bool>(
                    "Description must have a value.",
                    null, false, (int)HttpStatusCode.BadRequest);
            }

            // Accepts only 0, 1 and 2 (for example, -1 and 3 are rejected), matching the three
            // subject labels used when the e-mail is built.
            if (notifyParams.Priority is < 0 or > 2)
            {
                return new ResponseResult<bool>(
                    "Priority should be 0 (Info), 1 (Warning), or 2 (Problem).",
                    null, false, (int)HttpStatusCode.BadRequest);
            }

            return null;
        }

        /// <summary>
        /// Order matters here. The notification is saved before its NotificationId is read to
        /// generate e-mail rows, and those rows exist before SendNotification reads them back. Push
        /// comes last, after e-mail.
        /// </summary>
        private async Task<ResponseResult> WriteNotificationAsync(NotifyRequest notifyParams, string requestUrl, int userGroupId)
        {
            try
            {
                var notification = new Notification
                {
                    Description = notifyParams.Description,
                    BoxDeviceId = notifyParams.BoxDeviceID,
                    BoxName = notifyParams.BoxName,
                    Priority = notifyParams.Priority,
                    BoxRequestUrl = requestUrl,
                    UserGroupId = userGroupId
                };

                await _obdenixDatabase.NotificationRepository.SaveNotificationAsync(notification);
                // The success result is built before the sends. If e-mail or push throws, the
                // catch returns an error result instead, although the notification is already
                // stored.
                var result = new ResponseResult<bool>(null, null, true);
                await _obdenixDatabase.NotificationRepository.GenerateEmailNotifications(notification.NotificationId);
                Log.Verbose($"Notification: {notification.NotificationId} Before Send");

                await _notificationMessageService.SendNotification(notification.NotificationId);
               
                // Goes to the whole user group with a fixed title and the description as text; the
                // GUID identifies the alert.
                await _pushNotificationService.SendNotification(userGroupId, "New Alert", notification.Description, notification.NotificationGuid.ToString());
                return result;
            }
            catch (Exception exe2)
            {
                Log.Error(exe2, exe2.Message);
                return new ResponseResult(exe2.Message);
            }
        }

        /// <summary>
        /// Builds one page for the notification screen: a paged list of notifications, all solved
        /// notifications, and the group's e-mail settings.
        /// </summary>
        public async Task<ResponseResult<NotificationPageResponse>> GetNotificationPageDataAsync(NotificationPageDataRequest notificationPageDataParams, int? userGroupIdParam = null)
        {
            try
            {
                // A group id supplied by the caller takes precedence; without one, the session
                // user's group is used.
                int userGroupId = userGroupIdParam == null ? (await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID)).UserGroupId : (int)userGroupIdParam;

                // Item1 holds the rows of the requested page, and Item2 holds the total count that
                // goes into RowsCount.
                var dbModels = await _obdenixDatabase.NotificationRepository.GetNotificationsAsync(userGroupId, notificationPageDataParams.PageSize, notificationPageDataParams.PageIndex);

                var notifications = dbModels.Item1.Select(p => new NotificationItemResponse(p)).ToList();

                // Solved notifications are fetched in full, not paged.
                var dbModelsSolved = await _obdenixDatabase.NotificationRepository.GetSolvedNotificationsAsync(userGroupId);

                var solvedNotifications = dbModelsSolved.Select(p => new NotificationItemResponse(p)).ToList();

                var dbEmailSettings = await _obdenixDatabase.EmailNotificationSettingRepository.GetUserGroupEmailNotificationSettingsAsync(userGroupId).ConfigureAwait(false);
                var emailNotificationSettings = dbEmailSettings.Select(p => new EmailNotificationSettingResponse(p)).ToList();

                var notificationPageResponse = new NotificationPageResponse();
                notificationPageResponse.Notifications = notifications;
                notificationPageResponse.SolvedNotifications = solvedNotifications;
                // An empty settings list is sent as null rather than as an empty list.
                notificationPageResponse.EmailNotificationSettings = emailNotificationSettings.Count == 0 ? null : emailNotificationSettings;
                notificationPageResponse.RowsCount = dbModels.Item2;

                return new ResponseResult<NotificationPageResponse>(null, null, notificationPageResponse);
            }
            catch (Exception exe)
            {
                Log.Error(exe, exe.Message);
                return new ResponseResult<NotificationPageResponse>(exe.Message);
            }
        }

        /// <summary>
        /// With an id, marks one notification as solved after an ownership check. Without an id,
        /// solves every notification of the session user's group.
        /// </summary>
        public async Task<ResponseResult> SolveNotificationAsync(NotificationBaseRequest param)
        {
            try
            {
                if (param.NotificationID.HasValue)
                {

                    var model = await _obdenixDatabase.NotificationRepository.GetNotificationAsync(param.NotificationID.Value);
                    if (model == null)
                    {
                        return new ResponseResult("The requested notification was not found.", null, (int)HttpStatusCode.NotFound);
                    }
                    int ownerGroupId = (await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID)).UserGroupId;
                    // Another group's notification gets the same NotFound as a missing one, so the
                    // response does not reveal whether the id exists.
                    if (model.UserGroupId != ownerGroupId)
                    {
                        return new ResponseResult("The requested notification was not found.", null, (int)HttpStatusCode.NotFound);
                    }
                    model.Solved = true;
                    await _obdenixDatabase.NotificationRepository.SaveNotificationAsync(model);
                }
                else
                {
                    int userGroupId = (await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID)).UserGroupId;
                    await _obdenixDatabase.NotificationRepository.SolveAllNotificationsAsync(userGroupId);
                }
                return new ResponseResult<bool>(null, null, true);
            }
            catch (Exception exe)
            {
                Log.Error(exe, exe.Message);
                return new ResponseResult(exe.Message);
            }
        }

        /// <summary>
        /// Deletion is soft: IsDeleted is set and saved, and the row stays. Without an id, the bulk
        /// path is scoped to the session user's group.
        /// </summary>
        public async Task<ResponseResult> DeleteNotificationAsync(NotificationDeleteRequest param)
        {
            try
            {
                if (param.NotificationID.HasValue)
                {

                    var model = await _obdenixDatabase.NotificationRepository.GetNotificationAsync(param.NotificationID.Value);
                    if (model == null)
                    {
                        return new ResponseResult("The requested notification was not found.", null, (int)HttpStatusCode.NotFound);
                    }

                    int ownerGroupId = (await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID)).UserGroupId;
                    if (model.UserGroupId != ownerGroupId)
                    {
                        return new ResponseResult("The requested notification was not found.", null, (int)HttpStatusCode.NotFound);
                    }

                    model.IsDeleted = true;
                    await _obdenixDatabase.NotificationRepository.SaveNotificationAsync(model);
                }
                else
                {
                    int userGroupId = (await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID)).UserGroupId;
                    // The bulk path reads param.Solved.Value. If Solved is null this throws, and
                    // the catch returns the message as an error result.
                    await _obdenixDatabase.NotificationRepository.DeleteAllNotificationsAsync(userGroupId, param.Solved.Value);
                }

                return new ResponseResult<bool>(null, null, true);
            }
            catch (Exception exe)
            {

                Log.Error(exe, exe.Message);
                return new ResponseResult(exe.Message);
            }
        }

        public async Task<ResponseResult> AddEmailNotificationSettingAsync(EmailNotificationSettingRequest param)
        {
            try
            {
                // The group always comes from the session, so a setting can be added only to the
                // caller's own group.
                int userGroupId = (await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID).ConfigureAwait(false)).UserGroupId;

                var enSetting = new EmailNotificationSetting()
                {
                    EmailAddress = param.EmailAddress,
                    IsEnabled = param.IsEnabled,
                    UserGroupId = userGroupId
                };

                _obdenixDatabase.EmailNotificationSettingRepository.Add(enSetting);
                await _obdenixDatabase.SaveChangesAsync();

                return new ResponseResult<bool>(null, null, true);

            }
            catch (Exception exe)
            {
                Log.Error(exe, exe.Message);
                return new ResponseResult(exe.Message);
            }
        }

        /// <summary>
        /// Unlike notifications, a setting is removed outright after the same lookup and ownership
        /// check.
        /// </summary>
        public async Task<ResponseResult> DeleteEmailNotificationSettingAsync(EmailNotificationSettingRequest param)
        {
            try
            {
                var model = await _obdenixDatabase.EmailNotificationSettingRepository.GetAsync(param.EmailNotificationSettingId);
                if (model == null)
                {
                    return new ResponseResult("The requested email notification setting was not found.", null, (int)HttpStatusCode.NotFound);
                }
                int userGroupId = (await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID).ConfigureAwait(false)).UserGroupId;
                if (model.UserGroupId != userGroupId)
                {
                    return new ResponseResult("The requested email notification setting was not found.", null, (int)HttpStatusCode.NotFound);
                }
                _obdenixDatabase.EmailNotificationSettingRepository.Remove(model);
                await _obdenixDatabase.SaveChangesAsync();

                return new ResponseResult<bool>(null, null, true);

            }
            catch (Exception exe)
            {
                Log.Error(exe, exe.Message);
                return new ResponseResult(exe.Message);
            }
        }

        /// <summary>
        /// Only IsEnabled is copied from the request; the address and group keep their stored
        /// values.
        /// </summary>
        public async Task<ResponseResult> UpdateEmailNotificationSettingAsync(EmailNotificationSettingRequest param)
        {
            try
            {
                var model = await _obdenixDatabase.EmailNotificationSettingRepository.GetAsync(param.EmailNotificationSettingId);
                if (model == null)
                {
                    return new ResponseResult("The requested email notification setting was not found.", null, (int)HttpStatusCode.NotFound);
                }

                int userGroupId = (await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID).ConfigureAwait(false)).UserGroupId;
                if (model.UserGroupId != userGroupId)
                {
                    return new ResponseResult("The requested email notification setting was not found.", null, (int)HttpStatusCode.NotFound);
                }

                model.IsEnabled = param.IsEnabled;

                _obdenixDatabase.EmailNotificationSettingRepository.Update(model);
                await _obdenixDatabase.SaveChangesAsync();

                return new ResponseResult<bool>(null, null, true);

            }
            catch (Exception exe)
            {
                Log.Error(exe, exe.Message);
                return new ResponseResult(exe.Message);
            }
        }
        public async Task<ResponseResult> LoginForQRCode(LoginForQRCodeRequest param)
        {
            return new ResponseResult();
        }
    }
}
