/*
 * Reads user data from the database context. It is typed on object, and its one query goes
 * straight to Context.Users.
 */
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data.Repositories
{
    public class MembershipRepository : Repository<object>
    {
        public MembershipRepository(ObdenixHubDataBaseContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Gets the complete set of user data.
        /// </summary>
        public Task<List<User>> GetUsersAsync()
        {
            // Loads every user row into memory at once, without related data.
            return Context.Users.ToListAsync();
        }
    }
}
