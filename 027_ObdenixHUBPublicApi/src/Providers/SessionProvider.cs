using Microsoft.AspNetCore.Http;
using System.Security.Claims;

namespace Obdenix.HUB.Public.Api.Providers;

/// <summary>
/// Accesses the session and user information related to a request.
/// It uses an instance of the <see cref="IHttpContextAccessor"/> to retrieve the current HTTP context,
/// including the user claims and session data.
/// </summary>
internal sealed class SessionProvider(IHttpContextAccessor contextAccessor) : ISessionProvider
{
	/// <summary>
	/// Retrieves the user group id from the current HTTP context's user claims.
	/// </summary>
	public int GetUserGroupId()
	{
		var context = contextAccessor.HttpContext;

		if (context == null)
		{
			return 0;
		}

		var claim = context.User.Claims.FirstOrDefault(x => x.Type == "UserGroupId");
		// No current request, a missing claim or a non-numeric value all return 0, which callers
		// cannot tell apart from group 0.
		_ = int.TryParse(claim?.Value, out var uGnumber);

		return uGnumber;
	}
}
