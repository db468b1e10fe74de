/*
 * Generic repository for MqttDataExchangeListConfig entities over the database context; it relies
 * entirely on the inherited members.
 */
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public class MqttDataExchangeListConfigRepository : Repository<MqttDataExchangeListConfig>
    {
        public MqttDataExchangeListConfigRepository(ObdenixHubDataBaseContext context)
            : base(context)
        {
        }
    }
}
