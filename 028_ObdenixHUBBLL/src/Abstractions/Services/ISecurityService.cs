/*
 * Contract that reports whether the current caller is authorized, checks a named access right, and
 * fetches a SecurityResponse.
 */
using System.Security.Principal;
using Obdenix.HUB.BLL.DTO.Response.Security;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services;

public interface ISecurityService
{
    bool IsAuthorized { get; }
    Task<bool> HasUserAccessRight(string accessRight);
    Task<ResponseResult<SecurityResponse>> GetSecurityAsync();
}
