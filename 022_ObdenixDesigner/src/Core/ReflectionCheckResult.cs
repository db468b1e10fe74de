using System.Diagnostics;

namespace Obdenix.Designer.Core;

/// <summary>
/// Single message describing a hidden library member that was not found.
/// </summary>
[DebuggerDisplay(@"Message = {Message}")]
public class ReflectionCheckResult
{
    #region Properties

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    public string Message { get; set; }
    #endregion

    #region Constructors

    public ReflectionCheckResult(string message)
    {
        Message = message;
    }
    #endregion

    #region Methods

    public override string ToString()
    {
        return Message;
    }
    #endregion
}
