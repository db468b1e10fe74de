namespace Obdenix.HUB.Setup.Models;

/// <summary>The database step of the install plan: target, Hub login and the admin login that sets it up.</summary>
public sealed record DatabaseInfo
{
    public string Server { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public bool CreateDatabase { get; init; }
    public bool CreateLogin { get; init; }
    public bool ClearDatabase { get; init; }
    public string Username { get; init; } = string.Empty;
    public string Password { get; init; } = string.Empty;
    public bool AdminUseSqlAuth { get; init; }
    public string AdminUsername { get; init; } = string.Empty;
    public string AdminPassword { get; init; } = string.Empty;
}
