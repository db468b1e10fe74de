/*
 * Runs the runtime's own actions, each answered with a RuntimeActionOutcome rather than an
 * exception. Describe rebuilds the whole catalogue on every call from the current state in the
 * shared RuntimeActionContext: whether the management service client exists, the active runtime
 * and board, the default board and the installed boards. GetFormAsync supplies the extra data a
 * prompt shows before the user submits. ExecuteAsync looks the action up again through Describe,
 * refuses it when it is unavailable, and then dispatches to one private handler through a switch.
 * Any exception a handler throws is logged there and turned into a failed outcome carrying the
 * exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Obdenix;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// The runtime's own actions (restart, shutdown, reset, screens, visualizations, domain,
    /// timeserver, project data).
    /// <para>
    /// Every action is an entry in one catalogue, identified by its id and shortcut. An action that
    /// needs user input describes a prompt, which carries the entered values back as an
    /// <see cref="RuntimeActionPayload"/>; confirmations, validation and credential checks stay on
    /// the backend.
    /// </para>
    /// </summary>
    public sealed class RuntimeActionService
    {
        /// <summary>
        /// ExecuteAsync finds an action by matching actionId against these values, first in
        /// Describe and then in the switch, so every constant needs an entry in both places.
        /// </summary>
        public const string Restart = "restart";
        public const string Shutdown = "shutdown";
        public const string Reset = "reset";
        public const string DefaultVisualization = "default-visualization";
        public const string PreviousScreen = "previous-screen";
        public const string NextScreen = "next-screen";
        public const string JoinDomain = "join-domain";
        public const string ChangeTimeserver = "change-timeserver";
        public const string SwitchVisualization = "switch-visualization";
        public const string CleanProjectData = "clean-project-data";

        /// <summary>
        /// Becomes the Reason of every action built through Device when the runtime has no
        /// management service client.
        /// </summary>
        private const string NoManagementService = "Only available on a Obdenix Box — this runtime has no Management Service.";
        private const string NoBoardRunning = "No visualization is running.";

        /// <summary>
        /// The only state this service holds; boards, the running visualization and the management
        /// service client are all read from it on each call.
        /// </summary>
        private readonly RuntimeActionContext _context;

        public RuntimeActionService(RuntimeActionContext context)
        {
            _context = context;
        }

        private bool OnBox => _context.ManagementServiceClient != null;

        /// <summary>
        /// The actions this device offers. Always all of them, with the current
        /// applicability — <see cref="RuntimeActionDescriptor.Available"/> lets the buttons be
        /// disabled in place rather than appearing and disappearing.
        /// </summary>
        public IReadOnlyList<RuntimeActionDescriptor> Describe()
        {
            // hasBoard follows the active runtime and gates the screen actions, while
            // hasActiveBoard follows the active board id and gates cleaning; the two checks are
            // separate and may disagree.
            var hasBoard = _context.GetActiveRuntime() != null;
            var hasActiveBoard = _context.GetActiveBoardId() != null;
            var hasDefaultBoard = _context.GetDefaultBoardId() != null;
            var boardCount = _context.Boards.Count;

            // Ids in this array are unique, so the FirstOrDefault lookup in ExecuteAsync always
            // finds exactly one entry per known id.
            return new[]
            {
                Device(Restart, "Restart (Ctrl+1)", "1"),
                Device(Shutdown, "Shutdown (Ctrl+2)", "2"),
                Device(Reset, "Reset (Ctrl+3)", "3",
                    new RuntimeActionPrompt("credentials",
                        "Please enter your windows credentials to reset your Obdenix box",
                        "This will remove all settings and visualizations. This can't be undone.")),

                new RuntimeActionDescriptor(DefaultVisualization, "Default visualization (Ctrl+4)", "4",
                    hasDefaultBoard,
                    Reason: hasDefaultBoard ? null : "No default visualization is installed."),
                new RuntimeActionDescriptor(PreviousScreen, "Previous screen (Ctrl+5)", "5", hasBoard,
                    Reason: hasBoard ? null : NoBoardRunning),
                new RuntimeActionDescriptor(NextScreen, "Next screen (Ctrl+6)", "6", hasBoard,
                    Reason: hasBoard ? null : NoBoardRunning),

                Device(JoinDomain, "Join domain (Ctrl+7)", "7",
                    new RuntimeActionPrompt("domain", "Please enter your windows credentials.",
                        "This will remove the 'Obdenix' user auto login settings and adds pc into the domain.")),
                Device(ChangeTimeserver, "Change timeserver (Ctrl+8)", "8",
                    new RuntimeActionPrompt("timeserver", "Change Timeserver", string.Empty)),

                new RuntimeActionDescriptor(SwitchVisualization, "Switch visualization (Ctrl+9)", "9", boardCount > 0,
                    Reason: boardCount > 0 ? null : "No visualization is installed on this runtime.",
                    Prompt: new RuntimeActionPrompt("visualization", "Switch Visualization", string.Empty)),
                new RuntimeActionDescriptor(CleanProjectData, "Clean project data (Ctrl+0)", "0", hasActiveBoard,
                    Reason: hasActiveBoard ? null : NoBoardRunning,
                    Prompt: new RuntimeActionPrompt("confirm", "Clean project data",
                        "This deletes all stored variable values of the current visualization. Continue?"))
            };
        }

        /// <summary>
        /// A device action: available exactly when this runtime has the management service
        /// (<see cref="RuntimeActionContext.ManagementServiceClient"/>).
        /// </summary>
        private RuntimeActionDescriptor Device(string id, string label, string shortcut, RuntimeActionPrompt? prompt = null)
        {
            // Read once so that Available and Reason always agree (available with no reason, or
            // unavailable with the service message).
            var onBox = OnBox;
            return new RuntimeActionDescriptor(id, label, shortcut, onBox, onBox ? null : NoManagementService, prompt);
        }

        /// <summary>
        /// Gathers what a required-user input needs: the current timeserver and timezone together
        /// with the timezones of this device for <c>change-timeserver</c>, or the installed
        /// visualizations (with the active one) for <c>switch-visualization</c>. Actions without
        /// required input answer with an empty form.
        /// </summary>
        public async Task<RuntimeActionForm> GetFormAsync(string actionId)
        {
            // The timeserver form fills Value with the configured server and Selected with the
            // configured zone; the option list is every time zone known to this system.
            if (actionId == ChangeTimeserver)
            {
                // Both values are null when there is no management client, the service returns
                // nothing, or its answer can't be parsed.
                var (timeserver, timezone) = await GetTimeServerSettingsAsync().ConfigureAwait(false);
                var zones = System.TimeZoneInfo.GetSystemTimeZones()
                    .Select(zone => new RuntimeActionOption(zone.Id, zone.DisplayName)).ToList();
                // Without a reported timezone the form preselects the machine's local zone, while
                // the timeserver field stays null.
                return new RuntimeActionForm(timeserver, timezone ?? System.TimeZoneInfo.Local.Id, zones);
            }

            if (actionId == SwitchVisualization)
            {
                var activeId = _context.GetActiveBoardId();
                // A package with a blank title, e.g. Title " ", is labelled by its Id; labels are
                // sorted case-insensitively in the current culture.
                var options = _context.Boards.Values
                    .Select(package => new RuntimeActionOption(package.Id,
                        string.IsNullOrWhiteSpace(package.Title) ? package.Id : package.Title))
                    .OrderBy(option => option.Label, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
                // activeId may be null when nothing is running, in which case no option is
                // preselected.
                return new RuntimeActionForm(null, activeId, options);
            }

            // Every other action id, known or unknown, gets an empty form with no values and no
            // options.
            return new RuntimeActionForm(null, null, Array.Empty<RuntimeActionOption>());
        }

        /// <summary>Runs one action. <paramref name="payload"/> carries what its prompt collected.</summary>
        public async Task<RuntimeActionOutcome> ExecuteAsync(string actionId, RuntimeActionPayload? payload)
        {
            // The catalogue is rebuilt here, so availability is judged against the state at the
            // time of execution and not the state when the buttons were drawn.
            var descriptor = Describe().FirstOrDefault(action => action.Id == actionId);
            if (descriptor == null)
            {
                return new RuntimeActionOutcome(false, $"Unknown action '{actionId}'.");
            }

            if (!descriptor.Available)
            {
                // Every unavailable descriptor in Describe carries a reason; the fallback text
                // covers a descriptor that has none.
                return new RuntimeActionOutcome(false, descriptor.Reason ?? "This action is not available here.");
            }

            // Handler exceptions, including those from the management service calls, end up in the
            // catch below.
            try
            {
                switch (actionId)
                {
                    case Restart:
                        return await RestartAsync().ConfigureAwait(false);
                    case Shutdown:
                        return await ShutdownAsync().ConfigureAwait(false);
                    case Reset:
                        return await ResetAsync(payload).ConfigureAwait(false);
                    case DefaultVisualization:
                        return await ActivateDefaultVisualizationAsync().ConfigureAwait(false);
                    case PreviousScreen:
                        return ShowPreviousScreen();
                    case NextScreen:
                        return ShowNextScreen();
                    case JoinDomain:
                        return await JoinDomainAsync(payload).ConfigureAwait(false);
                    case ChangeTimeserver:
                        return await ChangeTimeserverAsync(payload).ConfigureAwait(false);
                    case SwitchVisualization:
                        return await SwitchVisualizationAsync(payload).ConfigureAwait(false);
                    case CleanProjectData:
                        return await CleanProjectDataAsync().ConfigureAwait(false);
                    // Reached only if Describe lists an id that has no case in this switch.
                    default:
                        return new RuntimeActionOutcome(false, $"Unknown action '{actionId}'.");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return new RuntimeActionOutcome(false, ex.Message);
            }
        }

        // -- device ------------------------------------------------------------

        private async Task<RuntimeActionOutcome> RestartAsync()
        {
            // The null-forgiving operator relies on the Available check in ExecuteAsync, because
            // Device marks device actions available only when the client is non-null.
            await _context.ManagementServiceClient!.CallRestartDeviceAsync().ConfigureAwait(false);
            return new RuntimeActionOutcome(true, "Restarting the device …");
        }

        private async Task<RuntimeActionOutcome> ShutdownAsync()
        {
            await _context.ManagementServiceClient!.CallShutdownDeviceAsync().ConfigureAwait(false);
            return new RuntimeActionOutcome(true, "Shutting the device down …");
        }

        private async Task<RuntimeActionOutcome> ResetAsync(RuntimeActionPayload? payload)
        {
            // The local Windows credentials from the prompt must validate before the reset call is
            // sent; on failure nothing reaches the management service.
            if (!ValidateCredentials(payload?.Username, payload?.Password, out var failure))
            {
                return failure;
            }

            await _context.ManagementServiceClient!.CallResetDeviceAsync().ConfigureAwait(false);
            return new RuntimeActionOutcome(true, "Resetting the device …");
        }

        // -- visualizations and screens ----------------------------------------

        /// <summary>
        /// Activates the default visualization.
        /// </summary>
        private async Task<RuntimeActionOutcome> ActivateDefaultVisualizationAsync()
        {
            // Checked again because the default board id is read afresh and may be null here.
            var defaultId = _context.GetDefaultBoardId();
            if (defaultId == null)
            {
                return new RuntimeActionOutcome(false, "No default visualization is installed.");
            }

            // A null board means activation did not produce a running board.
            var board = await _context.ActivateBoardAsync(defaultId).ConfigureAwait(false);
            if (board == null)
            {
                return new RuntimeActionOutcome(false, "The default visualization could not be started.");
            }

            // Falls back to the raw id when the default id has no entry in Boards.
            var title = _context.Boards.TryGetValue(defaultId, out var package) ? package.Title : defaultId;
            // The third argument reports which board is now active.
            return new RuntimeActionOutcome(true, $"Default visualization '{title}' activated.", defaultId);
        }

        private RuntimeActionOutcome ShowPreviousScreen()
        {
            // Covers both "no active runtime" and "runtime without screens" with the same message.
            var screenState = _context.GetActiveRuntime()?.ScreenState;
            if (screenState == null || screenState.Screens.Count == 0)
            {
                return new RuntimeActionOutcome(false, NoBoardRunning);
            }

            // Unlike ShowNextScreen, this steps back exactly one position without looking at
            // IsEnabled.
            var currentIndex = CurrentScreenIndex(screenState);
            // Wraps to the last screen from index 0: with 3 screens at index 0 it activates index
            // 2, and at index 1 it activates index 0.
            var screen = screenState.Screens[currentIndex > 0 ? currentIndex - 1 : screenState.Screens.Count - 1];
            screenState.ActivateScreen(screen);
            return new RuntimeActionOutcome(true, $"Screen '{screen.Title}'.");
        }

        private RuntimeActionOutcome ShowNextScreen()
        {
            var screenState = _context.GetActiveRuntime()?.ScreenState;
            if (screenState == null || screenState.Screens.Count == 0)
            {
                return new RuntimeActionOutcome(false, NoBoardRunning);
            }

            var screenCount = screenState.Screens.Count;
            var currentIndex = CurrentScreenIndex(screenState);
            // Tries each following position once, wrapping with modulo: with 3 screens at index 2,
            // step 1 gives index 0 and step 2 gives index 1. Step 3 returns to the current screen,
            // so when only the current screen is enabled it is reactivated and the result is still
            // success.
            for (var step = 1; step <= screenCount; step++)
            {
                var screen = screenState.Screens[(currentIndex + step) % screenCount];
                if (screen.IsEnabled)
                {
                    screenState.ActivateScreen(screen);
                    return new RuntimeActionOutcome(true, $"Screen '{screen.Title}'.");
                }
            }

            // Reached only when every screen, the current one included, is disabled.
            return new RuntimeActionOutcome(false, "No enabled screen to switch to.");
        }

        private static int CurrentScreenIndex(ScreenStateStore screenState)
        {
            // Both a null active title and a title that matches no screen give index 0; titles are
            // compared ordinally, and with duplicate titles the first match wins.
            var active = screenState.ActiveScreenTitle;
            if (active == null)
            {
                return 0;
            }

            for (var index = 0; index < screenState.Screens.Count; index++)
            {
                if (string.Equals(screenState.Screens[index].Title, active, StringComparison.Ordinal))
                {
                    return index;
                }
            }

            return 0;
        }

        // -- network ------------------------------------------------------------

        private async Task<RuntimeActionOutcome> JoinDomainAsync(RuntimeActionPayload? payload)
        {
            // The local Windows credentials are checked first, as they are for Reset.
            if (!ValidateCredentials(payload?.Username, payload?.Password, out var failure))
            {
                return failure;
            }

            // Values are trimmed; deviceName may stay empty and is still passed on as an empty
            // field.
            var domain = payload?.Domain?.Trim() ?? string.Empty;
            var domainUsername = payload?.DomainUsername?.Trim() ?? string.Empty;
            var deviceName = payload?.DeviceName?.Trim() ?? string.Empty;
            if (domain.Length == 0 || domainUsername.Length == 0)
            {
                return new RuntimeActionOutcome(false, "Domain name and username are required.");
            }

            if (!ValidateCredentials($"{domain}\\{domainUsername}", payload?.DomainPassword, out var domainFailure))
            {
                return domainFailure;
            }

            // Base64-encoded "domain|user|password|device" string for the management service.
            var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{domain}|{domainUsername}|{payload?.DomainPassword}|{deviceName}"));
            // The service's own error message is passed through unchanged when the response
            // reports an error.
            var response = await _context.ManagementServiceClient!.CallChangeObdenixBoxUserAsync(encoded).ConfigureAwait(false);
            return response.HasError
                ? new RuntimeActionOutcome(false, response.ErrorMessage)
                : new RuntimeActionOutcome(true, $"The device is joining the domain '{domain}'.");
        }

        private async Task<RuntimeActionOutcome> ChangeTimeserverAsync(RuntimeActionPayload? payload)
        {
            // Both fields must be non-blank after trimming; whitespace-only input counts as
            // missing.
            var timeServer = payload?.TimeServer?.Trim() ?? string.Empty;
            var timeZone = payload?.TimeZone?.Trim() ?? string.Empty;
            if (timeServer.Length == 0 || timeZone.Length == 0)
            {
                return new RuntimeActionOutcome(false, "Timeserver and timezone are required.");
            }

            // The trimmed values go to the service as they are, and the call's result is not
            // inspected, so only an exception turns this into a failure.
            await _context.ManagementServiceClient!.CallSetTimeServerAsync(timeServer, timeZone).ConfigureAwait(false);
            return new RuntimeActionOutcome(true, $"Timeserver set to '{timeServer}'.");
        }

        // -- settings ------------------------------------------------------------

        /// <summary>
        /// Activates the chosen visualization and waits for the activation before reporting the result.
        /// </summary>
        private async Task<RuntimeActionOutcome> SwitchVisualizationAsync(RuntimeActionPayload? payload)
        {
            // The trimmed id must be a key of Boards; an id with a blank, unknown or null value is
            // rejected before any activation.
            var visualizationId = payload?.VisualizationId?.Trim();
            if (string.IsNullOrEmpty(visualizationId) || !_context.Boards.TryGetValue(visualizationId!, out var package))
            {
                return new RuntimeActionOutcome(false, "Invalid Obdenix ID");
            }

            // Awaited so the outcome reflects whether the board actually started.
            var board = await _context.ActivateBoardAsync(visualizationId).ConfigureAwait(false);
            if (board == null)
            {
                return new RuntimeActionOutcome(false, "The visualization could not be started.");
            }

            return new RuntimeActionOutcome(true, $"Visualization '{package.Title}' activated.", visualizationId);
        }

        private async Task<RuntimeActionOutcome> CleanProjectDataAsync()
        {
            // Requires both an active board id and its package, because the package is what lists
            // the saved state files.
            var boardId = _context.GetActiveBoardId();
            if (boardId == null || !_context.Boards.TryGetValue(boardId, out var package))
            {
                return new RuntimeActionOutcome(false, NoBoardRunning);
            }

            // The board is stopped first, so its saved state files are deleted while it is not
            // running.
            await _context.StopActiveBoardAsync().ConfigureAwait(false);

            var deleted = 0;
            // The file list is materialized before any deletion; a file that fails to delete is
            // logged and skipped, and only successful deletions are counted.
            foreach (var path in package.EnumerateSavedStateFiles().ToList())
            {
                try
                {
                    System.IO.File.Delete(path);
                    deleted++;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            // The board is started again whether or not any file was deleted.
            var board = await _context.ActivateBoardAsync(boardId).ConfigureAwait(false);
            if (board == null)
            {
                return new RuntimeActionOutcome(false, "The visualization could not be restarted.");
            }

            // When files existed but every deletion failed, deleted stays 0 and the "no stored
            // project data" message is shown.
            return new RuntimeActionOutcome(true,
                deleted > 0 ? "Project data cleaned." : "There was no stored project data.", boardId);
        }

        // -- helpers ---------------------------------------------------------------

        /// <summary>
        /// Checks Windows credentials (<see cref="WindowsUserHelper.ValidateWindowsCredentials"/>).
        /// On a wrong password <paramref name="failure"/> carries the message to show.
        /// </summary>
        private static bool ValidateCredentials(string? username, string? password, out RuntimeActionOutcome failure)
        {
            // Preset so that the early returns below carry the generic message; only an exception
            // replaces it.
            failure = new RuntimeActionOutcome(false, "The entered windows credentials are incorrect.");
            // A blank or whitespace username fails here, but a password is rejected only when it
            // is null or empty, so a password made of spaces goes on to the check.
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrEmpty(password))
            {
                return false;
            }

            try
            {
                // The two out values of the helper are not used; only the boolean decides.
                if (!WindowsUserHelper.ValidateWindowsCredentials(username, password, out _, out _))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // When the check throws, the exception message is shown instead of the generic
                // wrong-credentials text.
                failure = new RuntimeActionOutcome(false, ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The device's configured timeserver and timezone, as the management service reports them
        /// (<c>GetTimeServerStatus</c>). Null when the service is unreachable or reports nothing.
        /// </summary>
        private async Task<(string? Timeserver, string? Timezone)> GetTimeServerSettingsAsync()
        {
            // Without a management client there is nothing to ask, so both values are null.
            if (_context.ManagementServiceClient == null)
            {
                return (null, null);
            }

            try
            {
                var serverResponse = await _context.ManagementServiceClient.CallGetTimeServerStatusAsync().ConfigureAwait(false);
                if (serverResponse.IsNullOrEmpty())
                {
                    return (null, null);
                }

                // Invalid JSON makes Parse throw, which the catch turns into (null, null); a
                // missing key gives null for that value alone.
                var statusObject = Newtonsoft.Json.Linq.JObject.Parse(serverResponse);
                return (statusObject.Value<string>("Timeserver"), statusObject.Value<string>("Timezone"));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return (null, null);
            }
        }
    }
}
