using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response.ExternalWebAPI;
using Obdenix.HUB.Data;
using Obdenix.HUB.Web.Common.DTO;


namespace Obdenix.HUB.Controllers
{
    
    /// <summary>
    /// Provides external API methods for boxes of a user group.
    /// </summary>

    public class BoxManagerController : BaseApiUserGroupAuthController
    {
        /// <summary>
        /// Value of <see cref="IBoxService"/> to execute methods of box service.
        /// </summary>
        private readonly IBoxService _boxService;
        /// <summary>
        /// Authentication comes from the user group base controller, which is given the database
        /// directly, so there is no access-right attribute on these actions.
        /// </summary>
        public BoxManagerController(IBoxService boxService, IObdenixHUBDatabase obdenixDatabase)
            : base(obdenixDatabase)
        {
            _boxService = boxService;
        }

        #region IActionResult
        
        /// <summary>
        /// Returns a <see cref="ResponseResult"/> with <see cref="ResponseResult.Data"/> contains the requested data
        /// </summary>
        [HttpGet]
        public async Task<ActionResult<ResponseResult>> GetBoxes()
        {
            // The group key and the token flag both come from the base controller for the current
            // request, so only boxes of the calling group are listed.
            ResponseResult<List<BoxSyncResponse>> response = 
                await _boxService.GetBoxesForSyncByUserGroupKeyAsync(UserGroupKey, AuthTokenEnabled);
            // Wrapped in Json so the result is serialized explicitly, the same as in the other
            // external controllers.
            return Json(response);
        }
        #endregion 
    }
}
