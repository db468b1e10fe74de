/*
 * Repository contract for McpOauthClient with only the generic IRepository members.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public interface IMcpOauthClientRepository : IRepository<McpOauthClient>
    {
    }
}
