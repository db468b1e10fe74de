using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common.Logging;

namespace Obdenix.Common.Preview
{
    /// <summary>
    /// Channel between Designer and Preview to request actions from the Designer.
    /// </summary>
    public static class PreviewDesignerChannel
    {
        /// <summary>
        /// The Designer's process id is appended to this prefix, so each running Designer listens
        /// on its own pipe and a Preview reaches only the Designer that started it.
        /// </summary>
        private const string PipeNamePrefix = "Obdenix.Designer.Preview.";

        /// <summary>
        /// Argument name that passes the channel name to the Preview process.
        /// </summary>
        public const string ArgumentName = "DesignerPipe";

        /// <summary>
        /// Gets the channel name of the Designer with the specified process id.
        /// </summary>
        /// <param name="designerProcessId">Process id of the Designer.</param>
        public static string GetPipeName(int designerProcessId)
        {
            return PipeNamePrefix + designerProcessId;
        }

        /// <summary>
        /// Gets the process id of the Designer from the channel name or null if it is not a
        /// channel name.
        /// </summary>
        /// <param name="pipeName">Channel name.</param>
        public static int? GetDesignerProcessId(string pipeName)
        {
            // Returns null for a missing prefix or for a suffix that is not a whole integer, e.g.
            // "Obdenix.Designer.Preview.12a" gives null and "Obdenix.Designer.Preview.4711"
            // gives 4711.
            if (pipeName == null
                || !pipeName.StartsWith(PipeNamePrefix, StringComparison.Ordinal)
                || !int.TryParse(pipeName.Substring(PipeNamePrefix.Length), out int processId))
                return null;

            return processId;
        }

        /// <summary>
        /// Gets the channel name from the Preview command line argument in which it is located or
        /// null if it is not present in the argument.
        /// </summary>
        /// <param name="previewArgument">Preview Command line argument.</param>
        public static string GetPipeNameFromArgument(string previewArgument)
        {
            // A null argument is treated as empty and so yields null; entries are comma separated
            // and the first matching one wins.
            var arguments = (previewArgument ?? string.Empty).Split(',');
            foreach (var argument in arguments)
            {
                // Only the key is matched case-insensitively; the value after "?" is returned
                // unchanged, e.g. "designerpipe?Obdenix.Designer.Preview.4711" gives
                // "Obdenix.Designer.Preview.4711".
                if (argument.StartsWith(ArgumentName + "?", StringComparison.OrdinalIgnoreCase))
                    return argument.Substring((ArgumentName + "?").Length);
            }
            return null;
        }

        /// <summary>
        /// Sends the message over the specified channel.
        /// </summary>
        /// <param name="pipeName">Channel name.</param>
        /// <param name="message">
        /// Message to be sent. Identifies the type of message and contains all necessary content.
        /// </param>
        public static async Task<bool> SendAsync(string pipeName, PreviewDesignerMessage message)
        {
            try
            {
                // The channel is one-way: the Preview writes and never reads a reply, so the
                // result only says whether the message was delivered.
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out,
                    PipeOptions.Asynchronous))
                {
                    // The "/Delay" from the Preview command line argument can be sufficient up to
                    // 2 seconds in SQL Session Server + Query Table queries.
                    await client.ConnectAsync(3000)
                        .ConfigureAwait(false);
                    // UTF-8 without a byte order mark, so the receiver's ReadLineAsync does not
                    // see a BOM in front of the JSON.
                    using (var writer = new StreamWriter(client, new UTF8Encoding(false)))
                    {
                        // One message is one JSON line; the listener reads exactly one line per
                        // connection, so the JSON must not contain raw line breaks.
                        var json = JsonSerializer.Serialize(message);
                        await writer.WriteLineAsync(json)
                            .ConfigureAwait(false);
                        await writer.FlushAsync()
                            .ConfigureAwait(false);
                    }
                }

                // True only means the line was written and flushed, not that the Designer has
                // handled it.
                return true;
            }
            catch (Exception ex) when (ex is IOException
                                       || ex is TimeoutException
                                       || ex is UnauthorizedAccessException)
            {
                // The Preview is still running (e.g. the "Keep the Preview tab open" attribute was
                // set by the user), but the message cannot be sent because the Designer is no
                // longer running.
                await Log.Warning("The Designer could not be reached: " + ex.Message)
                    .ConfigureAwait(false);
                // Only connection and access failures are turned into false; other exceptions,
                // such as serialization errors, still reach the caller.
                return false;
            }
        }

        /// <summary>
        /// Receives messages on the specified channel.
        /// </summary>
        /// <param name="pipeName">Channel name.</param>
        /// <param name="onMessage">Action to receive new messages.</param>
        /// <param name="cancellationToken">
        /// Stop waiting for messages when the cancellation has occurred.
        /// </param>
        public static async Task ListenAsync(
            string pipeName,
            Action<PreviewDesignerMessage> onMessage,
            CancellationToken cancellationToken)
        {
            // Each pass creates a fresh single-instance pipe, takes one connection, reads one
            // message and disposes it, so senders are served one after another.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // maxNumberOfServerInstances is 1, so a second listener on the same name fails
                    // while this one is active.
                    using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In,
                        1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        await server.WaitForConnectionAsync(cancellationToken)
                            .ConfigureAwait(false);
                        using (var reader = new StreamReader(server, Encoding.UTF8))
                        {
                            var json = await reader.ReadLineAsync()
                                .ConfigureAwait(false);
                            // Empty or whitespace lines are ignored, so a client that connects and
                            // writes nothing does not trigger onMessage.
                            if (!string.IsNullOrWhiteSpace(json))
                            {
                                var message = JsonSerializer
                                    .Deserialize<PreviewDesignerMessage>(json);
                                // onMessage runs on the listening loop; it should not block, or
                                // later senders wait for the pipe until their connect timeout.
                                onMessage(message);
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    break; // Receiving aborted when the cancellation is confirmed.
                }
                catch (Exception ex)
                {
                    // Bad JSON or an exception from onMessage is only logged and the loop
                    // continues with a new pipe instance.
                    await Log.Warning($"Unable to receive a message from the preview: {ex.Message}")
                        .ConfigureAwait(false);
                }
            }
        }
    }
}
