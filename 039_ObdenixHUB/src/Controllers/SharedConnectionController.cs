/*
 * Lists shared connections and their types, and saves or deletes connections, each by delegating
 * to ISharedConnectionService. The listing actions carry no HUBAuthorize attribute of their own.
 * Saving and deleting each require it with the Connections right.
 */
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.SharedConnections;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;
using System.Threading.Tasks;

namespace Obdenix.HUB.Controllers {
  public class SharedConnectionController : BaseApiAuthController {
    private readonly ISharedConnectionService _sharedConnectionService;

    public SharedConnectionController(ISharedConnectionService sharedConnectionService, IAuthSessionService session, ISecurityService security)
            : base(session, security) {
      _sharedConnectionService = sharedConnectionService;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> GetSharedConnections() {
      var result = await _sharedConnectionService.GetSharedConnectionsAsync();
      return Json(result);
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> GetSharedConnectionTypes() {
      var result = await _sharedConnectionService.SharedConnectionTypesAsync();
      return Json(result);
    }

    [HttpPost]
    [HUBAuthorize(new[] { AccessRightEnum.Connections })]
    public async Task<ActionResult<ResponseResult>> SaveSharedConnection([FromBody] SharedConnectionSaveRequest sharedConnectionSaveParams) {
      var result = await _sharedConnectionService.SaveSharedConnectionAsync(sharedConnectionSaveParams);
      // The service result is returned directly and converted to the action result, while the
      // other actions wrap theirs with Json.
      return result;
    }

    [HttpPost]
    [HUBAuthorize(new[] { AccessRightEnum.Connections })]
    public async Task<ActionResult<ResponseResult>> DeleteConnection([FromBody] SharedConnectionBaseRequest getParam) {
      // Only the fields of SharedConnectionBaseRequest are bound for deletion, not a full save
      // request.
      var result = await _sharedConnectionService.DeleteConnection(getParam);
      return Json(result);
    }
  }
}
