/*
 * Carries an Event Hub message's timestamp and text and exposes both to scripts as read-only
 * strings; each getter on the user-data wrapper yields an empty string when no context is wrapped.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

internal class AzureEventHubMessageContext
{
	public string Timestamp { get; } = string.Empty;

	public string Text { get; } = string.Empty;

}

internal class AzureEventHubMessageUserData : ComplexElementUserData<AzureEventHubMessageContext>
{
	[MoonSharpVisible(true)]
	public string Timestamp => Value?.Timestamp ?? string.Empty;
	[MoonSharpVisible(true)]
	public string Text => Value?.Text ?? string.Empty;

	public AzureEventHubMessageUserData(AzureEventHubMessageContext value) : base(value)
	{
	}
}
