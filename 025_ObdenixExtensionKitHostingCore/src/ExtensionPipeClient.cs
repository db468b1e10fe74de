/*
 * The client end of a local named pipe, opened by pipe name. It connects, starts the inherited
 * message reader, pushes custom list data one way, and logs every message sent or received.
 * ConnectAsync must complete before anything is sent, because the reader starts only after the
 * connection exists. The verboseLogging flag, fixed at construction, chooses between two log
 * styles: a full formatted dump per message or a single summary line.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using MessagePack;

using Result = Obdenix.ExtensionKit.Result;
using Result_T = Obdenix.ExtensionKit.Result<object>;

#pragma warning disable CA1416

namespace Obdenix.ExtensionKit.Hosting.Core
{
    [SupportedOSPlatform("windows")]
    public class ExtensionPipeClient : ExtensionPipeBase<NamedPipeClientStream>
    {
        /// <summary>
        /// The property is static, so one collection is shared by every client in the process.
        /// </summary>
        public static CustomListDefinitionCollection CustomListDefinitions { get; set; }

        protected bool VerboseLogging { get; set; }

        /// <summary>
        /// The stream is created here but not connected. The "." server name means the local
        /// machine, and asynchronous mode lets the inherited reader and writer use overlapped I/O.
        /// </summary>
        public ExtensionPipeClient(ILoggingService log, string pipeName, bool verboseLogging)
            : base(log, pipeName)
        {
            VerboseLogging = verboseLogging;

            PipeStream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        }

        /// <summary>
        /// The timeout is in milliseconds. If no server accepts in time,
        /// NamedPipeClientStream.ConnectAsync throws TimeoutException and the reader never starts.
        /// </summary>
        public async Task ConnectAsync(int timeout)
        {
            Log?.Verbose($"""
                        Connect with pipe '{PipeName}'.
                        """);

            await PipeStream.ConnectAsync(timeout);

            // The reader is started without await, so ConnectAsync returns once the connection
            // exists while reading continues in the background.
            StartMessageReaderAsync();
        }

        /// <summary>
        /// Wraps the list name and push info in a CustomListPushDataMessage and hands it to the
        /// inherited SendMessageAsync with the timeout, which is 30 seconds unless given.
        /// </summary>
        public Task<bool> PushCustomListDataAsync(string listName, CustomListDataServicePushInfo info, int timeoutInMilliseconds = 30000)
        {
            Log?.Verbose($"""
                        Push data to custom list with name '{listName}'.
                        """);

            CustomListPushDataMessage message = new CustomListPushDataMessage(listName, info);

            return SendMessageAsync(message, timeoutInMilliseconds);
        }

        protected override void WriteMessageToLog(PipeMessage message, bool received = false)
        {
            // Everything sits inside a catch-all, so a failure while formatting or writing the log
            // can never break sending or receiving the message.
            try
            {
                if (Log != null && message != null)
                {
                    // outgoing or incoming message
                    var direction = received ? " received" : " sent";

                    // verbose logging messages
                    if (VerboseLogging)
                    {
                        // Verbose mode logs the full multi-line dump with the direction as suffix,
                        // for example "CommandMessage received:" followed by the fields.
                        Log.Verbose(message.ToFormattedString(0, direction));
                    }

                    // normal logging
                    else
                    {
                        // The summary line starts with the class name and direction, for example
                        // "LogMessage received".
                        StringBuilder sb = new StringBuilder($"{message.GetType().Name}{direction}");

                        // Case order matters. The specific message classes come first, then the
                        // RequestMessage and ResponseMessage bases catch every request and
                        // response, with inner switches adding detail for a few subtypes.
                        switch (message)
                        {
                            case HostInformationMessage hostInformationMessage:
                                sb.Append($": HostProcessID={hostInformationMessage.ProcessID}");
                                break;

                            case CommandMessage commandMessage:
                                // This gives, for example, "CommandMessage received:
                                // ID=SetElementNames, Data=A|B".
                                sb.Append($": ID={CommandMessage.GetNameForID(commandMessage.ID)}, Data={commandMessage.Data}");
                                break;

                            case LogMessage logMessage:
                                sb.Append($": Level={logMessage.Level}, Text={logMessage.Text.Truncate(100, "…")}");
                                break;

                            case ErrorMessage errorMessage:
                                sb.Append($": TypeName={errorMessage.TypeName}, Data={errorMessage.Message}");
                                break;

                            // Null-conditional access prints an empty Action when Info is null;
                            // the doubled braces appear as literal braces in the output.
                            case CustomListPushDataMessage customListPushDataMessage:
                                {
                                    // info
                                    sb.Append($": ListName={customListPushDataMessage.ListName}, Info={{ Action={customListPushDataMessage.Info?.Action} }}");
                                    break;
                                }

                            // messages with request ID
                            case RequestMessage request:
                                {
                                    sb.Append($": ID={request.ID}");

                                    switch (message)
                                    {
                                        // request
                                        case LoadExtensionRequestMessage loadExtensionRequest:
                                            // Null-conditional access keeps a request with no Data
                                            // or no StartupInfo from throwing, leaving those
                                            // values empty.
                                            sb.Append($", Data={{ StartupInfo={{ ID={loadExtensionRequest.Data?.StartupInfo?.ID}, Class={loadExtensionRequest.Data?.StartupInfo?.Class} }} }}");
                                            break;

                                        // custom list request
                                        case CustomListDataRequestMessage customListDataRequest:
                                            // This yields, for example,
                                            // "CustomListItemsRequestMessage received: ID=4,
                                            // ListID=L1, Data={ ListName=Orders } ".
                                            sb.Append($", ListID={customListDataRequest.ListID}, Data={{ ListName={customListDataRequest.Data?.ListName} }} ");
                                            break;
                                    }

                                    break;
                                }

                            // messages with request ID
                            case ResponseMessage response:
                                {
                                    sb.Append($": RequestID={response.RequestID}");

                                    switch (message)
                                    {
                                        // result response
                                        case IResultResponseMessage resultResponse:
                                            // Errors take precedence over warnings. A null result
                                            // adds nothing, so the line ends at RequestID;
                                            // otherwise it reads, for example,
                                            // "LoadExtensionResponseMessage sent: RequestID=4,
                                            // Result=OK".
                                            var result = resultResponse.GetResult();

                                            if (result != null)
                                            {
                                                if (result.HasErrors())
                                                {
                                                    sb.Append($", Result=ERRORS");
                                                }
                                                else if (result.HasWarnings())
                                                {
                                                    sb.Append($", Result=WARNINGS");
                                                }
                                                else
                                                {
                                                    sb.Append($", Result=OK");
                                                }
                                            }
                                            break;
                                    }

                                    break;
                                }
                        }

                        string finalMessage = sb.ToString();

                        // The summary goes out at Info level, while the verbose dump above uses
                        // Verbose.
                        Log.Info(finalMessage);
                    }
                }
            }
            catch
            {
                // noop
            }
        }
    }
}
