/*
 * Wraps a direct-method context for scripts and exposes its data as a JSON string, falling back to
 * "{}", an empty JSON object, when the context or its DataAsJson is null.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

internal class AzureIoTHubDirectMethodContext
{
	public string DataAsJson { get; } = "{}";


}

internal class AzureIoTHubDirectMethodUserData : ComplexElementUserData<AzureIoTHubDirectMethodContext>
{
	[MoonSharpVisible(true)]
	public string DataAsJson => Value?.DataAsJson ?? "{}";

	public AzureIoTHubDirectMethodUserData(AzureIoTHubDirectMethodContext value) : base(value)
	{
	}
}
