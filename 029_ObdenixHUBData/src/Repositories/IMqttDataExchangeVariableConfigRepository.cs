/*
 * Repository contract for MqttDataExchangeVariableConfig with only the generic IRepository
 * members.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public interface IMqttDataExchangeVariableConfigRepository : IRepository<MqttDataExchangeVariableConfig>
    {
    }
}
