using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.License;
using Obdenix.HUB.BLL.Services;
using Obdenix.HUB.Web.Common.DTO;
using System;
using System.Threading.Tasks;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Handles validation and updates of the license
    /// </summary>
    [ApiController]
    public class LicenseController : BaseApiController
    {
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseController"/> class starts up with LicenseService assignment.
        /// </summary>
        public LicenseController(ILicenseService licenseService)
        {
            this._licenseService = licenseService;
        }

        /// <summary>
        /// Checks the actual license.
        /// </summary>
        /// <response code="200">Success. Returns true.</response>
        /// <response code="409">License could not be checked.</response>
        /// <response code="500">An unspecified error occured.</response>
        [HttpPost]
        public async Task<ActionResult<ResponseResult>> CheckLicense()
        {
            var licenseCheckResult = await _licenseService.CheckHubLicenseAsync()
                .ConfigureAwait(false);

            // The check result is wrapped as it is, including when it is null, and always with
            // status 200.
            return new ResponseResult<BLL.DTO.Response.Licensing.CheckLicenseResult>(null, null, licenseCheckResult, 200);
        }

        /// <summary>
        /// Updates the license with the provided license key.
        /// </summary>
        /// <returns></returns>
        public async Task<ActionResult<ResponseResult>> UpdateLicense([FromBody] LicenseKey licenseKey)
        {
            // Whatever the service builds is returned unchanged, so status and message come from
            // UpdateLicenseKeyAsync.
            var result = await _licenseService.UpdateLicenseKeyAsync(licenseKey.Value)
                .ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Checks the new license before saving it.
        /// </summary>
        /// <remarks>
        /// Sends the license info if the license could be checked, otherwise an invalid license info with the error provided.
        /// </remarks>
        /// <param name="licenseKey">The license key.</param>
        /// <response code="200">Success. Returns true.</response>
        /// <response code="409">License could not be checked.</response>
        /// <response code="500">An unspecified error occured.</response>
        [HttpPost]
        public async Task<ActionResult<ResponseResult>> CheckNewLicense([FromBody] LicenseKey licenseKey)
        {
            // Exceptions are not propagated. The caller gets an invalid LicenseInfo built from the
            // exception message, and the full exception text becomes the response message.
            try
            {
                var licenseInfo = await _licenseService.CheckNewHubLicenseAsync(licenseKey.Value);

                return new ResponseResult<LicenseInfo>(null, null, licenseInfo);
            }
            catch (Exception e)
            {
                // CreateDefaultInvalid carries only the message, so the info object holds no
                // license data from the failed key.
                var licenseInfo = LicenseInfo.CreateDefaultInvalid(e.Message);

                return new ResponseResult<LicenseInfo>(e.ToString(), null, licenseInfo);
            }
        }
    }
}
