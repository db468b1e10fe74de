using Obdenix.HUB.Data;
using Microsoft.AspNetCore.Mvc.Filters;
using Obdenix.HUB.Web.Common.DTO;
using Microsoft.AspNetCore.Mvc;

namespace Obdenix.HUB.Controllers
{
	public abstract class BaseApiUserGroupAuthController : BaseApiController
	{
		protected IObdenixHUBDatabase ObdenixDatabase { get; }

		public string UserGroupKey { get; private set; }

		public bool AuthTokenEnabled { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseApiUserGroupAuthController"/> class.
		/// </summary>
		/// <param name="obdenixDatabase">The obdenix database.</param>
		public BaseApiUserGroupAuthController(IObdenixHUBDatabase obdenixDatabase)
		{
			ObdenixDatabase = obdenixDatabase;
		}

		/// <summary>
		/// Called when [action execution asynchronous].
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="next">The next.</param>
		public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
		{
			// Get user group key from request header
			var userGroupKeyHeader = context.HttpContext.Request.Headers["UserGroupKey"];

			// Several header values join into one comma-separated string, and a missing header
			// gives null.
			var userGroupKey = (string)userGroupKeyHeader;

			var authTokenEnabledHeader = context.HttpContext.Request.Headers["AuthTokenEnabled"];

			// A missing or unparsable header leaves authTokenEnabled false.
			bool.TryParse((string)authTokenEnabledHeader, out var authTokenEnabled);

			// Both properties are set before validation so derived actions can read them once the
			// key has passed.
			UserGroupKey = userGroupKey;

			AuthTokenEnabled = authTokenEnabled;

			// The key is checked on every request; the stored values are not reused across
			// requests.
			if(!await ObdenixDatabase.UserGroupRepository.IsUserGroupKeyValidAsync(UserGroupKey).ConfigureAwait(false))
			{
				// UserGroupKey does not exist or is inactive , return response with code 401
				context.HttpContext.Response.StatusCode = 401;
				context.Result = new JsonResult(new ResponseResult());
				return;
			}

			await base.OnActionExecutionAsync(context, next).ConfigureAwait(false);
		}
	}
}
