/*
 * Repository contract for MqttDataExchangeListConfig with only the generic IRepository members.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public interface IMqttDataExchangeListConfigRepository : IRepository<MqttDataExchangeListConfig>
    {
    }
}
