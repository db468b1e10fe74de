/*
 * Immutable records describe an action, its form options, submitted values and result, while
 * RuntimeActionContext gives actions delegates to read and switch the active board.
 */
namespace Obdenix.Runtime.Web.Core;

public sealed record RuntimeActionDescriptor(
    string Id,
    string Label,
    string Shortcut,
    bool Available,
    string Reason = null,
    RuntimeActionPrompt Prompt = null);

/// <summary>
/// NavigateToBoardId defaults to null, so an outcome names a board only when one is passed.
/// </summary>
public sealed record RuntimeActionOutcome(
    bool Ok,
    string Message,
    string? NavigateToBoardId = null);

public sealed record RuntimeActionOption(string Value, string Label);

public sealed record RuntimeActionForm(
    string Value,
    string Selected,
    IReadOnlyList<RuntimeActionOption> Options);

public sealed record RuntimeActionPayload(
    string Username,
    string Password,
    string Domain,
    string DomainUsername,
    string DomainPassword,
    string DeviceName,
    string TimeServer,
    string TimeZone,
    string VisualizationId);

public sealed class RuntimeActionContext
{
    /// <summary>
    /// These getters are delegates, so each call reads the active runtime and board at that moment
    /// instead of a value fixed at construction.
    /// </summary>
    public required Func<BoardRuntime> GetActiveRuntime { get; init; }
    public required Func<string> GetActiveBoardId { get; init; }
    public required IReadOnlyDictionary<string, PbmxPackage> Boards { get; init; }
    public required Func<string> GetDefaultBoardId { get; init; }

    public required Func<string, Task<BoardRuntime>> ActivateBoardAsync { get; init; }
    public required Func<Task> StopActiveBoardAsync { get; init; }
    /// <summary>
    /// This is not required, so it may be null.
    /// </summary>
    public Obdenix.Runtime.Web.Management.ManagementServiceClient? ManagementServiceClient { get; init; }
}
