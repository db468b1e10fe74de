/*
 * Contract that maps a user group's integer id to its key string.
 */
namespace Obdenix.HUB.BLL.Abstractions.Services;

public interface IUserGroupService
{
    Task<string> GetUserGroupKey(int userGroupId);
}
