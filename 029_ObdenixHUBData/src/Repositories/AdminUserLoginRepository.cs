/*
 * Repository for AdminUserLogin entities, adding nothing beyond the base repository setup.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class AdminUserLoginRepository : Repository<AdminUserLogin>
{
    public AdminUserLoginRepository(ObdenixHubDataBaseContext context)
        : base(context)
    {
    }
}
