namespace Obdenix.HUB.Public.Api;

/// <summary>
/// Names of the authorization policies; each one requires the scope of the same name (ReadLists
/// requires "read:lists").
/// </summary>
public static class AuthorizationPolicies
{
    public const string ReadLists = "ReadLists";
    public const string WriteLists = "WriteLists";
    public const string ReadAlerts = "ReadAlerts";
    public const string WriteAlerts = "WriteAlerts";
    public const string ReadBox = "ReadBox";
    public const string WriteBox = "WriteBox";
    public const string ReadHubflows = "ReadHubflows";
    public const string WriteHubflows = "WriteHubflows";
    public const string ReadFiles = "ReadFiles";
    public const string WriteFiles = "WriteFiles";
}
