using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.HostedServices;
using Obdenix.HUB.BLL.SignalR.Services.WebRuntimes;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Flows.Helpers;
using Obdenix.HUB.Flows.Models;
using Serilog;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Yarp.ReverseProxy.Forwarder;

namespace Obdenix.HUB.Middleware;

/// <summary>
/// Routes /view/{instanceId}/..., /ws/boards/{instanceId}/... and /api/boards/{instanceId}/... to the web
/// runtime that serves the given instance, over its named pipe. On the way it handles the access code,
/// the licensing of the viewing screen and the user sign-in on that screen.
/// </summary>
public class WebRuntimeProxyMiddleware
{
    private const string DeviceCookieName = "PbWebRuntimeDeviceKey";
    private const string UserCookieName = "PbWebRuntimeUserToken";
    private const string ClientIdScriptKey = "PbWebRuntimeDeviceKey";
    private const string DeviceEnrollPath = "pb-device-enroll";
    private const string UserLoginPath = "pb-user-login";
    private const string UserLogoutPath = "pb-user-logout";
    private const string FindStatePath = "pb-find-state";

    private readonly RequestDelegate _next;
    private readonly IHttpForwarder _forwarder;
    private readonly WebRuntimeManagementHostedService _hostedService;
    /// <summary>
    /// One invoker per instance id, created on the first forwarded request. The pipe name of the
    /// runtime seen at that moment is captured for as long as this middleware lives.
    /// </summary>
    private readonly ConcurrentDictionary<string, HttpMessageInvoker> _invokers = new();

    /// <summary>
    /// One gate per instance id, so access-code submissions for an instance are checked one at a time.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> _accessCodeGates = new();

    /// <summary>
    /// The same config is shared by every forward, the WebSocket tunnels included.
    /// </summary>
    private static readonly ForwarderRequestConfig _requestConfig = new()
    {
        // The runtime produces short answers, so a hung one must not tie a connection up forever.
        ActivityTimeout = TimeSpan.FromSeconds(100)
    };

    /// <summary>
    /// Exactly 32 hex digits right after the prefix. A shorter id or one with dashes is not
    /// recognised and is passed on to the next middleware.
    /// </summary>
    private static readonly Regex _pathInstanceId = new(
        "^/(?:view|ws/boards|api/boards)/([0-9a-fA-F]{32})",
        RegexOptions.Compiled);
    private static readonly Regex _refererInstanceId = new(
        "/(?:view|api/boards)/([0-9a-fA-F]{32})",
        RegexOptions.Compiled);

