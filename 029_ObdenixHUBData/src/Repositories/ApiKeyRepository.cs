/*
 * Repository for ApiKey entities with no members beyond the base.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class ApiKeyRepository : Repository<ApiKey>
{
    public ApiKeyRepository(ObdenixHubDataBaseContext context)
        : base(context)
    {

    }

}
