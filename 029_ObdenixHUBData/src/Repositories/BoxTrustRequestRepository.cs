/*
 * Loads every trust request, marks each one as modified and saves, so every row is written back to
 * the database in full.
 */
using System.Linq;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public class BoxTrustRequestRepository : Repository<BoxTrustRequest>
    {
        public BoxTrustRequestRepository(ObdenixHubDataBaseContext context) : base(context)
        {
        }

        public void UpdateBoxTrustRequestEncryption()
        {
            var trustRequests = Context.BoxTrustRequests.ToList();
            Context.BoxTrustRequests.UpdateRange(trustRequests);
            Context.SaveChanges();
        }
    }
}