    /// <summary>The illustration of the not-running page, an embedded SVG that is inlined into the page.</summary>
    private static readonly Lazy<string> _notRunningIllustration = new(() =>
    {
        // Lazy caches the result, so a missing or unreadable resource is tried once and stays
        // empty for the life of the process.
        try
        {
            using var stream = typeof(WebRuntimeProxyMiddleware).Assembly.GetManifestResourceStream(
                "Obdenix.HUB.Middleware.Resources.WebRuntimeNotRunning.svg");
            if (stream == null) return string.Empty;
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
        catch
        {
            // The explanation must never depend on an asset: the text still tells the viewer what happened.
            return string.Empty;
        }
    });

    public WebRuntimeProxyMiddleware(
        RequestDelegate next,
        IHttpForwarder forwarder,
        WebRuntimeManagementHostedService hostedService)
    {
        _next = next;
        _forwarder = forwarder;
        _hostedService = hostedService;
    }

    public async Task Invoke(HttpContext context)
    {
        var instanceId = ResolveInstanceId(context);
        if (instanceId == null)
        {
            await _next(context);
            return;
        }

        // Unknown instances come back as null here and are handled the same way as a runtime that
        // is no longer active.
        var runtime = _hostedService.RunningWebRuntimes[instanceId];
        if (runtime == null || !runtime.IsActive)
        {
            // Checked before the page-navigation test. A board page that is still on screen keeps
            // polling this endpoint and must get JSON with running=false rather than the HTML page
            // or a bare 502 it cannot read.
            if (IsFindStateRequest(context, instanceId))
            {
                await WriteRuntimeStoppedStateAsync(context, runtime);
                return;
            }

            if (IsViewPageNavigation(context))
            {
                await WriteNotRunningPageAsync(context, instanceId);
                return;
            }

            // Anything that is neither the state poll nor a page load (assets, board API calls,
            // WebSocket upgrades) gets a plain 502 text answer.
            context.Response.StatusCode = StatusCodes.Status502BadGateway;
            await context.Response.WriteAsync("The requested web runtime is not running.");
            return;
        }

        // The order matters. The manager check only runs when a code is set, and a Hub session
        // with a management right skips the code altogether. EnforceAccessCodeAsync returning true
        // means it has already written the response.
        if (!string.IsNullOrEmpty(runtime.AccessCode)
            && !await IsHubManagerRequestAsync(context)
            && await EnforceAccessCodeAsync(context, instanceId, runtime.AccessCode))
        {
            return;
        }

        // Answered only after the access-code gate. A screen without the code cookie gets a 401
        // here, which the overlay poll treats as "no state" and ignores.
        if (IsFindStateRequest(context, instanceId))
        {
            await WriteFindStateAsync(context, runtime);
            return;
        }

        if (IsHubDeviceRequest(context, instanceId, "pb-device-enroll"))
        {
            await HandleDeviceEnrollAsync(context);
            return;
        }

        // Signing in is a post below the instance's own URL, so it is handled here and never forwarded to the
        // web runtime (which has no such endpoint and would answer 404).
        if (IsHubDeviceRequest(context, instanceId, "pb-user-login"))
        {
            await HandleUserLoginAsync(context, instanceId);
            return;
        }

        if (IsHubDeviceRequest(context, instanceId, "pb-user-logout"))
        {
            await HandleUserLogoutAsync(context, instanceId);
            return;
        }

        // The runtime serves its stylesheet from its own root; the viewer page's 'styles.css' link
        // is rewritten to the instance path, so it is sent back to the root here.
        if (IsHubDeviceRequest(context, instanceId, "styles.css"))
        {
            // Only the request path is changed. It holds no instance id any more, so the
            // transformer's instance-to-board rewrite leaves it as "/styles.css".
            context.Request.Path = "/styles.css";
        }

        // Browser-facing viewer requests are gated on a registered, licensed device.
        // Service reads and boundary serving (snapshot captures) reach the runtime unregistered.
        var invoker = _invokers.GetOrAdd(instanceId, _ =>
            WebRuntimeManagementHelper.CreatePipeInvoker(runtime.PipeName));

        var isWebSocket = context.WebSockets.IsWebSocketRequest;
        var isViewerNavigation = IsViewPageNavigation(context);
        var isDeviceState = IsHubDeviceRequest(context, instanceId, "pb-device-state");
        var isPresenceRequest = isWebSocket || isViewerNavigation || isDeviceState;
        // Device and user are looked up only for requests that can mark a viewer present. Board
        // API calls and assets skip both lookups, so they cost no tracking round trip.
        var device = isPresenceRequest ? await ResolveDeviceAsync(context) : null;
        var user = isPresenceRequest ? await ResolveUserAsync(context, instanceId) : null;

        if (isDeviceState)
        {
            // A deny row is written only for a known device, and the Hub's browsers are told only
            // when a row was actually written.
            if (!IsEntitled(device, user)
                && await RecordClientDeniedAsync(context, instanceId, device))
            {
                await BroadcastViewerStateAsync(context, runtime);
            }

            // The state poll always answers: it is how a licensed viewer learns the license was taken
            // away again, and it is what the license page uses to wait for its code to be assigned.
            await WriteDeviceStateAsync(context, device, user);
            return;
        }

        // Checked only for page navigations, so the query flag alone never exempts a WebSocket or
        // an API call from the license gate. It also needs a Hub manager session.
        var isSnapshotRequest = isViewerNavigation && await IsSnapshotRequestAsync(context);

        if ((isWebSocket || isViewerNavigation)
            && !isSnapshotRequest
            && !IsEntitled(device, user))
        {
            // Unlicensed viewing must not create a device record: every random page load would
            // otherwise leave a permanent row in the Hub. The denied attempt is logged instead.
            if (await RecordClientDeniedAsync(context, instanceId, device))
            {
                await BroadcastViewerStateAsync(context, runtime);
            }

            if (isViewerNavigation)
            {
                // An expired user session is the usual reason to land here; tell the viewer which.
                string explanation = null;
                // The cookie may still be present even though ResolveUserAsync found no live
                // session behind it. That is the case explained to the viewer here.
                var cookieToken = context.Request.Cookies[UserCookieName];
                if (user == null && !string.IsNullOrEmpty(cookieToken))
                {
                    if (_hostedService.TryGetSupersededUserToken(cookieToken, out var supersedingUserName))
                    {
                        explanation = $"{supersedingUserName} signed in on another screen, so this screen " +
                                      "was signed out. A Obdenix LINK user license can be used on one screen at a time.";
                    }

                    // Expired whether or not a superseding sign-in was found, so a dead token is
                    // not sent again on every later request.
                    ExpireUserCookie(context);
                }

                // The explanation goes in as the notice (sixth argument). The error slot stays
                // null because nothing failed on this screen's side.
                await WriteLicensePageAsync(context, instanceId, device, user, null, explanation);
                return;
            }

            // Non-navigation traffic (the WebSocket upgrade) gets a bare 402, because a browser
            // would not render a page there.
            context.Response.StatusCode = StatusCodes.Status402PaymentRequired;
            await context.Response.WriteAsync("This device holds no Obdenix LINK license.");
            return;
        }

        // Either license path is enough; remember it so changes (Free licenses toggle, license deletion)
        // can revalidate the viewer instead of leaving it licensed until its TCP stream happens to close.
        if (isViewerNavigation && !isSnapshotRequest)
        {
            if (device != null && device.IsLicensed)
            {
                // Only full page loads re-register the license with the hosted service. The hosted
                // service is what answers the later find-state polls.
                _hostedService.SetDeviceLicensed(device.DeviceKey, true);
            }

            if (user != null && user.IsEntitled)
            {
                _hostedService.ConfirmUserEntitlement(user.TokenKey, user.UserId, runtime.ProjectId);
            }
        }

        // Browser viewer traffic is the only thing that counts as a device: a board poll carries no
        // device identity, and a snapshot capture is the Hub priming the runtime itself, not a screen.
        // The page navigation matters: a screen that is open but idle carries no WebSocket and makes
        // no board requests, yet it is plainly still displaying the board - so the page that carries
        // its license cookie is what marks the viewer as present, detecting devices as well as clearing them.
        if ((isWebSocket || isViewerNavigation)
            && !isSnapshotRequest
            && device == null)
        {
            // A WebSocket with no device record never reaches the forwarder. The WebSocket branch
            // below relies on this, because it reads device.DeviceId without a null check.
            if (isWebSocket)
            {
                // Defensive only: a WebSocket implies a completed page load, which enrolled the device.
                context.Response.StatusCode = StatusCodes.Status402PaymentRequired;
                await context.Response.WriteAsync("This screen is not registered yet. Reload the board.");
                return;
            }

            // Entitled through a signed-in user but not yet known as a device: enroll it, so the viewer
            // gets an id and a pairing code and can be tracked.
            device = await EnrollDeviceAsync(context);
            // A failed enrollment stops the request with a 503. Without a device record there is
            // no key to mirror into the page and no id to log connections against.
            if (device == null)
            {
                context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                await context.Response.WriteAsync("The Hub could not register this screen. Please try again.");
                return;
            }

            // Set on this response before forwarding, so the board page arrives already carrying
            // the device cookie the later polls and the WebSocket send back.
            context.Response.Cookies.Append(DeviceCookieName, device.DeviceKey, DeviceCookieOptions(context));
        }

        // A null device key (a snapshot, or an entitled request that is neither a page nor a
        // WebSocket) makes the device mirror script empty.
        var instanceToBoardIdTransformer = new InstanceToBoardIdTransformer(
            instanceId,
            runtime.BoardId,
            device?.DeviceKey,
            isSnapshotRequest);

        if (isWebSocket)
        {
            // The viewer count goes up before forwarding and down after it in every outcome,
            // because the catch below holds the exception until the count and the connection
            // record are settled.
            runtime.AddViewer();
            await BroadcastViewerStateAsync(context, runtime);

            // A viewer's WebSocket lives exactly as long as the viewing session: one connection
            // record per connect, closed again the moment the socket drops.
            var connectionId = await RecordClientConnectAsync(context, instanceId, device.DeviceId,
                user != null && user.IsEntitled ? user.UserId : null);

            Exception proxyException = null;

            try
            {
                await _forwarder.SendAsync(
                    context,
                    "http://localhost",
                    invoker,
                    _requestConfig,
                    instanceToBoardIdTransformer);
            }
            catch (Exception ex)
            {
                proxyException = ex;
            }

            // Runs after SendAsync returns, which for a WebSocket is when the tunnelled socket
            // closes. That is what makes one record span exactly one viewing session.
            runtime.RemoveViewer();
            await BroadcastViewerStateAsync(context, runtime);
            await RecordClientDisconnectAsync(context, connectionId);

            if (proxyException != null)
            {
                // Rethrown through ExceptionDispatchInfo so the original stack trace survives,
                // after the cleanup above has run.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(proxyException).Throw();
            }

            return;
        }

        // Ordinary requests are forwarded without any viewer bookkeeping.
        await _forwarder.SendAsync(
            context,
            "http://localhost",
            invoker,
            _requestConfig,
            instanceToBoardIdTransformer);
    }

    /// <summary>
    /// Looks up the device record of the calling browser from its device cookie.
    /// </summary>
    private static async Task<WebRuntimeDeviceState> ResolveDeviceAsync(HttpContext context)
    {
        try
        {
            // Resolved per request and optional. Without the tracking service every screen
            // resolves to no device and has to rely on a user license.
            var tracking = context.RequestServices.GetService<IWebRuntimeClientTrackingService>();
            return tracking == null
                ? null
                : await tracking.ResolveDeviceAsync(
                    context.Request.Cookies[DeviceCookieName],
                    context.Connection.RemoteIpAddress?.ToString(),
                    context.Request.Headers.UserAgent.ToString());
        }
        catch
        {
            // Tracking must never make a board unloadable.
            return null;
        }
    }

    /// <summary>
    /// Resolves the Obdenix LINK user signed in on the calling browser from its user token cookie.
    /// The session lives in the Hub database, so no Hub login cookie is needed on the device.
    /// </summary>
    private static async Task<WebRuntimeUserState> ResolveUserAsync(HttpContext context, string instanceId)
    {
        try
        {
            var tracking = context.RequestServices.GetService<IWebRuntimeClientTrackingService>();
            return tracking == null
                ? null
                : await tracking.ResolveUserAsync(
                    context.Request.Cookies[UserCookieName],
                    instanceId,
                    context.Connection.RemoteIpAddress?.ToString(),
                    context.Request.Headers.UserAgent.ToString());
        }
        catch
        {
            return null;
        }
    }

    private static async Task<WebRuntimeDeviceState> EnrollDeviceAsync(HttpContext context)
    {
        try
        {
            var tracking = context.RequestServices.GetService<IWebRuntimeClientTrackingService>();
            return tracking == null
                ? null
                : await tracking.EnrollDeviceAsync(
                    null,
                    context.Connection.RemoteIpAddress?.ToString(),
                    context.Request.Headers.UserAgent.ToString());
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Either license path is enough on its own. Both may be null, which means not entitled.
    /// </summary>
    private static bool IsEntitled(WebRuntimeDeviceState device, WebRuntimeUserState user)
        => (device != null && device.IsLicensed) || (user != null && user.IsEntitled);

    /// <summary>
    /// A screenshot capture uses the Hub cookie on purpose, so it can be recognised even though the
    /// rest of its requests carry neither a device nor a user license.
    /// </summary>
    private static async Task<bool> IsSnapshotRequestAsync(HttpContext context)
    {
        // Both conditions are needed. The query flag can be typed by anyone, so on its own it
        // would let any browser past the license gate.
        return context.Request.Query["pbsnapshot"] == "1" && await IsHubManagerRequestAsync(context);
    }

    /// <summary>
    /// True only for a request that came from a logged-in Hub session holding one of the two
    /// management rights. Device pairing and user access codes never qualify: they are credentials
    /// for viewing a board, not for changing it.
    /// </summary>
    private static async Task<bool> IsHubManagerRequestAsync(HttpContext context)
    {
        try
        {
            var security = context.RequestServices.GetService<ISecurityService>();
            if (security == null || !security.IsAuthorized)
            {
                return false;
            }

            // The dashboard right is tried first. The flows right is only asked about when that
            // one is missing.
            if (await security.HasUserAccessRight(AccessRightEnum.IotDashboard.ToString()))
            {
                return true;
            }

            // Otherwise the flows right is enough as well.
            return await security.HasUserAccessRight(AccessRightEnum.Flows.ToString());
        }
        catch
        {
            // Failing closed only withholds the snapshot; it never locks a viewer out.
            return false;
        }
    }

    /// <summary>
    /// Registers the calling screen (or finds it again by the key it already knows) and answers with
    /// its device state, which carries the pairing code to type into the Hub.
    /// </summary>
    private static async Task HandleDeviceEnrollAsync(HttpContext context)
    {
        // Only POST enrolls, so a prefetch or a GET of the URL creates no device record.
        if (!HttpMethods.IsPost(context.Request.Method))
        {
            context.Response.StatusCode = StatusCodes.Status405MethodNotAllowed;
            return;
        }

        WebRuntimeDeviceState device = null;

        try
        {
            var tracking = context.RequestServices.GetService<IWebRuntimeClientTrackingService>();
            if (tracking != null)
            {
                string knownKey = null;
                if (context.Request.HasFormContentType)
                {
                    var form = await context.Request.ReadFormAsync();
                    // StringValues.ToString never returns null, and a missing field becomes an
                    // empty key. How an empty key is treated is up to the tracking service.
                    knownKey = form["key"].ToString()?.Trim();
                }

                device = await tracking.EnrollDeviceAsync(
                    knownKey,
                    context.Connection.RemoteIpAddress?.ToString(),
                    context.Request.Headers.UserAgent.ToString());
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "WebRuntime proxy: registering a viewing device failed.");
        }

        // The enrollment failed, the service is missing, or the call threw. All three give the
        // same 503, which the license page script shows as "retrying".
        if (device == null)
        {
            context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
            return;
        }

        // The cookie and the localStorage copy written by the page script carry the same key. This
        // lets the screen be found again when one of them has been cleared.
        context.Response.Cookies.Append(DeviceCookieName, device.DeviceKey, DeviceCookieOptions(context));
        await WriteDeviceStateAsync(context, device);
    }

    private static async Task WriteDeviceStateAsync(
        HttpContext context,
        WebRuntimeDeviceState device,
        WebRuntimeUserState user = null)
    {
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.Headers.CacheControl = "no-store";

        // "licensed" combines both license paths. userLicensed and userCanView stay null when no
        // user is signed in, which tells the page apart from "signed in but false".
        var payload = new
        {
            known = device != null,
            licensed = IsEntitled(device, user),
            code = device?.PairingCode,
            name = device?.Name,
            key = device?.DeviceKey,
            user = user?.UserName,
            userLicensed = user?.IsLicensed,
            userCanView = user?.IsMappedToInstance
        };

        await context.Response.WriteAsync(JsonSerializer.Serialize(payload));
    }

    /// <summary>
    /// Signs the calling screen in with a Hub account and serves its result page.
    ///
    /// On success the token cookie is set and the screen is sent back to the board through a
    /// 303, which turns the pending POST into a plain GET.
    /// </summary>
    private static async Task HandleUserLoginAsync(HttpContext context, string instanceId)
    {
        // Only POST signs in. A GET of the login URL gets a 405 and never reaches the forwarder.
        if (!HttpMethods.IsPost(context.Request.Method))
        {
            context.Response.StatusCode = StatusCodes.Status405MethodNotAllowed;
            return;
        }

        string userName = null;
        string password = null;

        if (context.Request.HasFormContentType)
        {
            var form = await context.Request.ReadFormAsync();
            userName = form["username"].ToString();
            password = form["password"].ToString();
        }

        WebRuntimeUserLoginResult result = null;

        try
        {
            var tracking = context.RequestServices.GetService<IWebRuntimeClientTrackingService>();
            if (tracking != null)
            {
                result = await tracking.LoginUserAsync(
                    userName,
                    password,
                    instanceId,
                    context.Connection.RemoteIpAddress?.ToString(),
                    context.Request.Headers.UserAgent.ToString());
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "WebRuntime proxy: signing a user in on a screen failed.");
        }

        if (result != null && result.Succeeded)
        {
            // The user token gets the same ten-year, HttpOnly, Lax options as the device key.
            context.Response.Cookies.Append(UserCookieName, result.User.TokenKey, DeviceCookieOptions(context));

            context.Response.StatusCode = StatusCodes.Status303SeeOther;
            // Back to the board page itself, which now passes the license gate through the new
            // user cookie.
            context.Response.Headers.Location = $"/view/{instanceId}";
            return;
        }

        // A null result (no tracking service, or an exception) falls into the default arm, so an
        // outage never reads as a wrong password.
        var message = result?.Error switch
        {
            WebRuntimeUserLoginError.MissingCredentials =>
                "Please enter your user name and password.",
            WebRuntimeUserLoginError.InvalidCredentials =>
                "Invalid user name or password.",
            WebRuntimeUserLoginError.NotLicensed =>
                "This account is not licensed for Obdenix LINK. " +
                "Ask your Hub administrator to switch on its LINK user license.",
            _ =>
                "Sign-in is unavailable right now. Please try again in a moment."
        };

        // One second per wrong password slows an online guess to something hopeless without
        // making a real sign-in feel stuck.
        if (result == null || result.Error != WebRuntimeUserLoginError.MissingCredentials)
        {
            // Tied to RequestAborted, so a client that gives up ends the wait. The resulting
            // cancellation exception then ends this request.
            await Task.Delay(TimeSpan.FromSeconds(1), context.RequestAborted);
        }

        // Sign-in is offered from the license page, so the answer is that page again.
        WebRuntimeDeviceState device = await ResolveDeviceAsync(context);

        // The user is deliberately null here so the sign-in form is drawn again. The message goes
        // in the error slot.
        await WriteLicensePageAsync(context, instanceId, device, null, message);
    }

    private static async Task HandleUserLogoutAsync(HttpContext context, string instanceId)
    {
        if (!HttpMethods.IsPost(context.Request.Method))
        {
            context.Response.StatusCode = StatusCodes.Status405MethodNotAllowed;
            return;
        }

        try
        {
            var tracking = context.RequestServices.GetService<IWebRuntimeClientTrackingService>();
            if (tracking != null)
            {
                // A missing cookie hands null to the revocation. The local cookie is expired
                // afterwards regardless of whether the revocation succeeded.
                await tracking.RevokeUserTokenAsync(context.Request.Cookies[UserCookieName]);
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "WebRuntime proxy: signing a user out on a screen failed.");
        }

        // Expired even when revoking failed, so the screen stops presenting the token either way.
        ExpireUserCookie(context);

        context.Response.StatusCode = StatusCodes.Status303SeeOther;
        context.Response.Headers.Location = $"/view/{instanceId}";
    }

    private static void ExpireUserCookie(HttpContext context)
    {
        var options = DeviceCookieOptions(context);
        // Same name, path and flags as when the cookie was set, with a past expiry. A browser only
        // deletes a cookie whose path matches.
        options.Expires = DateTimeOffset.UnixEpoch;
        context.Response.Cookies.Append(UserCookieName, string.Empty, options);
    }

    /// <summary>
    /// Long-lived cookie options for the device key and the user token of a viewing screen.
    /// </summary>
    private static CookieOptions DeviceCookieOptions(HttpContext context) => new()
    {
        HttpOnly = true,
        IsEssential = true,
        // Follow the request scheme: secure on an https Hub, still functional on plain http.
        Secure = context.Request.IsHttps,
        SameSite = SameSiteMode.Lax,
        Path = "/",
        Expires = DateTimeOffset.UtcNow.AddYears(10)
    };

    private static bool IsHubDeviceRequest(HttpContext context, string instanceId, string segment)
    {
        // A WebSocket upgrade never matches one of the Hub's own endpoints, even on the same path.
        if (context.WebSockets.IsWebSocketRequest)
        {
            return false;
        }

        // Only an exact match of the whole path counts. Query strings are not part of Path, so
        // "/view/{id}/pb-find-state?x=1" still matches.
        return (context.Request.Path.Value ?? string.Empty)
            .Equals($"/view/{instanceId}/{segment}", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsFindStateRequest(HttpContext context, string instanceId)
        => HttpMethods.IsGet(context.Request.Method) && IsHubDeviceRequest(context, instanceId, FindStatePath);

    /// <summary>
    /// Shared base styles of the proxy's own pages.
    /// </summary>
    private const string PageShellCss = @"
  :root { --pb-blue:#0270FF; --pb-dark-blue:#0048A5; }
  * { box-sizing:border-box; }
  html { height:100%; }
  body { min-height:100%; margin:0; padding:1rem; display:flex;
          font-family:'Segoe UI',system-ui,-apple-system,sans-serif; background:#f2f4f8; color:#2b2f38; }
  /* Centred by auto margins rather than align-items:center: a card taller than the window then starts
     at the top and the page scrolls, instead of overflowing above the top where it cannot be reached. */
  .card { margin:auto; background:#fff; border:1px solid #dfe3ea; border-radius:12px; padding:2.25rem 2rem;
           box-shadow:0 8px 30px rgba(20,30,60,.08); text-align:center; }
  h1 { font-size:1.25rem; margin:0 0 .5rem; }
  p { margin:0 0 1rem; color:#5b6472; font-size:.95rem; line-height:1.45; }";

    /// <summary>
    /// The help page on running a LINK, linked from the not-running page.
    /// </summary>
    private const string ObdenixLinkHelpUrl = "https://help.example/link";

    /// <summary>
    /// The find-clients overlay and the state poll that sends the board page back through the Hub
    /// when its license, its board or its instance changes. Inlined into the board page rather than
    /// served from its own JS file, like <see cref="RewriteViewerStylesLink"/>.
    /// </summary>
    private static string BuildOverlayScript(string instanceId, string boardId)
    {
        // The poll goes through the instance path, so it passes the same resolution and
        // access-code gate as the board page.
        var endpoint = $"/view/{instanceId}/pb-find-state";
        return @"<script>(function(){
var url='" + endpoint + @"',board='" + boardId + @"',box=null,timer=null,stops=0,leaving=false;
function hide(){if(box&&box.parentNode){box.parentNode.removeChild(box);}box=null;if(timer){clearTimeout(timer);timer=null;}}
function show(instance,device,code,seconds){
hide();
box=document.createElement('div');
box.setAttribute('style','position:fixed;top:0;left:0;right:0;bottom:0;z-index:2147483647;display:flex;flex-direction:column;align-items:center;justify-content:center;gap:2vmin;background:rgba(2,112,255,0.94);color:#fff;font-family:Segoe UI,Helvetica,Arial,sans-serif;text-align:center;padding:4vmin;');
var title=document.createElement('div');
title.setAttribute('style','font-size:5vmin;font-weight:600;opacity:.9;word-break:break-word;');
title.textContent=instance||'';
var name=document.createElement('div');
name.setAttribute('style','font-size:9vmin;font-weight:700;word-break:break-word;');
name.textContent=device||'';
box.appendChild(title);box.appendChild(name);
// The code, spaced out and monospaced so it can be read off the screen from a distance and matched to
// the row in the Hub - which is the whole point when several screens are still unnamed.
if(code){var codeBox=document.createElement('div');
codeBox.setAttribute('style','font-family:Consolas,Menlo,monospace;font-size:6vmin;font-weight:700;letter-spacing:1.2vmin;opacity:.95;word-break:break-all;');
codeBox.textContent=code;
box.appendChild(codeBox);}
(document.body||document.documentElement).appendChild(box);
timer=setTimeout(hide,Math.max(1,seconds)*1000);
}
function relicense(){
// Throttled through sessionStorage so that, if the poll and the page gate ever disagree, this can
// never become a reload loop - and if that storage is unavailable, nothing is reloaded at all.
try{var k='PbWebRuntimeLicenseReload',now=Date.now();
var last=parseInt(window.sessionStorage.getItem(k)||'0',10);
if(now-last<30000){return;}
window.sessionStorage.setItem(k,String(now));}catch(e){return;}
window.location.reload();
}
function reboard(){
// Same throttle as relicense(), on a key of its own: a reload that somehow does not resolve the
// difference must not turn into a reload loop on the screen.
try{var k='PbWebRuntimeBoardReload',now=Date.now();
var last=parseInt(window.sessionStorage.getItem(k)||'0',10);
if(now-last<30000){return;}
window.sessionStorage.setItem(k,String(now));}catch(e){return;}
window.location.reload();
}
function stopped(){
// Straight back through the Hub, which answers a stopped instance with the page that says so - and that
// page watches this same state and returns to the board by itself once the instance runs again. Guarded
// by a flag rather than by the throttle the two reloads above use: what this lands on carries no script
// of its own, so it can only ever happen once, and the flag is there only to stop the poll asking for the
// same navigation again while the browser is still on its way there.
if(leaving){return;}
leaving=true;
window.location.reload();
}
function poll(){try{fetch(url,{credentials:'same-origin',cache:'no-store'}).then(function(r){return r.ok?r.json():null;}).then(function(state){
if(!state){return;}
// The instance behind this board has stopped: nothing produces its data any more, so the page must not go
// on standing there showing the values it last received. Checked before anything else - none of the
// answers below mean a thing once the board is gone. A start under way is not a stop, and a couple of
// answers are waited out, so neither a restart nor a hiccup costs the screen its board.
if(state.running===false){if(state.starting){stops=0;return;}if(++stops<3){return;}stopped();return;}
stops=0;
// The license was taken away from this screen: go back through the Hub, which serves the license page.
if(state.licensed===false){relicense();return;}
// The instance now serves a different .pbmx than this page was drawn from - it has been put on a new
// version of its source file. Fetch the new board rather than keep painting the old one.
if(board&&state.board&&state.board!==board){reboard();return;}
if(state.active){if(!box){show(state.instance,state.device,state.code,state.seconds);}}else{hide();}}).catch(function(){});}catch(e){}}
setInterval(poll,2000);poll();
})();</script>";
    }

    /// <summary>
    /// Sends the board page's root stylesheet link through the instance path.
    /// </summary>
    private static string RewriteViewerStylesLink(string html, string instanceId)
        => html.Replace("href=\"/styles.css", $"href=\"/view/{instanceId}/styles.css", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Hides the runtime chrome in a snapshot capture.
    /// </summary>
    private static string BuildSnapshotChromeStyle()
        => "<style>#runtimeBar,#logPanel,#debugPanel,.pb-resize{display:none !important;}</style>";

    /// <summary>
    /// Replaces the WebSocket of a snapshot capture with one that never connects, so the capture
    /// does not count as a viewer of the runtime.
    /// </summary>
    private static string BuildFreezeScript()
    {
        return @"<script>(function(){try{
function Frozen(){this.readyState=3;}
Frozen.prototype.close=function(){};Frozen.prototype.send=function(){};
Frozen.prototype.addEventListener=function(){};Frozen.prototype.removeEventListener=function(){};
Frozen.CONNECTING=0;Frozen.OPEN=1;Frozen.CLOSING=2;Frozen.CLOSED=3;
window.WebSocket=Frozen;
}catch(e){}})();</script>";
    }

    private static string InsertIntoHead(string html, string script)
    {
        // Inserted right after the opening head tag so it runs before any page script can open a
        // WebSocket. The search for "<head" also matches the start of "<header".
        var headStart = html.IndexOf("<head", StringComparison.OrdinalIgnoreCase);
        if (headStart >= 0)
        {
            var headEnd = html.IndexOf('>', headStart);
            if (headEnd >= 0)
            {
                return html.Insert(headEnd + 1, script);
            }
        }

        // With no head tag the script is put in front of the whole document, so it still runs
        // first.
        return script + html;
    }

    /// <summary>
    /// Rewrites the instance id in forwarded paths to the board id the runtime knows, and adds the
    /// viewer scripts and the stylesheet link rewrite to board pages.
    /// </summary>
    private sealed class InstanceToBoardIdTransformer : HttpTransformer
    {
        private readonly string _instanceId;
        private readonly string _boardId;
        private readonly string _deviceKey;
        private readonly bool _isSnapshot;

        public InstanceToBoardIdTransformer(
            string instanceId, string boardId, string deviceKey, bool isSnapshot)
        {
            _instanceId = instanceId;
            _boardId = boardId;
            _deviceKey = deviceKey;
            _isSnapshot = isSnapshot;
        }

        public override async ValueTask TransformRequestAsync(
            HttpContext httpContext,
            HttpRequestMessage proxyRequest,
            string destinationPrefix,
            CancellationToken cancellationToken)
        {
            // The base transform copies headers and sets the default URI, which the line further
            // down then replaces.
            await base.TransformRequestAsync(httpContext, proxyRequest, destinationPrefix, cancellationToken);

            var originalPath = httpContext.Request.Path.Value ?? string.Empty;
            // Every occurrence of the instance id is replaced, ignoring case, not just the path
            // segment. For example "/api/boards/{instanceId}/data" becomes
            // "/api/boards/{boardId}/data".
            var rewrittenPath = string.IsNullOrEmpty(_boardId) || string.IsNullOrEmpty(_instanceId)
                ? originalPath
                : originalPath.Replace(_instanceId, _boardId, StringComparison.OrdinalIgnoreCase);

            Log.Debug(
                "WebRuntime proxy: {Path} -> {Rewritten} (instance {InstanceId} -> board {BoardId})",
                originalPath, rewrittenPath, _instanceId, _boardId);

            // The original query string is carried over unchanged.
            proxyRequest.RequestUri = RequestUtilities.MakeDestinationAddress(
                destinationPrefix,
                new PathString(rewrittenPath),
                httpContext.Request.QueryString);
        }

        public override async ValueTask<bool> TransformResponseAsync(
            HttpContext httpContext,
            HttpResponseMessage proxyResponse,
            CancellationToken cancellationToken)
        {
            var result = await base.TransformResponseAsync(httpContext, proxyResponse, cancellationToken);

            // Compressed bodies are left alone, because reading them as a string would give
            // undecodable bytes. Returning the base result lets YARP copy the body through
            // untouched.
            if (!IsViewPageNavigation(httpContext)
                || proxyResponse.Content == null
                || proxyResponse.Content.Headers.ContentEncoding.Count != 0)
            {
                return result;
            }

            if (!string.Equals(
                    proxyResponse.Content.Headers.ContentType?.MediaType,
                    "text/html",
                    StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }

            try
            {
                // The whole page is buffered as a string, so this path suits pages only, never
                // streamed content.
                var html = await proxyResponse.Content.ReadAsStringAsync(cancellationToken);

                // Snapshot captures load the page into the Hub's headless browser. Two document-level
                // changes keep them honest: on the first load that browser holds no device id, so the
                // head script draws its "-" chrome into the screenshot (stripped); and the capture
                // must never register itself as a viewer of a runtime that may be in on-demand mode
                // with nobody watching. The script is added for every capture - the finder's snapshot
                // refresh re-captures while devices display, and a capture whose flag arrives mid-load
                // has already left the WebSocket open, so it would poke the runtime awake and count
                // itself. The freeze is safe for that and every other capture scenario: the runtime's
                // first frame follows on the same connection and reconnects only ever retry (500 ms+).
                var overlayPayload = _isSnapshot
                    ? string.Empty
                    : BuildDeviceMirrorScript(_deviceKey) + BuildOverlayScript(_instanceId, _boardId);

                // The last closing body tag is used, so markup that mentions "</body>" earlier in
                // a script is not split.
                var marker = html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
                // An empty payload (a snapshot) leaves the HTML as it was. Without a closing body
                // tag the scripts are appended at the very end.
                var overlaid = overlayPayload.Length == 0 ? html : marker >= 0
                    ? html.Insert(marker, overlayPayload)
                    : html + overlayPayload;

                if (_isSnapshot)
                {
                    overlaid = InsertIntoHead(overlaid, BuildFreezeScript() + BuildSnapshotChromeStyle());
                }

                // Runs last, so it also covers the links in the inserted head content. It affects
                // every href that starts with "/styles.css".
                overlaid = RewriteViewerStylesLink(overlaid, _instanceId);

                // Content-Length has to be set again because the body grew. The upstream value
                // would cut the page short or leave the client waiting.
                var body = Encoding.UTF8.GetBytes(overlaid);
                httpContext.Response.ContentLength = body.Length;
                await httpContext.Response.Body.WriteAsync(body, cancellationToken);
                // False tells YARP that the body has already been written and it must not copy the
                // upstream body after it.
                return false;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "WebRuntime proxy: could not add the find-clients overlay to the board page; serving it unchanged.");
                // On failure YARP copies the body as usual. If part of the new body was already
                // written, that copy follows it.
                return result;
            }
        }
    }

    /// <summary>
    /// Answers the find-clients overlay poll for a board page - from the known instance, so a poll
    /// needs no round trip through the runtime.
    /// </summary>
    private async Task WriteFindStateAsync(HttpContext context, WebRuntimeManagementObject runtime)
    {
        // Rounded up so a partly elapsed second still counts. For example 4.1 s left gives 5, and
        // 0.3 s gives 1. An expired or absent window gives 0 or less, which means inactive.
        var remainingSeconds = runtime.FindOverlayUntilUtc.HasValue
            ? (int)Math.Ceiling((runtime.FindOverlayUntilUtc.Value - DateTime.UtcNow).TotalSeconds)
            : 0;
        var isActive = remainingSeconds > 0;

        var deviceKey = context.Request.Cookies[DeviceCookieName];
        WebRuntimeFindOverlayDevice deviceState = null;

        // The device's name and code are looked up only while the overlay is showing, so outside
        // that window both stay null.
        if (isActive && !string.IsNullOrEmpty(deviceKey))
        {
            runtime.FindOverlayDevices?.TryGetValue(deviceKey, out deviceState);
        }

        var userToken = context.Request.Cookies[UserCookieName];
        // Checked against the runtime's project on every poll, so unassigning the LINK from the
        // user is noticed within one poll interval.
        var cookieUserStillEntitles =
            _hostedService.ResolveLicensedUser(userToken, runtime.ProjectId) != null;

        // Both answers come from the hosted service's memory, not the database. This keeps a poll
        // every 2 seconds per screen cheap.
        var isLicensed = _hostedService.IsDeviceLicensed(deviceKey) || cookieUserStillEntitles;

        // Refresh the cookies of a licensed device and of a still entitled user, so they keep going
        // for as long as the screen keeps showing the board.
        if (_hostedService.IsDeviceLicensed(deviceKey))
        {
            // Refreshing the cookie pushes its ten-year expiry forward each poll. An unlicensed
            // key is left untouched.
            context.Response.Cookies.Append(DeviceCookieName, deviceKey, DeviceCookieOptions(context));
        }

        if (cookieUserStillEntitles)
        {
            context.Response.Cookies.Append(UserCookieName, userToken, DeviceCookieOptions(context));
        }

        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.Headers.CacheControl = "no-store";

        var payload = new
        {
            active = isActive,
            seconds = isActive ? remainingSeconds : 0,
            instance = isActive ? runtime.FindOverlayInstanceName : null,
            device = deviceState?.Name,
            code = deviceState?.PairingCode,

            // Checked per viewer on every poll, so removing a licence stops the next browser
            // from painting within the 2-second poll window.
            licensed = isLicensed,

            // This answer only ever comes from a running instance.
            running = true,

            // A start under way, which the poll waits out instead of taking it for a stop.
            starting = runtime.IsStarting,

            // What the current instance is displaying, so a polling page can refetch the board the
            // moment the source file gains a new version and the instance is re-pointed at it. A page
            // that polls forever would otherwise never leave the version it was first drawn from.
            board = runtime.IsStarting ? null : runtime.BoardId
        };

        await context.Response.WriteAsync(JsonSerializer.Serialize(payload));
    }

    private static async Task WriteRuntimeStoppedStateAsync(HttpContext context, WebRuntimeManagementObject runtime)
    {
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.Headers.CacheControl = "no-store";

        var payload = new
        {
            showing = false,
            seconds = 0,

            // The instance behind this board has stopped. The poll keeps answering afterwards, so a page
            // that sits on screen - with no page navigation to react to the state change - can notice.
            running = false,

            // Distinguishes "restarting" from "stopped for good" for the poll, which must keep waiting
            // through the former but give up on the latter.
            starting = runtime?.IsStarting ?? false
        };

        await context.Response.WriteAsync(JsonSerializer.Serialize(payload));
    }

    /// <summary>
    /// A browser GET for an HTML page under /view/, other than a WebSocket upgrade.
    /// </summary>
    private static bool IsViewPageNavigation(HttpContext context)
    {
        // Accept has to mention text/html. A script's fetch of the same path normally does not, so
        // the polls are never taken for page loads.
        return HttpMethods.IsGet(context.Request.Method)
               && !context.WebSockets.IsWebSocketRequest
               && (context.Request.Path.Value ?? string.Empty)
                   .StartsWith("/view/", StringComparison.OrdinalIgnoreCase)
               && context.Request.Headers.Accept.ToString()
                   .Contains("text/html", StringComparison.OrdinalIgnoreCase);
    }

    private static async Task BroadcastViewerStateAsync(HttpContext context, WebRuntimeManagementObject runtime)
    {
        try
        {
            var notificationService = context.RequestServices
                .GetService<ISignalrWebRuntimeNotificationService>();

            if (notificationService == null)
            {
                return;
            }

            // Reported as active only once the start has finished, so the Hub never shows a
            // runtime as serving while it is still coming up.
            await notificationService.SendWebRuntimeStateUpdatedNotificationAsync(
                runtime.BoardId,
                runtime.InstanceId,
                !runtime.IsStarting && runtime.IsActive,
                runtime.ConnectedViewers,
                runtime.IsStarting);
        }
        catch
        {
            // Notifying the Hub's browsers is best effort; it must never break the proxy path.
        }
    }

    /// <summary>
    /// Records a tracked viewer opening its WebSocket; the returned id closes the record again
    /// when the socket drops. Null when tracking is unavailable.
    /// </summary>
    private static async Task<long?> RecordClientConnectAsync(
        HttpContext context, string instanceId, int deviceId, int? userId)
    {
        try
        {
            var tracking = context.RequestServices.GetService<IWebRuntimeClientTrackingService>();
            return tracking == null
                ? null
                : await tracking.RecordConnectAsync(instanceId, deviceId, userId);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Logs a blocked viewing attempt of a known device.
    /// Returns true when a deny row was actually written.
    /// </summary>
    private static async Task<bool> RecordClientDeniedAsync(
        HttpContext context, string instanceId, WebRuntimeDeviceState device)
    {
        // Unknown devices are never logged, so a stream of random page loads writes no deny rows.
        if (device == null)
        {
            return false;
        }

        try
        {
            var tracking = context.RequestServices.GetService<IWebRuntimeClientTrackingService>();
            if (tracking != null)
            {
                return await tracking.RecordDeniedAsync(instanceId, device.DeviceId);
            }
        }
        catch
        {
            // Same contract as the other tracking writes: never break board loading.
        }

        return false;
    }

    private static async Task RecordClientDisconnectAsync(HttpContext context, long? connectionId)
    {
        // A null id comes from a connect that was not recorded, so there is nothing to close.
        if (connectionId == null)
        {
            return;
        }

        try
        {
            var tracking = context.RequestServices.GetService<IWebRuntimeClientTrackingService>();
            if (tracking != null)
            {
                await tracking.RecordDisconnectAsync(connectionId.Value);
            }
        }
        catch
        {
            // The connection log is advisory.
        }
    }

    /// <summary>
    /// Challenges viewers of a code-protected runtime until the right 5-digit code is entered.
    /// Returns true when the request was answered by this challenge (not to be forwarded).
    /// </summary>
    private static async Task<bool> EnforceAccessCodeAsync(HttpContext context, string instanceId, string code)
    {
        var cookieName = AccessCookieName(instanceId);

        // The form is accepted only on the board page's own path. A POST anywhere else falls
        // through to the cookie check.
        if (HttpMethods.IsPost(context.Request.Method) && IsBoardPagePath(context, instanceId))
        {
            string submitted = null;
            if (context.Request.HasFormContentType)
            {
                var form = await context.Request.ReadFormAsync();
                // StringValues.ToString never returns null, so whenever a form was posted
                // "submitted" is non-null. It stays null only without form content.
                submitted = form["code"].ToString()?.Trim();
            }

            // Submissions for one instance take turns, and a wrong code holds the turn for one second,
            // as a wrong password does at sign-in.
            if (submitted != null)
            {
                var gate = _accessCodeGates.GetOrAdd(instanceId, _ => new SemaphoreSlim(1, 1));
                await gate.WaitAsync(context.RequestAborted);
                try
                {
                    if (submitted != code)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1), context.RequestAborted);
                    }
                }
                finally
                {
                    gate.Release();
                }
            }

            // An exact, case-sensitive string comparison after trimming. An empty submission never
            // matches a code, because this method only runs when the code is non-empty.
            if (submitted == code)
            {
                // The cookie holds the code itself. Changing the runtime's code therefore
                // invalidates every screen's cookie on its next request.
                context.Response.Cookies.Append(cookieName, submitted, AccessCookieOptions(context));

                // Redirect so the reload is a plain GET and the submitted form does not ride along.
                context.Response.StatusCode = StatusCodes.Status303SeeOther;
                // Redirects back to the path and query that were posted, so the viewer lands on
                // the board it asked for.
                context.Response.Headers.Location = context.Request.Path + context.Request.QueryString;
                return true;
            }

            // The error is shown only when a form was actually submitted. A POST without form
            // content gets the plain prompt.
            await WriteChallengePageAsync(context, instanceId, wrong: submitted != null);
            return true;
        }

        if (context.Request.Cookies[cookieName] == code)
        {
            return false;
        }

        if (IsViewPageNavigation(context))
        {
            await WriteChallengePageAsync(context, instanceId, wrong: false);
            return true;
        }

        // Non-page requests without the cookie get a bare 401 rather than the keypad page.
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        await context.Response.WriteAsync("An access code is required to open this board.");
        return true;
    }

    /// <summary>
    /// One cookie per instance, so a code entered for one board does not open another.
    /// </summary>
    private static string AccessCookieName(string instanceId) => "PbWebRuntimeAccess_" + instanceId;

    private static CookieOptions AccessCookieOptions(HttpContext context) => new()
    {
        HttpOnly = true,
        IsEssential = true,
        Secure = context.Request.IsHttps,
        SameSite = SameSiteMode.Lax,
        Path = "/",
        Expires = DateTimeOffset.UtcNow.AddYears(10)
    };

    private static bool IsBoardPagePath(HttpContext context, string instanceId)
    {
        var path = context.Request.Path.Value ?? string.Empty;
        // Both the form's action target and the bare board URL with a trailing slash count as the
        // board page.
        return path.Equals($"/view/{instanceId}", StringComparison.OrdinalIgnoreCase)
            || path.Equals($"/view/{instanceId}/", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The numeric-keypad access-code page. <c>autocomplete=off</c> keeps browsers from offering
    /// the code as a sign-in token to the page's password manager.
    /// </summary>
    private static async Task WriteChallengePageAsync(HttpContext context, string instanceId, bool wrong)
    {
        var action = WebUtility.HtmlEncode($"/view/{instanceId}");
        var error = wrong
            ? "<p class=\"err\">That code is not correct. Please try again.</p>"
            : string.Empty;

        var html = $@"<!doctype html>
<html lang=""en"">
<head>
<meta charset=""utf-8"" />
<meta name=""viewport"" content=""width=device-width, initial-scale=1"" />
<title>Enter access code</title>
<style>{PageShellCss}
  .card {{ width:min(92vw,360px); }}
  h1 {{ margin:0 0 .35rem; }}
  p {{ margin:0 0 1.25rem; }}
  p.err {{ color:#c0392b; margin:.75rem 0 0; }}
  input {{ width:100%; font-size:1.75rem; letter-spacing:.5rem; text-align:center; padding:.6rem .5rem;
           border:1px solid #cfd5df; border-radius:8px; outline:none; }}
  input:focus {{ border-color:var(--pb-blue); box-shadow:0 0 0 3px rgba(2,112,255,.15); }}
  button {{ margin-top:1.1rem; width:100%; font-size:1rem; font-weight:600; color:#fff; cursor:pointer;
            background:var(--pb-blue); border:1px solid var(--pb-blue); border-radius:1.07rem; padding:.6rem 1rem; }}
  button:hover {{ background:var(--pb-dark-blue); border-color:var(--pb-dark-blue); }}
</style>
</head>
<body>
  <form class=""card"" method=""post"" action=""{action}"" autocomplete=""off"">
    <h1>Access code required</h1>
    <p>Enter the 5-digit code for this board.</p>
    <input name=""code"" inputmode=""numeric"" pattern=""[0-9]*"" maxlength=""5"" autofocus
           aria-label=""Access code"" />
    {error}
    <button type=""submit"">Open board</button>
  </form>
</body>
</html>";

        context.Response.StatusCode = StatusCodes.Status200OK;
        context.Response.ContentType = "text/html; charset=utf-8";
        await context.Response.WriteAsync(html);
    }

    /// <summary>
    /// Mirrors the device key into the viewer's localStorage. It runs inside a try so
    /// localStorage access failures never break board loading.
    /// </summary>
    private static string BuildDeviceMirrorScript(string deviceKey)
    {
        if (string.IsNullOrEmpty(deviceKey))
        {
            return string.Empty;
        }

        // The key is written into a JavaScript string literal as it is, with no escaping.
        return $@"<script>(function(){{try{{
window.localStorage.setItem('PbWebRuntimeDeviceKey','{deviceKey}');
}}catch(e){{}}}})();</script>";
    }

    /// <summary>
    /// The page for a screen that holds no license: it shows the screen's pairing code next to the
    /// user sign-in. Shown only on full page navigation, before any board HTML is served. Polls
    /// the device-state endpoint until a license is assigned.
    /// </summary>
    private static async Task WriteLicensePageAsync(
        HttpContext context,
        string instanceId,
        WebRuntimeDeviceState device,
        WebRuntimeUserState user = null,
        string error = null,
        string notice = null)
    {
        var enrollUrl = $"/view/{instanceId}/{DeviceEnrollPath}";
        var stateUrl = $"/view/{instanceId}/pb-device-state";
        // HTML-encoded because it goes into an attribute. enrollUrl and stateUrl go into script
        // literals and are built only from the hex id and fixed segments.
        var loginUrl = WebUtility.HtmlEncode($"/view/{instanceId}/{UserLoginPath}");
        var logoutUrl = WebUtility.HtmlEncode($"/view/{instanceId}/{UserLogoutPath}");
        // HTML-encoded and then placed inside a script string. An empty code leaves the
        // "Registering…" text until the first poll answers.
        var knownCode = WebUtility.HtmlEncode(device?.PairingCode ?? string.Empty);

        string userSection;
        string deviceSteps;
        string divider;

        // With no user the page offers the sign-in form. With a user it explains why that account
        // does not entitle this screen, whether it is unlicensed or the LINK is not assigned to
        // it.
        if (user == null)
        {
            var errorText = string.IsNullOrEmpty(error)
                ? string.Empty
                : "<p class=\"err\">" + WebUtility.HtmlEncode(error) + "</p>";

            var noticeText = string.IsNullOrEmpty(notice)
                ? string.Empty
                : "<p class=\"notice\">" + WebUtility.HtmlEncode(notice) + "</p>";

            userSection = $@"<form class=""login"" method=""post"" action=""{loginUrl}"" autocomplete=""on"">
      {noticeText}
      <p>Sign in with a Hub account that holds a <b>Obdenix LINK user license</b> to open the
         Obdenix LINKs assigned to that account on this screen.</p>
      <input name=""username"" type=""text"" autocomplete=""username"" placeholder=""User name"" aria-label=""User name"" required />
      <input name=""password"" type=""password"" autocomplete=""current-password"" placeholder=""Password"" aria-label=""Password"" required />
      {errorText}
      <button type=""submit"">Sign in</button>
    </form>";
        }
        else
        {
            var userName = WebUtility.HtmlEncode(user.UserName ?? string.Empty);
            // IsLicensed true means the account has the license, so the remaining reason is that
            // this LINK is not assigned to it.
            var reason = user.IsLicensed
                ? "This Obdenix LINK is not assigned to this account. Ask your Hub administrator to " +
                  "add it under the user's Obdenix LINKs."
                : "This account holds no Obdenix LINK user license. Ask your Hub administrator to " +
                  "switch it on.";

            userSection = $@"<div class=""login"">
      <p>Signed in as <b>{userName}</b>.</p>
      <p class=""err"">{reason}</p>
      <form method=""post"" action=""{logoutUrl}"">
        <button type=""submit"" class=""secondary"">Sign out</button>
      </form>
    </div>";
        }

        // The host, port and scheme are the ones this screen actually reached, so the address works
        // from another device on the LAN and behind a port mapping just as well as next to the Hub.
        var hubAddress = WebUtility.HtmlEncode(
            context.Request.Scheme + "://" + context.Request.Host.Value + "/obdenix-link");

        deviceSteps = $@"<p>Every screen showing a Obdenix LINK needs a license — assigned to the screen itself, or held by
       the Hub user signed in on it. To license this screen in the Obdenix Hub:</p>
    <ol class=""steps"">
      <li>Open the Obdenix Hub and go to <b>Obdenix LINK</b> in the menu on the left.</li>
      <li>Click <b>Free licenses</b> at the top right of that page.</li>
      <li>Under <b>Waiting for a license</b>, find the screen with the code shown below and switch its
          <b>License</b> on.</li>
    </ol>
    <p class=""hub"">Hub: <a href=""{hubAddress}"" target=""_blank"" rel=""noopener"">{hubAddress}</a></p>
    <div class=""label"">Screen code</div>
    <div class=""code pending"" id=""code"">Registering&hellip;</div>
    <p class=""hint"">This page updates by itself — the board appears here as soon as the license is
       assigned.</p>";
        divider = "<div class=\"divider\">or</div>";

        var html = $@"<!doctype html>
<html lang=""en"">
<head>
<meta charset=""utf-8"" />
<meta name=""viewport"" content=""width=device-width, initial-scale=1"" />
<title>Obdenix LINK licence required</title>
<style>{PageShellCss}
  .card {{ width:min(92vw,480px); }}
  .label {{ font-size:.8rem; text-transform:uppercase; letter-spacing:.08em; color:#8a93a1; margin-bottom:.35rem; }}
  .code {{ font-size:2.5rem; font-weight:700; letter-spacing:.35rem; color:var(--pb-blue); word-break:break-all; }}
  .code.pending {{ font-size:1rem; font-weight:400; letter-spacing:normal; color:#8a93a1; }}
  .steps {{ text-align:left; margin:0 0 1.25rem; padding:0 0 0 1.35rem; color:#5b6472;
            font-size:.95rem; line-height:1.5; }}
  .steps li {{ margin-bottom:.35rem; }}
  .steps b {{ color:#2b2f38; }}
  .hub {{ margin:0 0 1.25rem; font-size:.9rem; word-break:break-all; }}
  .hub a {{ color:var(--pb-blue); }}
  .hint {{ margin:1.25rem 0 0; font-size:.85rem; color:#8a93a1; }}
  .divider {{ display:flex; align-items:center; gap:.75rem; margin:1.5rem 0 1.25rem; color:#8a93a1;
              font-size:.8rem; text-transform:uppercase; letter-spacing:.08em; }}
  .divider::before, .divider::after {{ content:''; flex:1; border-top:1px solid #dfe3ea; }}
  .way.user {{ display:flex; flex-direction:column; justify-content:center; }}
  /* Wide enough for both ways in next to each other: the screen code on the left, the sign-in on the
     right, split by a vertical ""or"". Below that they stack, as on a phone or a portrait screen. */
  @media (min-width: 900px) {{
    .card {{ width:min(92vw,960px); }}
    .ways {{ display:flex; align-items:stretch; }}
    .way {{ flex:1 1 0; min-width:0; }}
    .divider {{ flex-direction:column; margin:0 1.75rem; }}
    .divider::before, .divider::after {{ border-top:none; border-left:1px solid #dfe3ea; }}
  }}
  .login p {{ margin:0 0 .9rem; }}
  .login p.err {{ color:#c0392b; margin:.6rem 0 0; }}
  .login p.notice {{ color:#2b2f38; background:#fff4e0; border:1px solid #f0c36d; border-radius:8px;
                     padding:.6rem .75rem; text-align:left; }}
  .login input {{ width:100%; font-size:1rem; padding:.6rem .75rem; margin-bottom:.6rem;
                  border:1px solid #cfd5df; border-radius:8px; outline:none; }}
  .login input:focus {{ border-color:var(--pb-blue); box-shadow:0 0 0 3px rgba(2,112,255,.15); }}
  .login button {{ margin-top:.5rem; width:100%; font-size:1rem; font-weight:600; color:#fff; cursor:pointer;
                   background:var(--pb-blue); border:1px solid var(--pb-blue); border-radius:1.07rem; padding:.6rem 1rem; }}
  .login button:hover {{ background:var(--pb-dark-blue); border-color:var(--pb-dark-blue); }}
  .login button.secondary {{ color:var(--pb-blue); background:#fff; }}
  .login button.secondary:hover {{ background:#f2f4f8; }}
</style>
</head>
<body>
  <div class=""card"">
    <h1>This screen is not licensed</h1>
    <div class=""ways"">
    <section class=""way device"">
    {deviceSteps}
    </section>
    {divider}
    <section class=""way user"">
    {userSection}
    </section>
    </div>
  </div>
<script>(function(){{
var storageKey='{ClientIdScriptKey}',enrollUrl='{enrollUrl}',stateUrl='{stateUrl}';
var el=document.getElementById('code');
function read(){{try{{return window.localStorage.getItem(storageKey);}}catch(e){{return null;}}}}
function write(v){{try{{if(v){{window.localStorage.setItem(storageKey,v);}}}}catch(e){{}}}}
// A failure has to be visible: silently swallowing one leaves this screen sitting on its initial text
// with nothing to go on. The poll below keeps running, so it recovers on its own once the Hub answers.
function fail(message){{el.className='code pending';el.textContent=message;}}
// Anything that is not a JSON answer is a failure, including a 200 carrying some other page.
function asJson(r){{
  if(!r.ok){{throw new Error(r.status);}}
  var type=r.headers.get('Content-Type')||'';
  if(type.indexOf('json')<0){{throw new Error('not json');}}
  return r.json();
}}
function render(s){{
  if(s&&s.licensed){{window.location.reload();return;}}
  if(s&&s.code){{el.className='code';el.textContent=s.code;write(s.key);}}
}}
function enroll(){{
  var body='key='+encodeURIComponent(read()||'');
  fetch(enrollUrl,{{method:'POST',credentials:'same-origin',cache:'no-store',
    headers:{{'Content-Type':'application/x-www-form-urlencoded'}},body:body}})
    .then(asJson).then(render)
    .catch(function(){{fail('Could not register this screen — retrying…');}});
}}
function poll(){{
  fetch(stateUrl,{{credentials:'same-origin',cache:'no-store'}})
    .then(asJson)
    .then(function(s){{if(s&&!s.known){{enroll();}}else{{render(s);}}}})
    .catch(function(){{fail('Waiting for the Hub — retrying…');}});
}}
var known='{knownCode}';
if(known){{el.className='code';el.textContent=known;}}
poll();setInterval(poll,5000);
}})();</script>
</body>
</html>";

        // Served as 200 with no-store, so a browser never replays a cached license page after the
        // license has been granted.
        context.Response.StatusCode = StatusCodes.Status200OK;
        context.Response.ContentType = "text/html; charset=utf-8";
        context.Response.Headers.CacheControl = "no-store";
        await context.Response.WriteAsync(html);
    }

    /// <summary>
    /// The proxy's own "not running" page. Served before any board HTML, so the page carries none of
    /// the runtime's overlay or access-code scripts. Polls the find-state endpoint (which already
    /// reports running=false) and reloads the page itself once the instance serves again.
    /// </summary>
    private static async Task WriteNotRunningPageAsync(HttpContext context, string instanceId)
    {
        var html = $@"<!doctype html>
<html lang=""en"">
<head>
<meta charset=""utf-8"" />
<meta name=""viewport"" content=""width=device-width, initial-scale=1"" />
<title>Application not running</title>
<style>{PageShellCss}
  body {{ background:#f9f9f9; padding:1rem; }}
  .card {{ width:min(100%,54rem); border-color:#d9d9d9; border-radius:24px; box-shadow:none; padding:2.5rem 2rem 4rem; }}
  .illustration svg {{ display:block; width:100%; max-width:28rem; height:auto; margin:0 auto 1.25rem; }}
  h1 {{ font-size:2rem; line-height:1.2; font-weight:700; color:#7b7b7b; margin:0 0 .75rem; }}
  p {{ color:#7b7b7b; font-size:1.25rem; margin:0 auto; max-width:36rem; }}
  .more {{ margin-top:3.5rem; color:#000; max-width:none; }}
  .more a {{ color:var(--pb-blue); overflow-wrap:anywhere; }}
  @media (max-width:600px) {{
    .card {{ border-radius:16px; padding:1.5rem 1.25rem 2.5rem; }}
    h1 {{ font-size:1.5rem; }}
    p {{ font-size:1.05rem; }}
    .more {{ margin-top:2.5rem; }}
  }}
</style>
</head>
<body>
  <main class=""card"">
    <div class=""illustration"" aria-hidden=""true"">{_notRunningIllustration.Value}</div>
    <h1>The requested application is not running</h1>
    <p>Contact your admin or check your running Obdenix LINK devices in the Obdenix Hub.</p>
    <p class=""more"">For more information visit<br />
       <a href=""{ObdenixLinkHelpUrl}"" target=""_blank"" rel=""noopener"">help.example/link</a></p>
  </main>
<script>(function(){{
var url='/view/{instanceId}/{FindStatePath}';
// The instance is watched, not the board page: asking for the page itself would answer with this page
// again, and a screen would learn nothing from it. A start is waited out - the runtime needs seconds to
// serve its board, and reloading into that gap would only land back here.
function poll(){{try{{fetch(url,{{credentials:'same-origin',cache:'no-store'}})
.then(function(r){{return r.ok?r.json():null;}})
.then(function(s){{if(s&&s.running===true&&s.starting!==true){{window.location.reload();}}}})
.catch(function(){{}});}}catch(e){{}}}}
setInterval(poll,5000);poll();
}})();</script>
</body>
</html>";

        // 502 even though a full page is served, so anything checking the status sees the failure
        // while a browser still shows the explanation.
        context.Response.StatusCode = StatusCodes.Status502BadGateway;
        context.Response.ContentType = "text/html; charset=utf-8";
        context.Response.Headers.CacheControl = "no-store";
        await context.Response.WriteAsync(html);
    }

    /// <summary>
    /// Returns null for everything this middleware does not own, which then passes untouched to the
    /// rest of the pipeline.
    /// </summary>
    private static string ResolveInstanceId(HttpContext context)
    {
        var path = context.Request.Path.Value ?? string.Empty;
        var match = _pathInstanceId.Match(path);

        if (match.Success)
        {
            // Lower-cased because the pattern accepts either case, while the invoker cache, the
            // access cookie name and the path rewrite all key on this string. Without it,
            // "/view/ABC…" and "/view/abc…" would get separate invokers and separate access
            // cookies.
            return match.Groups[1].Value.ToLowerInvariant();
        }

        // Viewer assets are requested from root paths; they belong to the instance of the page that
        // loaded them, which the Referer names.
        if (IsRuntimeAssetPath(path))
        {
            // Only asset paths fall back to the Referer. Any other root path is left for the rest
            // of the pipeline even when the Referer names an instance.
            var referer = context.Request.Headers.Referer.ToString();
            if (!string.IsNullOrEmpty(referer))
            {
                // The Referer pattern has no start anchor, because a Referer is a full URL that
                // begins with the scheme and host.
                var refererMatch = _refererInstanceId.Match(referer);
                if (refererMatch.Success)
                {
                    return refererMatch.Groups[1].Value.ToLowerInvariant();
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The runtime's own root assets, requested by the board page without the instance prefix.
    /// Their instance is recovered from the Referer.
    /// </summary>
    private static bool IsRuntimeAssetPath(string path)
        => path.StartsWith("/viewer", StringComparison.OrdinalIgnoreCase)
           || path.Equals("/styles.css", StringComparison.OrdinalIgnoreCase)
           || path.StartsWith("/images/", StringComparison.OrdinalIgnoreCase)
           || path.StartsWith("/stepviewer/", StringComparison.OrdinalIgnoreCase)
           || path.StartsWith("/api/sounds/", StringComparison.OrdinalIgnoreCase);
}
