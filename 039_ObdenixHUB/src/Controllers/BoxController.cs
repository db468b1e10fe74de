using Microsoft.AspNetCore.Mvc;

using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.Controllers
{
    // The rest of BoxController, its services and constructor, stands in BoxController.CertificateDownload.cs.
    public partial class BoxController
    {

        #region Methods

        /// <summary>
        /// POST basetext/GetBoxTypes  POST, no json in body return BOXTYPES
        /// Gets box types.
        /// </summary>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxTypes()
        {
            // Takes no request body and no box ID: it returns the box types from the service,
            // wrapped with Json like the other actions.
            var result = await _boxService.GetBoxTypesAsync();

            return Json(result);
        }
        #endregion
    }
}
