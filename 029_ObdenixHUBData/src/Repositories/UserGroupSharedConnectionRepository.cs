/*
 * Declares a repository for UserGroupSharedConnection entities that adds nothing to the generic
 * Repository base over the database context.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class UserGroupSharedConnectionRepository : Repository<UserGroupSharedConnection>
{
    public UserGroupSharedConnectionRepository(ObdenixHubDataBaseContext context) : base(context)
    {
    }
}
