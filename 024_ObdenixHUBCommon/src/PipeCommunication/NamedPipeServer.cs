/*
 * Named pipe server that answers each client through a callback. RunAsync creates a pipe instance
 * and waits for a client. It then hands the connected stream to a background task and loops at
 * once to open the next instance, so several clients can be served at the same time. Each
 * connection carries exactly one request and one response, framed by NamedPipeStreamWrapper, and
 * the stream is closed afterwards. On Windows the constructor builds the access rules that every
 * pipe instance is created with. HandleClientRequestCallbackAsync must be set for requests to get
 * a real answer.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Common.PipeCommunication
{
    public class NamedPipeServer
    {
        private readonly string _pipeName;
        private readonly string _pipeServerFriendlyName;
        private readonly PipeSecurity _pipeSecurity;

        public string PipeName => _pipeName;

        /// <summary>
        /// Called once per request on a background task, and it can run concurrently for several
        /// clients. Any exception it throws is logged and turned into an error response.
        /// </summary>
        public Func<PipeServerRequest, Task<PipeServerResponse>> HandleClientRequestCallbackAsync { get; set; }

        public NamedPipeServer(string pipeName, string pipeServerFriendlyName, Func<PipeServerRequest, Task<PipeServerResponse>> handleClientRequestCallbackAsync = null)
        {
            _pipeName = pipeName;
            _pipeServerFriendlyName = pipeServerFriendlyName;
            HandleClientRequestCallbackAsync = handleClientRequestCallbackAsync;

            // Windows accounts and pipe access rules exist only on Windows; elsewhere the pipe
            // keeps the platform's default access.
            if (!OperatingSystem.IsWindows())
            {
                return;
            }

            var authenticatedUsersAccount = (NTAccount)new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null).Translate(typeof(NTAccount));
            var networkAccount = (NTAccount)new SecurityIdentifier(WellKnownSidType.NetworkSid, null).Translate(typeof(NTAccount));
            var networkServiceAccount = (NTAccount)new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null).Translate(typeof(NTAccount));

            PipeSecurity pipeSecurity = new PipeSecurity();
            // Any authenticated user may read and write. Only the current process identity gets
            // full control, which includes creating further instances of the pipe.
            pipeSecurity.AddAccessRule(new PipeAccessRule(authenticatedUsersAccount, PipeAccessRights.ReadWrite | PipeAccessRights.Synchronize, AccessControlType.Allow));
            pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
            // The Deny rules for the network logon group and the network service account take effect
            // even though they are also authenticated, because Windows checks deny entries before allow entries.
            pipeSecurity.AddAccessRule(new PipeAccessRule(networkAccount, PipeAccessRights.FullControl, AccessControlType.Deny));
            pipeSecurity.AddAccessRule(new PipeAccessRule(networkServiceAccount, PipeAccessRights.FullControl, AccessControlType.Deny));
            _pipeSecurity = pipeSecurity;
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            // The token is checked only between connections. A cancellation during
            // WaitForConnectionAsync throws and is logged, and the loop then ends at this check.
            while (!cancellationToken.IsCancellationRequested)
            {
                NamedPipeServerStream serverStream = null;
                try
                {
                    // Byte transmission mode keeps no message boundaries, which is why every
                    // message carries a length prefix. MaxAllowedServerInstances lets a new
                    // instance be created while earlier ones are still serving clients.
                    serverStream = NamedPipeServerStreamFactory.New(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, _pipeSecurity, HandleInheritability.None);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while trying to create a new pipe server stream in the '{PipeName}' pipe server", _pipeServerFriendlyName);
                    if (serverStream != null)
                    {
                        serverStream.Close();
                        await serverStream.DisposeAsync();
                    }
                    // If a pipe instance cannot be created, the server stops and RunAsync returns
                    // without retrying.
                    break;
                }

                try
                {
                    await serverStream.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);
                    // This task is not awaited. The handler owns serverStream from here on and
                    // disposes it when done, which frees the loop to accept the next client.
                    _ = Task.Run(() => HandleNewConnectionAsync(serverStream, cancellationToken), cancellationToken);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error in the '{PipeName}' pipe server while waiting for a new client connection", _pipeServerFriendlyName);
                    // Only a stream that never reached a handler is disposed here.
                    if (serverStream != null)
                    {
                        serverStream.Close();
                        await serverStream.DisposeAsync();
                    }
                }
            }
        }

        private async Task HandleNewConnectionAsync(NamedPipeServerStream serverStream, CancellationToken cancellationToken)
        {
            try
            {
                // The response is created up front so that a callback exception still leaves an
                // object to fill with the error.
                PipeServerResponse response = new PipeServerResponse();

                using (NamedPipeStreamWrapper streamWrapper = new NamedPipeStreamWrapper(serverStream))
                {
                    //Read the bytes from the pipe stream and deserialize them to a PipeServerRequest object
                    string messageJson = await streamWrapper.ReadMessageAsync(cancellationToken);
                    var pipeServerRequest = JsonConvert.DeserializeObject<PipeServerRequest>(messageJson);

                    try
                    {
                        response = await HandleClientRequestCallbackAsync.Invoke(pipeServerRequest);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "The '{PipeName}' pipe server handlerError", _pipeServerFriendlyName);
                        response.HasError = true;
                        response.ErrorMessage = ex.Message;
                    }

                    // The response always echoes the request's MessageType, replacing any value
                    // the callback set.
                    response.MessageType = pipeServerRequest.MessageType;

                    //Serialize the PipeServerResponse object and write it in the pipe stream
                    await streamWrapper.WriteMessageAsync(JsonConvert.SerializeObject(response), cancellationToken);

                    //Wait for the client to read the bytes before disposing the pipe
                    streamWrapper.WaitForPipeDrain();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "The '{PipeName}' pipe server connection error", _pipeServerFriendlyName);
            }
            finally
            {
                // Every path ends here, so each connection is closed after serving exactly one
                // request.
                if (serverStream != null)
                {
                    serverStream.Close();
                    await serverStream.DisposeAsync();
                }
            }
        }
    }
}
