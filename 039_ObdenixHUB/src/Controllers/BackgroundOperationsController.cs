namespace Obdenix.HUB.Controllers;

using System.Collections.Generic;
using BLL.Abstractions.Services;
using BLL.BackgroundOperations;
using Microsoft.AspNetCore.Mvc;

/// <summary>
///     Provides the background operations of the calling user.  Mounted as an
///     authenticated controller (derived from
///     <see cref="BaseApiAuthController" />); operations are scoped to the
///     caller's own UserID + OrganizationID.
/// </summary>
public class BackgroundOperationsController : BaseApiAuthController
{
	/// <summary>
	/// Keeps its own reference because the base class field is private.
	/// </summary>
	private readonly IAuthSessionService _authSessionService;
	private readonly IBackgroundOperationService _backgroundOperations;

	public BackgroundOperationsController(
		IAuthSessionService session,
		ISecurityService security,
		IBackgroundOperationService backgroundOperations) : base(session, security)
	{
		_authSessionService = session;
		_backgroundOperations = backgroundOperations;
	}

	/// <summary>
	///     Returns the background operations of the calling user and their
	///     organisation.
	/// </summary>
	[HttpGet]
	public ActionResult<IReadOnlyList<OperationState>> Mine()
	{
		// A missing OrganizationID becomes 0, so users without an organisation are matched against
		// organisation 0.
		int organizationId = _authSessionService.OrganizationID.GetValueOrDefault();
		// The user and organisation come from the session only, never from the request, so callers
		// cannot query other users.
		return Ok(_backgroundOperations.GetForUserOrg(_authSessionService.UserID, organizationId));
	}
}
