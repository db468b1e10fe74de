/*
 * Reports the hub's runtime state to API callers: the MQTT broker endpoint and status, the hub
 * version and the current license. GetHubInfo combines the injected MQTT server, the license
 * service and the external address helper into one anonymous payload. When the license check
 * returns null, it substitutes an invalid placeholder license. GetHubVersion returns only the
 * version string, read the same way from the executing assembly's file.
 */
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions;
using Obdenix.HUB.Data;
using Obdenix.HUB.Web.Common.DTO;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Common.Helpers;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Manages the hub connections
    /// </summary>
    public class HubConnectionManagerController : BaseApiUserGroupAuthController
    {   
        private readonly IObdenixHUBDatabase _database;
        /// <summary>
        /// Source of the port, host, running flag and secure-channel flag reported by GetHubInfo.
        /// </summary>
        private readonly IMqttHubServer _mqttHubServer;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Connection end point Ctor
        /// </summary>
        /// <param name="obdenixDatabase"></param>
        /// <param name="mqttHubServer"></param>
        /// <param name="licenseService"></param>
        public HubConnectionManagerController(IObdenixHUBDatabase obdenixDatabase, IMqttHubServer mqttHubServer, ILicenseService licenseService) : base(obdenixDatabase)
        {
            this._database = obdenixDatabase;
            this._mqttHubServer = mqttHubServer;
            this._licenseService = licenseService;
        }

        /// <summary>
        /// Get the Hub Info including the MQTT server state, the hub version and the license state
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<ActionResult<ResponseResult>> GetHubInfo()
        {
            var currentAssembly = Assembly.GetExecutingAssembly();
            // FileVersionInfo reads the version resource of the assembly file on disk, so the
            // reported value is the file version, not the assembly version.
            var fvi = FileVersionInfo.GetVersionInfo(currentAssembly.Location);
            string hubVersion = fvi.FileVersion;

            var licenseResult = await _licenseService.CheckHubLicenseAsync()
                .ConfigureAwait(false);

            // A null check result becomes a placeholder with type 0, MinValue expiry and -1 days.
            // This way the response always carries all four license fields.
            if (licenseResult == null)
            {
                licenseResult = new()
                {
                    IsValid = false,
                    LicenseType = 0,
                    ExpirationDate = DateTime.MinValue,
                    DaysToExpiration = -1
                };
            }

            // When an external address is configured, its host replaces the broker's own host name
            // in the response. The port still comes from the MQTT server in either case.
            var extAddr = ExternalHubAddressHelper.Resolve();
            string mqttDisplayHost = extAddr != null && extAddr.IsConfigured
                ? extAddr.Host
                : _mqttHubServer.MQTTServer;

            // Message and second argument are null, so the anonymous object is the response's only
            // content.
            return Json(new ResponseResult<object>(null, null, new
            { 
                MQTTServerPort = _mqttHubServer.MQTTServerPort,
                MQTTServer = mqttDisplayHost,
                IsMQTTRunning = _mqttHubServer.IsRunning,
                IsMQTTSecureChannel = _mqttHubServer.IsSecureChannel,
                HubVersion = hubVersion,
                LicenseIsValid = licenseResult.IsValid,
                LicenseType = licenseResult.LicenseType,
                LicenseExpirationDate = licenseResult.ExpirationDate,
                LicenseDaysToExpiration = licenseResult.DaysToExpiration
            }));
        }

        /// <summary>
        /// Get the hub version
        /// </summary>
        [HttpGet]
        public ActionResult<ResponseResult> GetHubVersion()
        {
            // Same version lookup as in GetHubInfo, without the license or MQTT data.
            var currentAssembly = Assembly.GetExecutingAssembly();
            var fvi = FileVersionInfo.GetVersionInfo(currentAssembly.Location);
            string version = fvi.FileVersion;
            return Json(new ResponseResult<string>(null, null, version));
        }
    }
}
