/*
 * Queries, adds and deletes environment records by user group key, by id or by gallery id. Add
 * only stages the record for the caller to save, while DeleteEnvironment saves at once.
 */
namespace Obdenix.HUB.Data.Repositories
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.EntityFrameworkCore;

    public class EnvironmentRepository : Repository<Models.Environment>
    {
        public EnvironmentRepository(ObdenixHubDataBaseContext context) : base(context)
        {
        }

        public async Task<IEnumerable<Models.Environment>> GetEnvironmentsAsync(string userGroupKey)
        {
            return await Context.Environments.Where(x => x.UserGroupKey == userGroupKey).ToListAsync();
        }

        public async Task Add(Models.Environment environment)
        {
            await Context.Environments.AddAsync(environment);
        }

        public async Task<Models.Environment> GetEnvironmentAsync(int id)
        {
            // FindAsync checks the entities the context already tracks before it queries, and
            // returns null when no row has the id.
            return await Context.Environments.FindAsync(id);
        }

        public async Task<bool> IsInstalledAsync(string galleryEnvironmentId)
        {
            return await Context.Environments
                .AnyAsync(x => x.GalleryEnvironmentId != null && x.GalleryEnvironmentId == galleryEnvironmentId);
        }

        public async Task DeleteEnvironment(int environmentId)
        {
            var environment = await Context.Environments.FindAsync(environmentId);
            Context.Environments.Remove(environment);
            await Context.SaveChangesAsync();
        }
    }
}
