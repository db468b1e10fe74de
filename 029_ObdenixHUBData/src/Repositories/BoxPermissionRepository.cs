/*
 * Repository for BoxPermission entities, adding nothing beyond the base repository setup.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class BoxPermissionRepository : Repository<BoxPermission>
{
    public BoxPermissionRepository(ObdenixHubDataBaseContext context)
        : base(context)
    {

    }
}
