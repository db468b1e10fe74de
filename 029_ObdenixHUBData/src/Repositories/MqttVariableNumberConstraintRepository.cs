/*
 * Generic repository for MqttVariableNumberConstraint entities over the database context; it
 * relies only on inherited members.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public class MqttVariableNumberConstraintRepository : Repository<MqttVariableNumberConstraint>
    {
        public MqttVariableNumberConstraintRepository(ObdenixHubDataBaseContext context)
            : base(context)
        {
        }
    }
}
