namespace Obdenix.HUB.BLL.BackgroundOperations;

/// <summary>
/// The kinds of work that are run as background operations.
/// </summary>
public enum BackgroundOperationType
{
    /// <summary>
    /// Adding a member here adds a kind of work that completion notifications can report.
    /// </summary>
    ListImport,

    BoxRuntimeUpdateDownload,

    ListColumnShrink,
}
