/*
 * Serves security data from ISecurityService as JSON over POST, turning a null result from the
 * service into HTTP 500.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response.Security;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Obdenix.HUB.Controllers {
  /// <summary>
  /// Derives from BaseApiController and takes no session or security service, unlike the
  /// controllers built on BaseApiAuthController.
  /// </summary>
  public class SecurityController : BaseApiController {
    private readonly ISecurityService _securityControllerHandler;

    public SecurityController(ISecurityService securityControllerHandler) {
      _securityControllerHandler = securityControllerHandler;
    }

    [HttpPost]
    public async Task<IActionResult> GetSecurity() {
      var result = await _securityControllerHandler.GetSecurityAsync();
      return result == null ? StatusCode(500) : Json(result);
    }
  }
}
