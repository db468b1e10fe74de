namespace Obdenix.ExtensionKit.Hosting.Core;

/// <summary>
/// Defines event arguments for pipe errors.
/// </summary>
public class PipeErrorEventArgs
{
    /// <summary>
    /// Construcs a pipe error event argiments object.
    /// </summary>
    /// <param name="error">The error.</param>
    public PipeErrorEventArgs(Exception? error)
    {
        // This is null when the reader task was canceled rather than faulted.
        this.Error = error;
    }

    /// <summary>
    /// Gets the error.
    /// </summary>
    public Exception? Error
    {
        get;
    }
}
