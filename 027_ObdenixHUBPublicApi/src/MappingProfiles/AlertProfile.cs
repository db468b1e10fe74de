using AutoMapper;
using Obdenix.HUB.Public.Api.Models.Request.Alert;
using Obdenix.HUB.Public.Api.Models.Responses.Alert;
using Obdenix.HUB.BLL.DTO.Request.Notifications;
using Obdenix.HUB.BLL.DTO.Response.Notifications;

namespace Obdenix.HUB.Public.Api.MappingProfiles;

/// <summary>
/// Provides a mapping profile for AutoMapper to configure mappings between
/// alert request and response models within the Obdenix.HUB.Public.Api namespace.
/// </summary>
public sealed class AlertProfile : Profile
{
    /// <summary>
    /// Represents a mapping configuration for handling conversions between different alert-related types.
    /// Inherits from AutoMapper's Profile to define object mapping rules.
    /// </summary>
    public AlertProfile()
    {
        // Matched by member name only; a renamed property on either side is silently left at its
        // default.
        CreateMap<NotificationItemResponse, AlertNotificationItemResponse>();

        CreateMap<NotificationPageResponse, AlertsResponse>();


        // Sender becomes BoxName, and BoxDeviceID is always the literal "API", so every alert sent
        // through this service is recorded as coming from the service rather than a real device.
        CreateMap<SendAlertRequest, NotifyRequest>()
            .ForMember(dest => dest.BoxName, opt => opt.MapFrom(m => m.Sender))
            .ForMember(dest => dest.BoxDeviceID, opt => opt.MapFrom(m => "API"));
    }
}
