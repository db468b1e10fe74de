/*
 * Holds one constant, the user name of the box admin.
 */
using Microsoft.AspNetCore.Http;

namespace Obdenix.HUB.Common;

public static class ObdenixHUBConstants
{
    public const string BoxAdminUserName = "pbadmin";
 }
