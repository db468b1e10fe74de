/*
 * The host end of a local named pipe. It creates the server stream, waits for a client without
 * blocking, raises Connected when the client arrives, and then starts the inherited message
 * reader. Once connected, the host drives the other side through typed calls: load, setup and
 * cleanup of the extension and of each custom list. Each of these is sent as a request together
 * with its paired response class, alongside one-way commands and a host information message. Every
 * call takes a timeout in milliseconds, 30000 by default.
 */
using System;
using System.IO.Pipes;
using System.Runtime.Versioning;
using System.Threading.Tasks;

using static Obdenix.ExtensionKit.Hosting.Core.CustomListColumnsResponseMessage;
using Result = Obdenix.ExtensionKit.Result;
using Result_CustomListColumnCollection = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.CustomListColumnCollection>;
using Result_CustomListExecuteReturnContext = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.CustomListExecuteReturnContext>;
using Result_CustomListFunctionDefinitionCollection = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.CustomListFunctionDefinitionCollection>;
using Result_CustomListObjectElementCollection = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.CustomListObjectElementCollection>;
using Result_ExtensionData = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.Hosting.Core.ExtensionData>;
using Result_T = Obdenix.ExtensionKit.Result<object>;

#pragma warning disable CA1416

namespace Obdenix.ExtensionKit.Hosting.Core
{
    [SupportedOSPlatform("windows")]
    public class ExtensionPipeServer : ExtensionPipeBase<NamedPipeServerStream>
    {
        /// <summary>
        /// Raised on the thread that completes the connection wait, before the reader starts.
        /// </summary>
        public event EventHandler<EventArgs> Connected;

        /// <summary>
        /// The connection wait begins inside the constructor, so a client can connect as soon as
        /// this object exists. MaxAllowedServerInstances lets any number of server instances share
        /// the pipe name.
        /// </summary>
        public ExtensionPipeServer(ILoggingService log, string pipeName)
            : base(log, pipeName)
        {
            // Message mode keeps each written message as one unit on the pipe, so the reader gets
            // whole messages rather than partial byte runs. Only Windows has message mode; elsewhere
            // the pipe carries bytes and the length prefix alone frames each message.
            PipeStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, OperatingSystem.IsWindows() ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

            // connect (async)
            PipeStream.BeginWaitForConnection(OnConnected, null);
        }

        /// <summary>
        /// Raised on a pool thread when a client connects. If the wait failed or the pipe was
        /// closed first, it returns without raising Connected.
        /// </summary>
        protected virtual void OnConnected(IAsyncResult ar)
        {
            // Dispose clears PipeStream, so a wait ended by Dispose can find it null here.
            var stream = PipeStream;
            if (stream == null)
                return;

            try
            {
                stream.EndWaitForConnection(ar);
            }
            catch (Exception)
            {
                // No client connected (disposed, closed or cancelled; off Windows a SocketException),
                // and an exception here would end the host.
                return;
            }

            // Handlers run synchronously here, so the reader starts only after each of them
            // returns.
            Connected?.Invoke(this, EventArgs.Empty);

            // The reader is not awaited; the callback returns while reading continues in the
            // background.
            StartMessageReaderAsync();
        }

        /// <summary>
        /// Sends the process ID in a HostInformationMessage through the inherited SendMessageAsync;
        /// no reply class is named here.
        /// </summary>
        public Task<bool> SendHostInformationAsync(int hostProcessID, int timeoutInMilliseconds = 30000)
        {
            HostInformationMessage message = new HostInformationMessage(hostProcessID);

            return SendMessageAsync(message, timeoutInMilliseconds);
        }

        #region Command messages

        /// <summary>
        /// Each request method follows one pattern: build the request, then pass it to
        /// SendRequestAndWaitForResponseAsync with its paired response class and value type. A new
        /// call must name the response class whose Result type matches the value it returns.
        /// </summary>
        public Task<ExtensionData> LoadExtensionAsync(ExtensionLoadData loadData, int timeoutInMilliseconds = 30000)
        {
            LoadExtensionRequestMessage message = new LoadExtensionRequestMessage(loadData);

            return SendRequestAndWaitForResponseAsync<LoadExtensionResponseMessage, ExtensionData>(message, timeoutInMilliseconds);
        }

        /// <summary>
        /// Setup and cleanup requests carry only their request ID; the bool comes from the paired
        /// response class's Result&lt;bool&gt;.
        /// </summary>
        public Task<bool> SetupExtensionAsync(int timeoutInMilliseconds = 30000)
        {
            SetupExtensionRequestMessage message = new SetupExtensionRequestMessage();

            return SendRequestAndWaitForResponseAsync<SetupExtensionResponseMessage, bool>(message, timeoutInMilliseconds);
        }

