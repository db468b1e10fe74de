namespace Obdenix.Designer.Core;

/// <summary>
/// Whether a validation message stops the package from being used or only warns.
/// </summary>
public enum ValidationResultTypes
{
    Error,
    Warning
}

/// <summary>
/// One message of a package validation, with an optional code that keeps an error from being
/// reported twice and the object it concerns.
/// </summary>
public class ValidationResult
{
    public ValidationResult(ValidationResultTypes type, string message, string code = null)
    {
        Type = type;
        Message = message;
        Code = code;
    }

    public ValidationResultTypes Type { get; }

    public string Message { get; }

    public string Code { get; }

    /// <summary>
    /// Gets or sets the object the message concerns; the messages dialog navigates to it.
    /// </summary>
    public object Source { get; set; }

    public override string ToString() => Message;
}
