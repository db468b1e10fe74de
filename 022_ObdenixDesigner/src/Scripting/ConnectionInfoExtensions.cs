using System.Reflection;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Scripting;

internal static class ConnectionInfoExtensions
{
    /// <summary>
    /// Gets the name of the connection's kind as its type declares it with
    /// <see cref="DisplayNameAttribute"/> (e.g. "Beckhoff TwinCAT 3"), else the type name.
    /// </summary>
    public static string GetDisplayName(this ConnectionInfo connection)
    {
        var type = connection.GetType();
        return type.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? type.Name;
    }
}
