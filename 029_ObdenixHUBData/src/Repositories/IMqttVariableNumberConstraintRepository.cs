/*
 * Repository contract for MqttVariableNumberConstraint with only the generic IRepository members.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public interface IMqttVariableNumberConstraintRepository : IRepository<MqttVariableNumberConstraint>
    {
    }
}
