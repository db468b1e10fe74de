/*
 * Repository for allowed-string constraints, adding nothing to the generic base.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public class MqttVariableStringConstraintRepository(ObdenixHubDataBaseContext context) : Repository<MqttVariableStringConstraint>(context)
    {
    }
}
