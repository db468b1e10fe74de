/*
 * Generic repository for MqttVariableRegexConstraint entities over the database context, using
 * only inherited members.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public class MqttVariableRegexConstraintRepository : Repository<MqttVariableRegexConstraint>
    {
        public MqttVariableRegexConstraintRepository(ObdenixHubDataBaseContext context)
            : base(context)
        {
        }
    }
}
