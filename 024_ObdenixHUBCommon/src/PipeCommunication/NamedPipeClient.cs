/*
 * Sends one PipeServerRequest as JSON over a named pipe and returns the deserialized
 * PipeServerResponse, opening a new connection for each call. Both messages travel as
 * length-prefixed UTF-8 through NamedPipeStreamWrapper, so the server must use the same framing.
 * Exceptions do not reach the caller: a connect timeout, a cancellation or any other failure comes
 * back as a response with HasError set and ErrorMessage filled.
 */
using Newtonsoft.Json;
using System;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Common.PipeCommunication
{
    public class NamedPipeClient
    {
        private readonly string _pipeName;
        private readonly string _pipeServerFriendlyName;
        private readonly int _connectTimeout;

        /// <summary>
        /// connectTimeout is in milliseconds and defaults to 5000. A value of 0 waits for the
        /// server with no time limit, ended only by the cancellation token.
        /// </summary>
        public NamedPipeClient(string pipeName, string pipeServerFriendlyName, int connectTimeout = 5000)
        {
            _pipeName = pipeName;
            _pipeServerFriendlyName = pipeServerFriendlyName;
            _connectTimeout = connectTimeout;
        }

        public async Task<PipeServerResponse> Request(PipeServerRequest pipeServerRequest, string serverName = ".", CancellationToken cancellationToken = default)
        {
            try
            {
                await using (var pipeClientStream = new NamedPipeClientStream(serverName, _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
                {
                    if (_connectTimeout == 0)
                        await pipeClientStream.ConnectAsync(cancellationToken);
                    else
                        await pipeClientStream.ConnectAsync(_connectTimeout, cancellationToken).ConfigureAwait(false);

                    // The order is write, drain, then read. The server reads the whole request
                    // before it answers, so the client must finish writing before it starts
                    // reading.
                    using (NamedPipeStreamWrapper streamWrapper = new NamedPipeStreamWrapper(pipeClientStream))
                    {
                        //Serialize object and write it in the pipe stream
                        await streamWrapper.WriteMessageAsync(JsonConvert.SerializeObject(pipeServerRequest), cancellationToken).ConfigureAwait(false);

                        //Wait for the server to read the bytes before sending a response
                        streamWrapper.WaitForPipeDrain();

                        //Read the response from the pipe stream
                        var response = await streamWrapper.ReadMessageAsync(cancellationToken).ConfigureAwait(false);

                        pipeClientStream?.Close();
                        streamWrapper?.Close();

                        return JsonConvert.DeserializeObject<PipeServerResponse>(response);
                    }
                }
            }
            catch (TimeoutException)
            {
                // ConnectAsync throws TimeoutException when the server does not accept within
                // _connectTimeout. The error is reported with the friendly server name instead of
                // the raw exception message.
                return new PipeServerResponse()
                {
                    ErrorMessage = $"The '{_pipeServerFriendlyName}' server is not reachable.",
                    HasError = true,
                };
            }
            catch (Exception ex)
            {
                return new PipeServerResponse()
                {
                    ErrorMessage = ex.Message,
                    HasError = true
                };
            }
        }
    }
}
