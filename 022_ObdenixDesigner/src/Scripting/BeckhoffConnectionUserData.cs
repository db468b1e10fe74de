/*
 * Script wrapper over a Beckhoff connection's info that offers ReadVariable and WriteVariable.
 * Both calls take a program name and a variable name, and each rejects a null, empty or
 * whitespace-only variable name with a bad-argument script error; programName is not checked.
 */
using Obdenix.Designer.ConnectionManager;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

internal class BeckhoffConnectionUserData : ConnectionUserData<BeckhoffConnectionInfo>
{
	public BeckhoffConnectionUserData(BeckhoffConnectionInfo connectionInfo) : base(connectionInfo)
	{
	}

	[MoonSharpVisible(true)]
	public void ReadVariable(string programName, string variableName)
	{
		if (string.IsNullOrWhiteSpace(variableName))
		{
			throw ScriptRuntimeException.BadArgument(1, nameof(ReadVariable), "Variable name must be specified.");
		}
	}

	[MoonSharpVisible(true)]
	public void WriteVariable(string programName, string variableName, object value)
	{
		if (string.IsNullOrWhiteSpace(variableName))
		{
			throw ScriptRuntimeException.BadArgument(1, nameof(WriteVariable), "Variable name must be specified.");
		}
	}
}
