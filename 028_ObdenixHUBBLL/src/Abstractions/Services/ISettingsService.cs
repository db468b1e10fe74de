/*
 * Contract for loading and saving settings, both of which take the caller's IMqttHubServer, plus a
 * synchronous query for the available box update version.
 */
using Obdenix.HUB.BLL.DTO.Request.Settings;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.HUB.Data.Models;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Abstractions.Services;

public interface ISettingsService
{
    Task<ResponseResult> GetSettingsAsync(IMqttHubServer mqttHubServer);
    Task<ResponseResult> SaveAsync(SettingSaveRequest settingSaveParams, IMqttHubServer mqttHubServer);
    
    ResponseResult GetBoxUpdateAvailableVersion();
}
