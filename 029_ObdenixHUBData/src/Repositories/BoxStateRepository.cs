/*
 * Exposes box state records through the base repository and adds no queries of its own.
 */
namespace Obdenix.HUB.Data.Repositories
{
    using Models;

    public class BoxStateRepository : Repository<BoxState>
    {
        public BoxStateRepository(ObdenixHubDataBaseContext context) : base(context)
        {
        }
    }
}
