/*
 * Script-facing wrapper for an Azure IoT Hub list element. It gives scripts two SendEvent
 * overloads, one taking only a message and one that also takes a Lua table of properties.
 */
using Obdenix.Designer.DataModels;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

internal class AzureIoTHubListElementUserData : ListElementBaseUserData<AzureIoTHubListElementInfo>
{
	public AzureIoTHubListElementUserData(AzureIoTHubListElementInfo value) : base(value)
	{
	}

	[MoonSharpVisible(true)]
	public void SendEvent(string message)
	{
		return;
	}

	[MoonSharpVisible(true)]
	public void SendEvent(string message, Table properties)
	{
		return;
	}
}
