using Obdenix.ExtensionKit;
using Obdenix.Runtime.Web.Core;

namespace Obdenix.Runtime.Web.Management;

/// <summary>
/// Backend services the runtime-management API needs from the host: access to the
/// currently displayed board plus the board-switch operations.
/// </summary>
public sealed class RuntimeManagementContext
{
    /// <summary>The board currently shown on the device, or <c>null</c> if none is active.</summary>
    public required Func<BoardRuntime?> GetActiveRuntime { get; init; }

    /// <summary>Id of the board currently shown on the device (<c>null</c> if none).</summary>
    public required Func<string?> GetActiveBoardId { get; init; }

    /// <summary>PBMX packages known to the runtime, by id.</summary>
    public required IReadOnlyDictionary<string, PbmxPackage> Boards { get; init; }

    /// <summary>The directory the PBMX packages are stored in.</summary>
    public required string BoardsFolder { get; init; }

    /// <summary>
    /// Activates the board with the given id; returns the running board, or <c>null</c>
    /// if it could not be activated.
    /// </summary>
    public required Func<string, Task<BoardRuntime?>> ActivateBoardAsync { get; init; }

    /// <summary>
    /// Stores a board package; the upload activates it once the values it brings are written.
    /// Resolves to the stored package of the board that was asked for.
    /// </summary>
    public required Func<Stream, string?, Task<PbmxPackage>> SetCurrentBoardAsync { get; init; }

    /// <summary>Stops the current board.</summary>
    public required Func<Task> StopActiveBoardAsync { get; init; }

    /// <summary>
    /// Removes a board's PBMX package by id; <c>null</c> when the host doesn't offer it.
    /// </summary>
    public required Func<string, Task>? DeleteBoardAsync { get; init; }

    /// <summary>Requests the display to switch to a board by id.</summary>
    public required Action<string> ShowBoard { get; init; }

    /// <summary>The current board's screen capture as PNG bytes, or <c>null</c> if no board is active / capture isn't available.</summary>
    public required Func<Task<byte[]?>> CaptureScreenshotAsync { get; init; }

    /// <summary>Named-pipe client to the machine's management service.</summary>
    public required ManagementServiceClient ManagementServiceClient { get; init; }

    /// <summary>The web server's device-registration state.</summary>
    public required WebServerClient WebServerClient { get; init; }

    /// <summary>The device CPU architecture.</summary>
    public required string Architecture { get; init; }

    /// <summary>Runtime version string.</summary>
    public required string Version { get; init; }
}
