/*
 * Declares database access for a project's variables and edge devices: turning read and write
 * flags into an accessibility level, saving a variable value asynchronously, reading one back as a
 * string, and listing edge device collections keyed by string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    public interface IDatabaseManager
    {
        DatabaseAccessibility ParseAccessibility(bool canRead, bool canWrite);
        Task<bool> SaveVariableValueToDatabaseAsync(
            string projectID,
            string name,
            object value,
            DatabaseAccessibility? externalAccessibility,
            bool directExternalAccess = false);
        Task<Dictionary<string, ObdenixEdgeMappingObjectCollection>> GetEdgeDevicesAsync(
            string projectID,
            string datasourceName = null,
            List<string> titles = null,
            bool exportCredentials = false);
        string ReadVariableValue(string projectID, string name, bool directExternalAccess = false);
    }
}
