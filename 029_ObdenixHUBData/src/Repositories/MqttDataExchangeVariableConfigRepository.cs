/*
 * Generic repository for MqttDataExchangeVariableConfig entities over the database context; it
 * relies only on inherited members.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public class MqttDataExchangeVariableConfigRepository : Repository<MqttDataExchangeVariableConfig>
    {
        public MqttDataExchangeVariableConfigRepository(ObdenixHubDataBaseContext context)
            : base(context)
        {
        }
    }
}
