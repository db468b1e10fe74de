/*
 * Gives UserGroupHubFlowProject entities the base repository's data access with no extra queries.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class UserGroupHubFlowProjectRepository(ObdenixHubDataBaseContext context) : Repository<UserGroupHubFlowProject>(context)
{
}
