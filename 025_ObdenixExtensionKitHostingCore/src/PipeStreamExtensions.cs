namespace Obdenix.ExtensionKit.Hosting.Core;

using System.IO.Pipes;

internal static class PipeStreamExtensions
{
    /// <summary>
    /// Reads one part of a frame. In message mode (Windows) one read gives the rest of the message;
    /// a byte stream may deliver it in pieces, so there the read goes on until count bytes are in
    /// or the pipe ends.
    /// </summary>
    public static Task<int> ReadFrameAsync(this PipeStream stream, byte[] buffer, int count)
    {
        return OperatingSystem.IsWindows()
            ? stream.ReadAsync(buffer, 0, count)
            : stream.ReadAtLeastAsync(buffer, count, throwOnEndOfStream: false).AsTask();
    }
}
