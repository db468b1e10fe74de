/*
 * Contract for raising notifications, paging through them, marking them solved or deleting them,
 * and managing email notification settings. Results come back as ResponseResult, with page data
 * typed as NotificationPageResponse.
 */
using Obdenix.HUB.BLL.DTO.Request.Notifications;
using Obdenix.HUB.BLL.DTO.Response.Notifications;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services;

public interface INotificationService
{
    /// <summary>
    /// The target group is given here as an optional key string, or as an integer id in
    /// NotifyByUserGroupId. The caller passes requestUrl in both cases.
    /// </summary>
    Task<ResponseResult> Notify(NotifyRequest notifyParams, string requestUrl, string? userGroupKey = null);
    Task<ResponseResult> NotifyByUserGroupId(NotifyRequest notifyParams, string requestUrl, int userGroupId);
    Task<ResponseResult<NotificationPageResponse>> GetNotificationPageDataAsync(
        NotificationPageDataRequest notificationPageDataParams, int? userGroupId = null);
    Task<ResponseResult> SolveNotificationAsync(NotificationBaseRequest param);
    Task<ResponseResult> DeleteNotificationAsync(NotificationDeleteRequest param);

    Task<ResponseResult> AddEmailNotificationSettingAsync(EmailNotificationSettingRequest param);
    Task<ResponseResult> DeleteEmailNotificationSettingAsync(EmailNotificationSettingRequest param);
    Task<ResponseResult> UpdateEmailNotificationSettingAsync(EmailNotificationSettingRequest param);
    Task<ResponseResult> LoginForQRCode(LoginForQRCodeRequest param);
}
