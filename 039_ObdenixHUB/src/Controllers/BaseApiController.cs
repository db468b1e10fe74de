/*
 * Serves as the base for every API controller here. Routes are built from controller and action
 * names, and after an action, a 200 response whose ResponseResult has errors gets an error status.
 */
namespace Obdenix.HUB.Controllers;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Web.Common.DTO;

[Route("api/[controller]/[action]")]
public abstract class BaseApiController : Controller
{
	public override void OnActionExecuted(ActionExecutedContext context)
	{
		base.OnActionExecuted(context);

		ResponseResult? result = context.Result switch
		{
			ObjectResult { Value: ResponseResult rr } => rr,
			JsonResult { Value: ResponseResult jr } => jr,
			_ => null,
		};

		// If the result contains global errors, the response code must be non-success. Do not overwrite other non-200 codes.
		if (result is not null && result.Errors?.Count > 0 && context.HttpContext.Response.StatusCode == 200)
		{
			// An error result with no status of its own becomes 500, while one set to 419 keeps
			// 419.
			int statusCode = result.StatusCode ?? 500;
			context.Result = context.Result switch
			{
				ObjectResult or OkResult => new ObjectResult(result) { StatusCode = statusCode },
				JsonResult => new JsonResult(result) { StatusCode = statusCode },
				_ => context.Result,
			};
		}
	}
}
