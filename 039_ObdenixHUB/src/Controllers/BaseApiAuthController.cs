namespace Obdenix.HUB.Controllers;

using BLL.Abstractions.Services;
using Data.Common.Enums;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Serilog.Context;
using Web.Common.Attributes;
using Web.Common.DTO;

public abstract class BaseApiAuthController : BaseApiController
{
	private IAuthSessionService _authSessionService;

	protected BaseApiAuthController(IAuthSessionService authSessionService, ISecurityService security)
	{
    _authSessionService = authSessionService;
    Security = security;
	}

	private ISecurityService Security { get; }

	/// <summary>
	/// The UserID log property stays in scope for the whole action, including everything that runs
	/// inside next.
	/// </summary>
	public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
	{
    using IDisposable? property = LogContext.PushProperty("UserID", _authSessionService.UserID);

		// Check if user is logged in
		if (!Security.IsAuthorized)
		{
			// User not logged in , return response with code 401
			context.HttpContext.Response.StatusCode = 401;
			// The status code is set on the response directly; BaseApiController leaves non-200
			// codes untouched.
			context.Result = new JsonResult(new ResponseResult());
			return;
		}

		// Get access rights for this request from action
		HUBAuthorizeAttribute? authorizeAttribute = (context.ActionDescriptor as ControllerActionDescriptor)?
			.MethodInfo
			.GetCustomAttributes(typeof(HUBAuthorizeAttribute), true)
			.FirstOrDefault() as HUBAuthorizeAttribute;

		// Null means no action attribute; a null list at the end leaves the action open to any
		// logged-in user.
		List<AccessRightEnum>? accessRights = authorizeAttribute?.AccessRights.ToList();

		// Get access rights for this request from controller
		HUBAuthorizeAttribute? controllerAuthorizeAttribute = context.Controller.GetType()
			.GetCustomAttributes(typeof(HUBAuthorizeAttribute), true)
			.FirstOrDefault() as HUBAuthorizeAttribute;

		// If action authorization is overridden ignore controller access
		if (controllerAuthorizeAttribute is not null &&
			(authorizeAttribute is null || !authorizeAttribute.IgnoreControllerAccessRights))
		{
			// An action with no attribute of its own still gets the controller's rights.
			if (accessRights is null)
			{
				accessRights = new List<AccessRightEnum>();
			}

			accessRights.AddRange(controllerAuthorizeAttribute.AccessRights);
		}

		if (accessRights is not null)
		{
			// Duplicates are removed so each right is checked only once.
			accessRights = accessRights.Distinct().ToList();

			var authorized = false;
			// Any single matching right is enough (OR), and the loop stops at the first match.
			foreach (AccessRightEnum role in accessRights)
			{
				if (await Security.HasUserAccessRight(role.ToString()))
				{
					authorized = true;
					break;
				}
			}

			// An empty list would also end here, so an attribute with no rights denies everyone.
			if (!authorized)
			{
				// User role does not meet our minimal requirement - return response with code 403
				context.HttpContext.Response.StatusCode = 403;
				context.Result = new JsonResult(new ResponseResult());
				return;
			}
		}

		// User is logged in - extend session asynchronous
		await _authSessionService.ExtendAsyncAsync();

		// Continue
		await base.OnActionExecutionAsync(context, next);
	}
}
