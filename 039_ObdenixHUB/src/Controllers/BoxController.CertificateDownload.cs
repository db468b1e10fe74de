using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;
using System.IO.Compression;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Provides API methods for <see cref="Box"/>es.
    /// </summary>
    [ApiController]
    public partial class BoxController : BoxBaseController
    {
        /// <summary>
        /// Kept alongside the base controller's copy so this controller can call the certificate
        /// download directly.
        /// </summary>
        private readonly IBoxService _boxService;
        public BoxController(IBoxService boxService, IAuthSessionService session, ISecurityService security, IBackgroundOperationService backgroundOperations, BoxUpdateProcessor boxUpdateProcessor) : base(boxService, session, security, backgroundOperations, boxUpdateProcessor)
        {
            _boxService = boxService;
        }

        /// <summary>
        /// Downloads certificate for box with given <paramref name="boxBaseParams.BoxID"/>.
        /// </summary>
        /// <param name="boxBaseParams.BoxID">Requested box id.</param>
        /// <returns>Box certificate as stream.</returns>
        [HttpPost]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.APIWebModules, AccessRightEnum.WebModuleBoxes }, false)]
        public async Task<IActionResult> DownloadBoxCertificate([FromBody] BoxBaseRequest boxBaseParams)
        {
            try
            {
                // The box id comes straight from the request body; any failure from the service,
                // including an unknown id, is caught below.
                var stream = await _boxService.DownloadBoxCertificateAsync(boxBaseParams.BoxID);
                // The stream is handed to the file result, which writes it to the response and
                // disposes it; the download name is always "test" whatever the box.
                return File(stream, "application/octet-stream", "test");
            }
            catch (Exception ex)
            {
                // Any exception becomes an error result with its message, which the base controller
                // answers with status 500.
                return Json(new ResponseResult(ex.Message));
            }

        }
    }
}
