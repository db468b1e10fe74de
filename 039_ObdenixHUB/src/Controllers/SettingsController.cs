/*
 * Lists and saves settings, and reports the available box update version, for callers passing the
 * HUBAuthorize check with the Settings and Admin rights. The MQTT hub server is handed into each
 * settings call, so the service works with it while reading or saving.
 */
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Settings;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;
using System.Threading.Tasks;

namespace Obdenix.HUB.Controllers {
  [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
  public class SettingsController : BaseApiAuthController {
    private readonly ISettingsService _settingsService;
    private readonly IMqttHubServer _mqttHubServer;

    public SettingsController(ISettingsService settingsService, IAuthSessionService session, ISecurityService security, IMqttHubServer mqttHubServer)
            : base(session, security) {
      _settingsService = settingsService;
      _mqttHubServer = mqttHubServer;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> List() {
      var result = await _settingsService.GetSettingsAsync(_mqttHubServer);
      return Json(result);
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> Save([FromBody] SettingSaveRequest settingSaveParams) {
      var result = await _settingsService.SaveAsync(settingSaveParams, _mqttHubServer);

      // After a save with no errors, the reply is replaced by a freshly loaded settings list, so
      // the client sees the stored values. With errors, the save result and its error list go back
      // instead.
      if(result.Errors.Count == 0) {
        result = await _settingsService.GetSettingsAsync(_mqttHubServer);
      }

      return result;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> GetBoxUpdateAvailableVersion() {
      // The service call runs synchronously, and its result is returned as is, without Json
      // wrapping.
      return _settingsService.GetBoxUpdateAvailableVersion();
    }
  }
}
