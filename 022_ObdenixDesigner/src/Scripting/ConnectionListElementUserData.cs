/*
 * Abstract base for script wrappers of connection list elements, limited to
 * ConnectionListElementInfo types.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting;

internal abstract class ConnectionListElementUserData<T> : ListElementBaseUserData<T> where T : ConnectionListElementInfo
{
	public ConnectionListElementUserData(T value) : base(value)
	{
	}
}
