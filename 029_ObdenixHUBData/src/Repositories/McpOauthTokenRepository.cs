/*
 * Generic repository for McpOauthToken entities over the database context, with no queries of its
 * own.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public class McpOauthTokenRepository : Repository<McpOauthToken>
    {
        public McpOauthTokenRepository(ObdenixHubDataBaseContext context)
            : base(context) { }
    }
}
