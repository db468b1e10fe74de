namespace Obdenix.ExtensionKit.Hosting.Core;

/// <summary>
/// Turns a pipe message into the bytes of one pipe frame and back.
/// </summary>
public abstract class MessageSerializer
{
    public abstract byte[] Serialize(PipeMessage message);

    public abstract PipeMessage Deserialize(byte[] data);
}
