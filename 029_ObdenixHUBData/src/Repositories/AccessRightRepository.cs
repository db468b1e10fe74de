/*
 * Repository for AccessRight entities, adding nothing beyond the base repository setup.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class AccessRightRepository : Repository<AccessRight>
{
    public AccessRightRepository(ObdenixHubDataBaseContext context)
        : base(context)
    {

    }
}
