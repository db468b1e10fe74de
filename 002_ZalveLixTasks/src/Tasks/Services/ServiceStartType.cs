namespace ZalveLix.Tasks.Tasks.Services;

/// <summary>
/// Service startup type.
/// </summary>
public enum ServiceStartType
{
    /// <summary>
    /// Automatic start.
    /// </summary>
    Auto = 0,

    /// <summary>
    /// Auto start (delayed).
    /// </summary>
    Delayed = 1,

    /// <summary>
    /// Manual start.
    /// </summary>
    Manual = 2,

    /// <summary>
    /// Disabled.
    /// </summary>
    Disabled = 3,
}
