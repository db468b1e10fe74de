/*
 * Repository contract for MqttVariableRegexConstraint with only the generic IRepository members.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public interface IMqttVariableRegexConstraintRepository : IRepository<MqttVariableRegexConstraint>
    {
    }
}
