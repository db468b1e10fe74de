/*
 * Gathers the hub's settings data. This includes the stored settings as name, description, value
 * and type strings, the MQTT state, box update availability, the upload size limit, license
 * details, the host name and the endpoints. SettingItemResponse copies one Setting entity; callers
 * fill the other classes.
 */
using System;
using System.Collections.Generic;
using Obdenix.HUB.BLL.Services;
using Obdenix.HUB.BLL.DTO.Response.Licensing;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class SettingResponse
    {
        public SettingResponse()
        {
        }

        public List<SettingItemResponse> Settings { get; set; }
        public MQTTStateResponse MQTTState { get; set; }
        public string BoxUpdateAvailableVersion { get; set; }
        public bool IsDownloadingBoxUpdateFile { get; set; }
        /// <summary>
        /// Nullable, so a missing limit stays distinct from a limit of zero.
        /// </summary>
        public long? MaxUpdateFileUploadSizeBytes { get; set; }
        public LicenseResponse License { get; set; }
        public string HostName { get; set; }
        public string DefaultEndpoint { get; set; }
        public bool IsDefaultEndpointConfigured { get; set; }
        /// <summary>
        /// HubEndpoints starts empty while Settings starts null, so only the endpoint list can be
        /// added to right away.
        /// </summary>
        public List<HubEndpointResponse> HubEndpoints { get; set; } = new List<HubEndpointResponse>();
    }

    public class HubEndpointResponse
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string Scheme { get; set; }
        /// <summary>
        /// Nullable, so an endpoint can leave its port unset.
        /// </summary>
        public int? Port { get; set; }
    }

    public class SettingItemResponse
    {
        /// <summary>
        /// Maps the entity's SettingName, SettingDescription, SettingValue and SettingType to
        /// shorter names, one to one.
        /// </summary>
        public SettingItemResponse(Setting p)
        {
            Name = p.SettingName;
            Description = p.SettingDescription;
            Value = p.SettingValue;
            Type = p.SettingType;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
    }

    public class MQTTStateResponse
    {
        /// <summary>
        /// Both values are set at construction, and there is no parameterless constructor.
        /// </summary>
        public MQTTStateResponse(bool isRunning, string errorMessage)
        {
            IsRunning = isRunning;
            ErrorMessage = errorMessage;
        }

        public bool IsRunning { get; set; }
        public string ErrorMessage { get; set; }
    }
    
    public class LicenseResponse
    {
        public string LicenseKey { get; set; }
        public DateTime ExpirationDate { get; set; }
        /// <summary>
        /// The day count is stored next to the expiration date rather than computed from it here.
        /// </summary>
        public int DaysUntilExpiration { get; set; }
        public LicenseType LicenseType { get; set; }
        public bool IsValid { get; set; }
        public int HubFlows { get; set; }
        public int ObdenixLinks { get; set; }
        public int ObdenixLinkUsers { get; set; }
        /// <summary>
        /// Overrun holds a LicenseOverrunResult, which is filled by its caller.
        /// </summary>
        public LicenseOverrunResult Overrun { get; set; }
    }
}
