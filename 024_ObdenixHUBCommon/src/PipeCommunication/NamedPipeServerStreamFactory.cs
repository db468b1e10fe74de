using System.IO.Pipes;

namespace Obdenix.HUB.Common.PipeCommunication;

/// <summary>
/// Creates a server stream with the given access rules; hands on to the framework's
/// <see cref="NamedPipeServerStreamAcl"/>. Without rules (off Windows) it is a plain server stream.
/// </summary>
internal static class NamedPipeServerStreamFactory
{
    public static NamedPipeServerStream New(string pipeName, PipeDirection direction, int maxNumberOfServerInstances, PipeTransmissionMode transmissionMode, PipeOptions options, int inBufferSize, int outBufferSize, PipeSecurity pipeSecurity, HandleInheritability inheritability)
        => pipeSecurity == null
            ? new NamedPipeServerStream(pipeName, direction, maxNumberOfServerInstances, transmissionMode, options, inBufferSize, outBufferSize)
            : NamedPipeServerStreamAcl.Create(pipeName, direction, maxNumberOfServerInstances, transmissionMode, options, inBufferSize, outBufferSize, pipeSecurity, inheritability);
}