        public Task<bool> CleanupExtensionAsync(int timeoutInMilliseconds = 30000)
        {
            CleanupExtensionRequestMessage message = new CleanupExtensionRequestMessage();

            return SendRequestAndWaitForResponseAsync<CleanupExtensionResponseMessage, bool>(message, timeoutInMilliseconds);
        }

        /// <summary>
        /// Unloading goes as a CommandMessage with no data rather than as a request, so no response
        /// class is involved.
        /// </summary>
        public Task<bool> UnloadExtensionAsync(int timeoutInMilliseconds = 30000)
        {
            return SendCommandAsync(CommandMessage.CommandID.UnloadExtension, timeoutInMilliseconds);
        }

        /// <summary>
        /// Names are joined with '|', so ["A", "B"] becomes "A|B", and a null array sends an empty
        /// string.
        /// </summary>
        public Task<bool> SetElementNamesAsync(string[] elementNames, int timeoutInMilliseconds = 30000)
        {
            return SendCommandAsync(CommandMessage.CommandID.SetElementNames,
                                    string.Join('|', elementNames ?? []),
                                    timeoutInMilliseconds);
        }
        #endregion

        #region Custom List Messages

        /// <summary>
        /// Custom list calls pass the list ID and its CustomListData. All of these request classes
        /// share CustomListDataRequestMessage, which is why the client log shows ListID and
        /// ListName for each of them.
        /// </summary>
        public Task<bool> SetupCustomListAsync(string customListID, CustomListData data, int timeoutInMilliseconds = 30000)
        {
            CustomListSetupRequestMessage message = new CustomListSetupRequestMessage(customListID, data);

            return SendRequestAndWaitForResponseAsync<CustomListSetupResponseMessage, bool>(message, timeoutInMilliseconds);
        }

        public Task<bool> CleanupCustomListAsync(string customListID, CustomListData data, int timeoutInMilliseconds = 30000)
        {
            CustomListCleanupRequestMessage message = new CustomListCleanupRequestMessage(customListID, data);

            return SendRequestAndWaitForResponseAsync<CustomListCleanupResponseMessage, bool>(message, timeoutInMilliseconds);
        }

        public Task<bool> CheckCustomListDataAsync(string customListID, CustomListData data, int timeoutInMilliseconds = 30000)
        {
            CustomListCheckDataRequestMessage message = new CustomListCheckDataRequestMessage(customListID, data);

            return SendRequestAndWaitForResponseAsync<CustomListCheckDataResponseMessage, bool>(message, timeoutInMilliseconds);
        }

        /// <summary>
        /// Columns, items and dynamic functions each return a collection type instead of bool,
        /// matching the TValue of their response classes.
        /// </summary>
        public Task<CustomListColumnCollection> GetCustomListColumnsAsync(string customListID, CustomListData data, int timeoutInMilliseconds = 30000)
        {
            CustomListColumnsRequestMessage message = new CustomListColumnsRequestMessage(customListID, data);

            return SendRequestAndWaitForResponseAsync<CustomListColumnsResponseMessage, CustomListColumnCollection>(message, timeoutInMilliseconds);
        }

        public Task<CustomListObjectElementCollection> GetCustomListItemsAsync(string customListID, CustomListData data, int timeoutInMilliseconds = 30000)
        {
            CustomListItemsRequestMessage message = new CustomListItemsRequestMessage(customListID, data);

            return SendRequestAndWaitForResponseAsync<CustomListItemsResponseMessage, CustomListObjectElementCollection>(message, timeoutInMilliseconds);
        }

        public Task<CustomListFunctionDefinitionCollection> GetCustomListDynamicFunctionsAsync(string customListID, CustomListData data, int timeoutInMilliseconds = 30000)
        {
            CustomListDynamicFunctionsRequestMessage message = new CustomListDynamicFunctionsRequestMessage(customListID, data);

            return SendRequestAndWaitForResponseAsync<CustomListDynamicFunctionsResponseMessage, CustomListFunctionDefinitionCollection>(message, timeoutInMilliseconds);
        }

        /// <summary>
        /// This is the only custom list call with an extra argument: the context travels in the
        /// request's key 3 field alongside the list ID and data.
        /// </summary>
        public Task<CustomListExecuteReturnContext> ExecuteCustomListFunctionAsync(string customListID, CustomListData data, CustomListExecuteParameterContext context, int timeoutInMilliseconds = 30000)
        {
            CustomListExecuteFunctionRequestMessage message = new CustomListExecuteFunctionRequestMessage(customListID, data, context);

            return SendRequestAndWaitForResponseAsync<CustomListExecuteFunctionResponseMessage, CustomListExecuteReturnContext>(message, timeoutInMilliseconds);
        }
        #endregion
    }
}
