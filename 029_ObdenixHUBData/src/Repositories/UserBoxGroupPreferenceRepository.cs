/*
 * Exposes UserBoxGroupPreference entities through the generic Repository base, adding no members
 * beyond passing the context.
 */
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public class UserBoxGroupPreferenceRepository : Repository<UserBoxGroupPreference>
    {
        public UserBoxGroupPreferenceRepository(ObdenixHubDataBaseContext context) : base(context)
        {

        }
    }
}
