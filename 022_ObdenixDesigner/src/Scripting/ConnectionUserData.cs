/*
 * Script user data that wraps a ConnectionInfo or a derived connection type.
 */
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Scripting;

internal class ConnectionUserData<T> : DynamicUserData<T> where T : ConnectionInfo
{
	public ConnectionUserData(T connectionInfo) : base(connectionInfo)
	{
	}
}
