/*
 * Claim type strings kept as constants; every name is PascalCase except Scope, which is the
 * lowercase "scope".
 */
namespace Obdenix.HUB.Common;

public static class ClaimNames
{
    public const string UserId = "UserId";
    public const string OrgId = "OrgId";
    public const string BoxId = "BoxId";
    public const string UserGroupId = "UserGroupId";
    public const string HubFullAccessTrusted = "HubFullAccessTrusted";

    public const string Scope = "scope";
}
