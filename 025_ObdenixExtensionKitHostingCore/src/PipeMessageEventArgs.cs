namespace Obdenix.ExtensionKit.Hosting.Core;

/// <summary>
/// Provides event arguments for the <see cref="ExtensionPipe.MessageReceived" /> event.
/// </summary>
public class PipeMessageEventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PipeMessageEventArgs" /> class with the specified request message.
    /// </summary>
    /// <param name="message">The request message to pass in to the message received event, causing the<see cref="ExtensionPipe.MessageReceived" /> event to be raised.</param>
    public PipeMessageEventArgs(PipeMessage message)
    {
        // The same message instance reaches every MessageReceived subscriber, including the pipe's
        // own response matching.
        this.Message = message;
    }

    /// <summary>
    /// Gets the request message object.
    /// </summary>
    public PipeMessage Message { get; }
}
