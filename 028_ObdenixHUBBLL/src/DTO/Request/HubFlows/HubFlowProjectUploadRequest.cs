/*
 * Carries an uploaded project file as an ASP.NET Core IFormFile, together with an action string
 * that says how the upload is handled.
 */
using Microsoft.AspNetCore.Http;
using System;

namespace Obdenix.HUB.BLL.DTO.Request.HubFlows
{
    public class HubFlowProjectUploadRequest
    {
		public IFormFile Projectfile { get; set; }

		/// <summary>
		/// Generate, ImportAsCopy, Overwrite
		/// </summary>
		public string Action { get; set; }
	}
}
