using System;

namespace Obdenix.ManagementService.Update;

/// <summary>
/// Thrown when update input or certificate validation fails and the installer must not run.
/// </summary>
[Serializable]
public class UpdateException : Exception
{
    public UpdateException()
    {
    }

    public UpdateException(string message)
        : base(message)
    {
    }

    public UpdateException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
