using System.IO.Pipes;

namespace Obdenix.HUB.Common.PipeCommunication;

/// <summary>
/// Creates a server stream with the given access rules; hands on to the framework's
/// <see cref="NamedPipeServerStreamAcl"/>.
/// </summary>
internal static class NamedPipeServerStreamFactory
{
    public static NamedPipeServerStream New(string pipeName, PipeDirection direction, int maxNumberOfServerInstances, PipeTransmissionMode transmissionMode, PipeOptions options, int inBufferSize, int outBufferSize, PipeSecurity pipeSecurity, HandleInheritability inheritability)
        => NamedPipeServerStreamAcl.Create(pipeName, direction, maxNumberOfServerInstances, transmissionMode, options, inBufferSize, outBufferSize, pipeSecurity, inheritability);
}
