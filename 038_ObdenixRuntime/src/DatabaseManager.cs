/*
 * Implements IDatabaseManager by forwarding each call, arguments unchanged, to the static
 * DatabaseHelper, which lets code that works against the interface reach that helper. Project ids,
 * variable names and values may be null here; whatever the helper does with them is not decided in
 * this class.
 */
using Obdenix.Common;

namespace Obdenix.Runtime;

internal class DatabaseManager : IDatabaseManager
{
    /// <summary>
    /// The optional datasource name and titles reach DatabaseHelper as null when omitted, and
    /// exportCredentials as false.
    /// </summary>
    public Task<Dictionary<string, ObdenixEdgeMappingObjectCollection>> GetEdgeDevicesAsync(string? projectID, string? datasourceName = null, List<string>? titles = null, bool exportCredentials = false)
    {
        return DatabaseHelper.GetEdgeDevicesAsync(projectID, datasourceName, titles, exportCredentials);
    }

    public DatabaseAccessibility ParseAccessibility(bool canRead, bool canWrite)
    {
        return DatabaseHelper.ParseAccessibility(canRead, canWrite);
    }

    public string? ReadVariableValue(string? projectID, string? name, bool directExternalAccess = false)
    {
        return DatabaseHelper.ReadVariableValue(projectID, name, directExternalAccess);
    }

    /// <summary>
    /// externalAccessibility is typically a value from ParseAccessibility, and directExternalAccess
    /// defaults to false exactly as in ReadVariableValue.
    /// </summary>
    public Task<bool> SaveVariableValueToDatabaseAsync(string? projectID, string? name, object? value, DatabaseAccessibility? externalAccessibility, bool directExternalAccess = false)
    {
        return DatabaseHelper.SaveVariableValueToDatabaseAsync(projectID, name, value, externalAccessibility, directExternalAccess);
    }
}
