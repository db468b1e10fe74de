/*
 * Generic repository for McpOauthClient entities over the database context, with no queries of its
 * own.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public class McpOauthClientRepository : Repository<McpOauthClient>
    {
        public McpOauthClientRepository(ObdenixHubDataBaseContext context)
            : base(context) { }
    }
}
