/*
 * Serves the v1/alerts routes for reading and sending alerts, each guarded by a scope policy. Both
 * actions take the caller's user group from the session provider, pass the request to the
 * notification service, and use AutoMapper to convert between public API models and service DTOs.
 * Any exception is logged and answered with a 500 carrying a fixed message, so exception details
 * never reach the client.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Notifications;
using Obdenix.HUB.Public.Api.Core.Attributes;
using Obdenix.HUB.Public.Api.Models.Request.Alert;
using Obdenix.HUB.Public.Api.Models.Responses.Alert;
using Obdenix.HUB.Public.Api.Providers;
using Serilog;
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.HUB.Public.Api.Controllers;

/// <summary>
/// Controller with actions related to alerts.
/// </summary>
[Asp.Versioning.ApiVersion("1.0")]
[Tags("Alerts")]
[Microsoft.AspNetCore.Mvc.Route("v{version:apiVersion}/alerts")]
public class AlertController : BaseController
{
    private readonly INotificationService _notificationService;
    private readonly IMapper _mapper;

    #region Ctor

    /// <summary>
    /// Controller with actions related to alerts constructor.
    /// </summary>
    /// <param name="notificationService"><see cref="INotificationService"/>.</param>
    /// <param name="sessionProvider"><see cref="ISessionProvider"/>.</param>
    /// <param name="mapper"><see cref="IMapper"/>.</param>
    public AlertController(INotificationService notificationService, ISessionProvider sessionProvider, IMapper mapper) : base(sessionProvider)
    {
        _notificationService = notificationService;
        _mapper = mapper;
    }

    #endregion Ctor

    /// <summary>
    /// Gets alerts.
    /// </summary>
    /// <param name="request">Get alerts request.</param>
    /// <returns>Alerts.</returns>
    /// <response code="200">Success.</response>
    /// <response code="500">Internal server error.</response>
    /// <response code="401">Unauthorized.</response>
    [HttpGet]
    [McpEndpoint("get_alerts", "Retrieves alerts with pagination support")]
    [Authorize(Policy = AuthorizationPolicies.ReadAlerts)]
    public async Task<IActionResult> GetAlerts([FromQuery] GetAlertsRequest request)
    {
        try
        {
            // PageNumber is passed unchanged as PageIndex, so the service's own paging base
            // applies to what clients send, and UserGroupId is read from the session and sent with
            // the page request.
            var serviceResult = await _notificationService.GetNotificationPageDataAsync(
            new NotificationPageDataRequest
            {
                PageIndex = request.PageNumber,
                PageSize = request.PageSize
            }, UserGroupId);

            // A result with errors is still returned as 200, carrying the raw service result and
            // its error details. Only an error-free result is mapped to AlertsResponse, so clients
            // must inspect the body to detect failure.
            return serviceResult.HasErrors
                ? Ok(serviceResult)
                : Ok(_mapper.Map<AlertsResponse>(serviceResult.Data));
        }
        catch (Exception e)
        {
            Log.Error(e, $"An error occurred while retrieving alerts");
            return StatusCode(StatusCodes.Status500InternalServerError, "Failed to get alerts!");
        }
    }

    /// <summary>
    /// Sends an alert.
    /// </summary>
    /// <param name="notifyRequest">Request for sending an alert.</param>
    /// <returns>An empty response.</returns>
    /// <response code="200">Success.</response>
    /// <response code="500">Internal server error.</response>
    /// <response code="401">Unauthorized.</response>
    /// <response code="400">Bad request.</response>
    [HttpPost]
    [Authorize(Policy = AuthorizationPolicies.WriteAlerts)]
    [SuccessPostResult]
    [McpEndpoint("send_alert", "Sends an alert", false)]
    public async Task<IActionResult> SendAlert([FromBody] SendAlertRequest notifyRequest)
    {
        try
        {
            // The incoming model is mapped to the service's NotifyRequest. The full encoded URL of
            // this request (scheme, host, path and query) and the caller's user group are passed
            // along with it.
            var result =
                await _notificationService.NotifyByUserGroupId(
                    _mapper.Map<NotifyRequest>(notifyRequest), Request.GetEncodedUrl(), UserGroupId);
            // The service result goes back as a 200 body. Under the inherited ApiController
            // behaviour, invalid bodies are answered with 400 before this method runs.
            return Ok(result);
        }
        catch (Exception e)
        {
            Log.Error(e, $"An error occurred while sending an alert!");
            return StatusCode(StatusCodes.Status500InternalServerError, "Failed to send a alert!");
        }
    }
}
