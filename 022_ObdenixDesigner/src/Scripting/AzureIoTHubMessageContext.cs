/*
 * Holds an IoT Hub message's timestamp, topic and text and exposes each to scripts through a
 * read-only getter on the user-data wrapper. Every getter returns an empty string when the wrapped
 * context is null, so scripts never receive nil for these fields.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

internal class AzureIoTHubMessageContext
{
	public string Timestamp { get; } = string.Empty;
	public string Topic { get; } = string.Empty;
	public string Text { get; } = string.Empty;


}

internal class AzureIoTHubMessageUserData : ComplexElementUserData<AzureIoTHubMessageContext>
{
	[MoonSharpVisible(true)]
	public string Timestamp => Value?.Timestamp ?? string.Empty;
	[MoonSharpVisible(true)]
	public string Topic => Value?.Topic ?? string.Empty;
	[MoonSharpVisible(true)]
	public string Text => Value?.Text ?? string.Empty;

	public AzureIoTHubMessageUserData(AzureIoTHubMessageContext value) : base(value)
	{
	}
}
