using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public partial class HubFlowOutputListRepository : Repository<HubFlowOutputList>
    {

    }
}
