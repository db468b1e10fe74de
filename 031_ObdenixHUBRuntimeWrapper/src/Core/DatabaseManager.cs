/*
 * Implements IDatabaseManager by passing every call, with its arguments, straight to the static
 * RuntimeDatabaseHelper and returning the helper's result unchanged. It keeps no state, so callers
 * can depend on the interface instead of the static helper. Any exception or faulted task from the
 * helper reaches the caller as is.
 */
using Obdenix.Common;
using Obdenix.HUB.RuntimeWrapper.Core;
using Obdenix.HUB.RuntimeWrapper.Helpers;
using Obdenix.Runtime;
using System.Collections.Generic;

namespace Obdenix.HUB.RuntimeWrapper.Core
{
    internal class DatabaseManager : IDatabaseManager
    {
        /// <summary>
        /// Null filters and the credentials flag are forwarded exactly as given; what a null filter
        /// means is left to the helper.
        /// </summary>
        public Task<Dictionary<string, ObdenixEdgeMappingObjectCollection>> GetEdgeDevicesAsync(string projectID, string datasourceName = null, List<string> titles = null, bool exportCredentials = false)
        {
            return RuntimeDatabaseHelper.GetEdgeDevicesAsync(projectID, datasourceName, titles, exportCredentials);
        }

        public DatabaseAccessibility ParseAccessibility(bool canRead, bool canWrite)
        {
            return RuntimeDatabaseHelper.ParseAccessibility(canRead, canWrite);
        }

        public string ReadVariableValue(string projectID, string name, bool directExternalAccess = false)
        {
            return RuntimeDatabaseHelper.ReadVariableValue(projectID, name, directExternalAccess);
        }

        /// <summary>
        /// A null externalAccessibility is forwarded as null rather than being replaced by a
        /// default.
        /// </summary>
        public Task<bool> SaveVariableValueToDatabaseAsync(string projectID, string name, object value, DatabaseAccessibility? externalAccessibility, bool directExternalAccess = false)
        {
            return RuntimeDatabaseHelper.SaveVariableValueToDatabaseAsync(projectID, name, value, externalAccessibility, directExternalAccess);
        }
    }
}
