using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Provides external API methods for shared connections of a user group.
    /// </summary>
    public class ConnectionManagerController : BaseApiUserGroupAuthController
    {
        /// <summary>
        /// Value of <see cref="ISharedConnectionService"/> to execute methods of connection service.
        /// </summary>
        private readonly ISharedConnectionService _sharedConnectionService;
        /// <summary>
        /// Like the box manager, authentication comes from the group key checked by the user group
        /// base controller, so no access-right attribute is needed.
        /// </summary>
        public ConnectionManagerController(ISharedConnectionService sharedConnectionService, IObdenixHUBDatabase obdenixDatabase)
            : base(obdenixDatabase)
        {
            _sharedConnectionService = sharedConnectionService;
        }

        #region IActionResult

        #region GET

        /// <summary>
        /// Returns a <see cref="ResponseResult"/> with <see cref="ResponseResult.Data"/> contains the requested data
        /// </summary>
        [HttpGet]
        public async Task<ActionResult<ResponseResult>> GetConnections()
        {
            // Only the group key is passed, unlike the box listing, which also passes the token
            // flag.
            ResponseResult response = await _sharedConnectionService.GetSharedConnectionsByUserGroupKeyAsync(UserGroupKey);
            // Serialized with Json so external clients get the same format as from the box listing
            // endpoint.
            return Json(response);
        }
		#endregion        

		#endregion
	}
}
