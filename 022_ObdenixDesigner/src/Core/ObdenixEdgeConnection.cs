/*
 * Manages one session with an edge device, either over a line-based TCP stream or through a
 * message broker topic, and turns what it receives into data events. ConnectAsync picks the
 * transport from the device's main connection type, ConnectTcpAsync performs a credential
 * handshake, and Run starts a background reader that hands off to a per-type loop which parses
 * JSON lines and raises NewEdgeData. Broker messages arrive at OnCloudTopicMessageReceived, are
 * checked against a locally stored signing certificate, and are replayed one by one under a
 * semaphore. Every change to ConnectionState goes through OnConnectionStateChanged, which on
 * Disconnected tears down the stream objects and makes a fresh cancellation source so the same
 * instance can connect again.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.AzureServiceBus;
using Obdenix.Common.Core;
using Obdenix.Common.Core.DataClients.ObdenixEdge;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.Core.Events;
using Obdenix.Common.Core.DataClients;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.Administration.ManageEdgeViews;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Connection to a Obdenix Eegde, providing methods to connect, disconnect and getting updates about the connection state and new data.
    /// </summary>
    public class ObdenixEdgeConnection : IDisposable
    {

        /// <summary>
        /// Event raised when new data was received.
        /// </summary>
        public event EventHandler<NewEdgeDataEventArgs> NewEdgeData;
        /// <summary>
        /// Event raised when the connection state changes.
        /// </summary>
        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        /// <summary>
        /// Reset to false on each successful TCP handshake; the Edge1 read loop uses it to raise
        /// the first parsed object even when its Changes list is empty, then sets it to true.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// Set only at the end of Dispose(true); it makes a second Dispose a no-op and keeps
        /// OnConnectionStateChanged from creating a new cancellation source after disposal.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Created in the constructor, but set to null on a connect timeout and on every
        /// Disconnected event, which is why ConnectTcpAsync recreates it when it is null.
        /// </summary>
        private TcpClient _client;
        /// <summary>
        /// The writer and reader both wrap the same network stream; they exist only between a
        /// successful TCP connect and the next Disconnected event.
        /// </summary>
        private StreamWriter _writer;
        private StreamReader _reader;
        /// <summary>
        /// Cancels the TCP connect and the read loops; Close cancels it, and
        /// OnConnectionStateChanged replaces it after a disconnect unless the instance is disposed.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Falls back to a fixed port number only when no device is set.
        /// </summary>
        private int Port => _device?.Port ?? 40406;
        private string Address => _device?.Identifier;
        /// <summary>
        /// Decides which read loop HandleConnection runs and whether the TCP handshake sends an
        /// identity object.
        /// </summary>
        private ObdenixEdgeType EdgeType => _device?.EdgeType ?? ObdenixEdgeType.Unknown;

        private readonly ObdenixEdgeDevice _device;

        /// <summary>
        /// Count of one, so the replay of one cloud message finishes before the next message's
        /// entries are raised, even though each message is handled by its own async void call.
        /// </summary>
        private SemaphoreSlim _cloudMessageHandlingSemaphore;

        /// <summary>
        /// Loaded in ConnectCloudAsync; while it is null every cloud message fails the signature
        /// check and is dropped.
        /// </summary>
        private X509Certificate2 _cloudDataSigningCertificate = null;

        /// <summary>
        /// Gets the connection state.
        /// </summary>
        public ConnectionState ConnectionState { get; private set; } = ConnectionState.Disconnected;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixEdgeConnection"/> class.
        /// </summary>
        /// <param name="device">Obdenix Edge device.</param>
        public ObdenixEdgeConnection(ObdenixEdgeDevice device)
        {
            // The TCP client and cancellation source exist from construction, so ConnectAsync can
            // use _cts.Token straight away on a fresh instance.
            _initialized = false;
            _disposed = false;
            _client = new TcpClient();
            _cts = new CancellationTokenSource();
            _cloudMessageHandlingSemaphore = new SemaphoreSlim(1, 1);
            _device = device;
        }

        /// <summary>
        /// Connects to the Edge.
        /// </summary>
        /// <returns>Returns whether the connection was successful.</returns>
        public async Task<bool> ConnectAsync(ObdenixHubInfo hubInfo, bool throwInvalidCert, CancellationToken? nullableCt = null)
        {
            // Links the caller's token to _cts only for the duration of this call; the finally
            // block disposes the registration so a later cancel of that token no longer affects
            // this instance.
            CancellationTokenRegistration? cancelRegistration = null;
            try
            {
                if (nullableCt != null)
                {
                    CancellationToken ct = (CancellationToken)nullableCt;
                    cancelRegistration = ct.Register(() =>
                    {
                        _cts?.Cancel();
                    });
                }

                // Connecting is raised before any attempt; OnConnectionStateChanged fills in the
                // previous state.
                OnConnectionStateChanged(new ConnectionStateChangedEventArgs { NewConnectionState = ConnectionState.Connecting });
                bool connected = false;
                // A Tcp device tries a direct connection and falls back to the cloud, an Http
                // device only connects directly, an AzureServiceBus device only uses the cloud,
                // and any other type leaves connected false and ends in Disconnected.
                if (_device.MainConnectionType == ObdenixDeviceConnectionTypes.Tcp)
                {
                    // Timeouts, socket errors and cancellation inside ConnectTcpAsync are
                    // swallowed so the cloud fallback can run; rejected credentials are rethrown
                    // and skip the fallback, after ConnectTcpAsync has already raised
                    // Disconnected.
                    try
                    {
                        // try direct connection first
                        connected = await ConnectTcpAsync(_cts.Token).ConfigureAwait(false);
                    }
                    catch (IoTDeviceUnauthorizedException)
                    {
                        // invalid credentials, throw
                        throw;
                    }
                    catch (Exception)
                    {
                        // ignore connection errors
                    }

                    if (!connected)
                    {
                        // A cancellation of the caller's token during the TCP attempt reports
                        // Disconnected and throws OperationCanceledException instead of falling
                        // back to the cloud.
                        if (nullableCt?.IsCancellationRequested == true)
                        {
                            OnConnectionStateChanged(new ConnectionStateChangedEventArgs { NewConnectionState = ConnectionState.Disconnected, EdgeId = _device.EdgeId, Port = _device.Port });
                            ((CancellationToken)nullableCt).ThrowIfCancellationRequested();
                        }

                        // if no connection could be made via TCP, we try to connect via Cloud
                        connected = await ConnectCloudAsync(hubInfo, throwInvalidCert).ConfigureAwait(false);
                    }
                }
                else if (_device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
                {
                    connected = await ConnectTcpAsync(_cts.Token).ConfigureAwait(false);
                }
                else if (_device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
                {
                    connected = await ConnectCloudAsync(hubInfo, throwInvalidCert).ConfigureAwait(false);
                }

                // On false this Disconnected event also closes the streams through
                // OnConnectionStateChanged, so a failed attempt leaves no half-open reader or
                // writer.
                OnConnectionStateChanged(new ConnectionStateChangedEventArgs { NewConnectionState = connected ? ConnectionState.Connected : ConnectionState.Disconnected, EdgeId = _device.EdgeId, Port = _device.Port });

                return connected;
            }
            finally
            {
                cancelRegistration?.Dispose();
            }
        }

        /// <summary>
        /// Waits up to five seconds for the socket, sends a base64 "username:password" line and
        /// expects "Authorized"; an EdgeAdc device must then accept an identity object with
        /// "start". It returns true only on those paths and otherwise raises Disconnected and
        /// throws, so it never returns false.
        /// </summary>
        private async Task<bool> ConnectTcpAsync(CancellationToken cancellationToken)
        {
            if (_client == null)
            {
                _client = new TcpClient();
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Closing the client on cancellation makes a pending connect give up; the registration
            // only covers the connect step, not the handshake below.
            using (cancellationToken.Register(() => { _client.Close(); }))
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    IAsyncResult result = _client.BeginConnect(Address, Port, null, null);

                    // The wait result is not used; whether the connect worked is judged by
                    // _client.Connected below, so a socket still connecting after 5000 ms counts
                    // as a timeout.
                    result.AsyncWaitHandle.WaitOne(5 * 1000, true);

                    // The connection to the PB Edge will now be opened.
                    // Note that EndConenct() has an unpredictable duration so the closing of the connection can be extended and cannot be calculated in advance.
                    if (_client.Connected)
                    {
                        // EndConnect completes the pending asynchronous connect and surfaces any
                        // error it recorded.
                        _client.EndConnect(result);
                    }
                    else
                    {
                        // The client is closed and dropped, so the next attempt creates a new one.
                        _client.Close();
                        // A closed TcpClient cannot connect again, so the field is cleared and the
                        // next ConnectTcpAsync call builds a new one.
                        _client = null;
                        throw new MessageException(ResourcesHelper.GetValue("ObdenixEdgeConnection_ObdenixEdge_0_DidNotRespondInRequiredTime", $"{Address}:{Port}"));
                    }
                }
                catch (NullReferenceException) when (cancellationToken.IsCancellationRequested)
                {
                    // Throw if cancellation was requested
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            // Get a stream object for reading and writing
            _writer = new StreamWriter(_client.GetStream());
            // The writer does not flush by itself, so WriteDataAsync and SetPort flush after every
            // line.
            _reader = new StreamReader(_client.GetStream());

            // Write client credentials to PB Edge
            await WriteDataAsync(CryptoHelper.StringToBase64(_device.Username + ":" + _device.Password)).ConfigureAwait(false);

            // The reply is compared ignoring case, so "authorized" is accepted too. If the stream
            // ends first, ReadLine gives null and the Equals call throws, which ConnectAsync
            // swallows for a Tcp device.
            bool authorized = _reader.ReadLine().Equals("Authorized", StringComparison.InvariantCultureIgnoreCase);
            if (authorized)
            {
                if (EdgeType == ObdenixEdgeType.EdgeAdc)
                {
                    // The identity object is serialised on one line and base64 encoded as UTF-8,
                    // so it travels as a single text line like the credentials.
                    string deviceType = CryptoHelper.StringToBase64Utf8(new JObject
                    {
                        {"Type", 1},
                        {"ObdenixId", System.Environment.MachineName},
                        {"Hostname", Dns.GetHostName()}
                    }.ToString(Formatting.None));
                    await WriteDataAsync(deviceType).ConfigureAwait(false);
                    string response = _reader.ReadLine();
                    // Only "start" completes the EdgeAdc handshake; any other reply falls through
                    // with authorized still true and ends in the version MessageException below.
                    if (response.Equals("start", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A new session starts uninitialised so the Edge1 loop raises its first
                        // object regardless of changes.
                        _initialized = false;
                        return true;
                    }
                }
                else
                {
                    _initialized = false;
                    return true;
                }
            }

            // Send an event stating disconnect of the device.
            OnConnectionStateChanged(
                new ConnectionStateChangedEventArgs { NewConnectionState = ConnectionState.Disconnected, EdgeId = _device.EdgeId, Port = _device.Port });

            // Rejected credentials give the unauthorized exception, which ConnectAsync lets
            // through; an authorized session that did not finish the handshake gives a
            // MessageException instead.
            if (!authorized)
            {
                throw new IoTDeviceUnauthorizedException(ResourcesHelper.GetValue("_General_TheObdenixBoxCredentialsAreNotValidOrYouAreNotAuthorizedTo"));
            }

            throw new Common.Exceptions.MessageException(ResourcesHelper.GetValue("ObdenixEdgeConnection_ConnectionToPBEdgeCouldNotBeEstablishedPleaseEnsureMatchingVersions"));
        }

        /// <summary>
        /// Loads the signing certificate for this edge and starts the topic subscription with the
        /// two handlers. The catch-all turns every failure, including the two exceptions thrown
        /// here, into false, so throwInvalidCert only decides whether a missing or invalid
        /// certificate prevents connecting.
        /// </summary>
        private async Task<bool> ConnectCloudAsync(ObdenixHubInfo hubInfo, bool throwInvalidCert)
        {
            try
            {
                this._cloudDataSigningCertificate = AppdataHelper.LoadObdenixEdgeDataCertificate(_device.EdgeId);

                if (throwInvalidCert && this._cloudDataSigningCertificate == null)
                {
                    throw new InvalidOperationException(ResourcesHelper.GetValue("ObdenixEdgeConnection_CloudDataSigningCertificateMissing"));
                }

                if (throwInvalidCert && !EdgeHelper.ValidateEdgeDataSigningCertificate(this._cloudDataSigningCertificate))
                {
                    throw new InvalidOperationException(ResourcesHelper.GetValue("ObdenixEdgeconnection_PbEdgeCloudDataSigningCertificateNotValid"));
                }

                // The same handler methods are passed to StopTopicServerForDeviceAsync in
                // DisconnectCloudAsync when the subscription is stopped.
                await MessageBrokerService.StartTopicServerAsync(_device, hubInfo, OnCloudTopicMessageReceived, OnCloudExceptionEncountered, false).ConfigureAwait(false);

                return true;
            }
            catch
            {
                // ignore connection errors
            }

            return false;
        }

        /// <summary>
        /// Expects a JSON object with a "content" token and a base64 "signature" over it, verified
        /// as RSA PKCS#1 with SHA-256. Anything that throws, such as a missing signature or
        /// content, is logged by the outer catch and the whole message is dropped.
        /// </summary>
        private async void OnCloudTopicMessageReceived(object sender, TopicMessageReceivedEventArgs args)
        {
            try
            {
                if (args.MessageData is not JObject data)
                {
                    return;
                }

                var content = data.GetValue("content");
                // A missing signature makes Value return null and the base64 conversion throw,
                // which ends in the outer catch.
                var sig = Convert.FromBase64String(data.Value<string>("signature"));

                // The content is reserialised in compact form, so the signature must have been
                // made over that exact form; extra whitespace or another property order on the
                // sender side fails verification.
                var serializedContent = content.ToString(Formatting.None);
                byte[] contentBytes = UTF8Encoding.UTF8.GetBytes(serializedContent);
                // A missing certificate or an empty signature rejects the message without
                // attempting verification.
                if (_cloudDataSigningCertificate is null || sig.Length == 0 || !_cloudDataSigningCertificate.GetRSAPublicKey().VerifyData(contentBytes, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                {
                    Log.Warning(ResourcesHelper.GetValue("ObdenixEdgeConnection_CouldNotVerifyPbEdgeDataSignature"));
                    return;
                }

                List<ObdenixEdgeAdcData> dataList = new List<ObdenixEdgeAdcData>();
                // An object gives one entry and an array one entry per element; any other content
                // token leaves the list empty, so nothing is raised.
                if (content is JObject contentObject)
                {
                    //BeginInvoke in UI-Thread is not necessary here anymore because its done in EdgeManager.OnNewEdgeData
                    dataList.Add(ParsePbEdgeAdcDataFromJson(contentObject));
                }
                else if (content is JArray contentArray)
                {
                    // Each array element is either a JSON object or a JValue. A JValue holds either
                    // a JSON string, which is parsed, or an object. A null value gives a null JObject.
                    foreach (JToken token in contentArray.Children())
                    {
                        JObject o;
                        // A nested array is neither an object nor a value, so element is null and
                        // the access below throws, dropping the whole message.
                        JValue element = token as JValue;

                        if (token is JObject tokenObject)
                        {
                            o = tokenObject;
                        }
                        else if (element.Value is string str)
                        {
                            o = JObject.Parse(str);
                        }
                        else
                        {
                            if (element.Value is JObject jv)
                            {
                                o = jv;
                            }
                            else
                            {
                                // A null object passed to ParsePbEdgeAdcDataFromJson throws there,
                                // so a null array element drops the whole message.
                                o = element.Value == null ? null : JObject.FromObject(element.Value);
                            }
                        }
                        dataList.Add(ParsePbEdgeAdcDataFromJson(o));
                    }
                }

                // Sorting happens only when every entry carries a timestamp; for timestamps 30,
                // 10, 20 the entries are raised as 10, 20, 30, while a single missing timestamp
                // keeps the received order.
                if (!dataList.Any(dd => !dd.Timestamp.HasValue))
                {
                    dataList = dataList.OrderBy(dd => dd.Timestamp).ToList();
                }

                try
                {
                    // The semaphore is held for all entries of this message, so another message's
                    // entries wait until these are raised.
                    await this._cloudMessageHandlingSemaphore.WaitAsync().ConfigureAwait(false);

                    foreach (var dataEntry in dataList)
                    {
                        // With the 50 ms pause below, a message of 20 entries holds the semaphore
                        // for about one second.
                        OnNewEdgeData(new NewEdgeDataEventArgs(dataEntry));

                        // we do not allow messages to queue up (otherwise we willl run out of memory in the end)
                        // semaphore above ensures data is processed in the right order
                        // transient delay is used to avoid too fast frequency updates
                        await Task.Delay(TimeSpan.FromMilliseconds(50));
                    }
                }
                finally
                {
                    // Released in finally so a throwing event handler cannot block all later cloud
                    // messages.
                    this._cloudMessageHandlingSemaphore.Release();
                }
            }
            catch (Exception ex)
            {
                // If there is any exception, we log it and dont proceed. Maybe the certificates are not matching.
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Raising Disconnected runs Close(false) through OnConnectionStateChanged, which also
        /// stops the topic subscription.
        /// </summary>
        private async void OnCloudExceptionEncountered(object sender, ExceptionEventArgs args)
        {
            LogHelper.Error(args.Exception);

            // when an error is encountered during ServiceBus communication we should emit an event to signal connection state disconnected
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs { NewConnectionState = ConnectionState.Disconnected, EdgeId = _device.EdgeId, Port = _device.Port });
        }
        /// <summary>
        /// Stops this device's topic subscription that ConnectCloudAsync started.
        /// </summary>
        private async Task DisconnectCloudAsync()
        {
            await MessageBrokerService.StopTopicServerForDeviceAsync(_device, OnCloudTopicMessageReceived, OnCloudExceptionEncountered).ConfigureAwait(false);
        }

        /// <summary>
        /// Closes the connection to the Edge.
        /// </summary>
        public void Close()
        {
            // The public close also disposes the instance, so it cannot connect again afterwards.
            Close(true);
        }

        /// <summary>
        /// Stops the cloud subscription, cancels the token that the read loops watch, then closes
        /// the reader, writer and socket. OnConnectionStateChanged calls this with dispose false,
        /// which keeps the instance usable for a new ConnectAsync.
        /// </summary>
        private void Close(bool dispose = true)
        {
            DisconnectCloudAsync();
            _cts?.Cancel();
            _reader?.Close();
            _writer?.Close();
            _client?.Close();
            if (dispose)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Handles the connection to the Edge. Waits for new data.
        /// </summary>
        public void Run()
        {
            try
            {
                // Service bus devices deliver data through OnCloudTopicMessageReceived, so no read
                // loop is started.
                if (_device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
                {
                    // via service bus will be message based an not a continuos connection
                    return;
                }

                // The token is taken before the task starts, so the loop keeps watching this
                // source even after a disconnect replaces _cts.
                var cancellationToken = _cts.Token;
                // Run returns at once; the catch below only covers starting the task, so errors
                // from HandleConnection stay inside the task.
                Task.Run(() =>
                {
                    {
                        // Connected is raised on the worker thread before reading, and
                        // Disconnected after the loop ends, which tears down the streams.
                        OnConnectionStateChanged(new ConnectionStateChangedEventArgs { NewConnectionState = ConnectionState.Connected, EdgeId = _device.EdgeId, Port = _device.Port });
                        HandleConnection(cancellationToken);
                        OnConnectionStateChanged(new ConnectionStateChangedEventArgs { NewConnectionState = ConnectionState.Disconnected, EdgeId = _device.EdgeId, Port = _device.Port });
                    }
                }, cancellationToken);
            }
            catch (Exception e)
            {
                LogHelper.Error(ResourcesHelper.GetValue("ObdenixEdgeConnection_AnUnexpectedErrorOccuredWhileReadingObdenixEdgeData_0_", e.Message));
            }
        }

        private void HandleConnection(CancellationToken cancellationToken)
        {
            // The EdgeType picks the line format; only Edge1 and EdgeAdc have a read loop.
            switch (EdgeType)
            {
                case ObdenixEdgeType.Edge1:
                    HandleConnectionEdge1(cancellationToken);
                    break;
                case ObdenixEdgeType.EdgeAdc:
                    HandleConnectionEdgeAdc(cancellationToken);
                    break;
                default:
                    string obdenixEdgeTypeName = "Unknown";
                    try
                    {
                        obdenixEdgeTypeName = Enum.GetName(typeof(ObdenixEdgeType), EdgeType);
                    }
                    catch { }
                    throw new NotSupportedException(ResourcesHelper.GetValue("ObdenixEdgeConnection_DataForTheObdenixEdgeType_0_CannotBeProcessed", obdenixEdgeTypeName));
            }
        }

        /// <summary>
        /// Reads one JSON object per line until cancellation, end of stream or a read error.
        /// </summary>
        private void HandleConnectionEdgeAdc(CancellationToken cancellationToken)
        {
            if (_client == null) throw new NullReferenceException();

            try
            {
                // A read that gets nothing for 15 seconds throws IOException and ends the loop, so
                // the device must send at least a keep-alive within that time to stay connected.
                _client.ReceiveTimeout = (int)TimeSpan.FromSeconds(15).TotalMilliseconds;

                string line = string.Empty;

                while (!cancellationToken.IsCancellationRequested && _client.Connected)
                {
                    try
                    {
                        // Get the line from the stream
                        line = _reader.ReadLine()?.TrimEnd('\n');

                        // Null means the remote side closed the stream.
                        if (line == null)
                        {
                            break;
                        }

                        if (string.IsNullOrEmpty(line) && _client.Connected)
                        {
                            continue;
                        }

                        // Keep-alive lines are consumed here; every other line is treated as a
                        // JSON object.
                        if (!HandleProtocolCommands(line))
                        {
                            try
                            {
                                JObject data;
                                try
                                {
                                    data = JObject.Parse(line);
                                }
                                catch (Exception e)
                                {
                                    LogHelper.Warning(ResourcesHelper.GetValue("ObdenixEdgeConnection_ReceivedObdenixEdgeDataCouldNotBeParsedAsJson_0_", e.Message));
                                    // An unparsable line is logged and skipped without ending the
                                    // loop.
                                    continue;
                                }

                                // Errors from the parser or from NewEdgeData handlers are
                                // swallowed by the surrounding catch and the next line is read.
                                var eventData = ParsePbEdgeAdcDataFromJson(data);

                                OnNewEdgeData(new NewEdgeDataEventArgs(eventData));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (IOException)
                    {
                        break;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ResourcesHelper.GetValue("ObdenixEdgeConnection_AnUnexpectedErrorOccuredWhileReadingObdenixEdgeData_0_", ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ResourcesHelper.GetValue("ObdenixEdgeConnection_AnUnexpectedErrorOccuredWhileReadingObdenixEdgeData_0_", ex.Message));
            }
        }

        private ObdenixEdgeAdcData ParsePbEdgeAdcDataFromJson(JObject json)
        {
            // The timestamp is null when the key is absent. Each property named Port1 to Port4
            // with an object value fills slots 0 to 3; missing voltage gives -1, missing value
            // null, missing changed false. For
            // {"Timestamp":5,"Port2":{"voltage":3.3,"changed":true}} the timestamp is 5 and slot 1
            // holds voltage 3.3, no value and changed true, while the other slots keep what the
            // constructor put there.
            var data = new ObdenixEdgeAdcData(json.ContainsKey("Timestamp") ? new int?(json.Value<int>("Timestamp")) : null);

            foreach (JProperty prop in json.Children<JProperty>())
            {
                if (prop.Value is JObject jport)
                {
                    bool changed = jport.ContainsKey("changed") && jport.Value<bool>("changed");
                    double? value = jport.ContainsKey("value") ? jport.Value<double?>("value") : null;
                    double voltage = jport.ContainsKey("voltage") ? jport.Value<double>("voltage") : -1;

                    switch (prop.Name)
                    {
                        case "Port1":
                            data.PortData[0] = new ObdenixEdgePortData(voltage, value, changed);
                            break;
                        case "Port2":
                            data.PortData[1] = new ObdenixEdgePortData(voltage, value, changed);
                            break;
                        case "Port3":
                            data.PortData[2] = new ObdenixEdgePortData(voltage, value, changed);
                            break;
                        case "Port4":
                            data.PortData[3] = new ObdenixEdgePortData(voltage, value, changed);
                            break;
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Sets the voltage for a port.
        /// </summary>
        /// <param name="port">Eumeration of the port to write to.</param>
        /// <param name="value">Whether to activate the port line.</param>
        public async Task SetPort(DataPort port, bool value)
        {
            var lineNumber = (int)port + 1;
            if (lineNumber < 1 || lineNumber > 4)
            {
                LogHelper.Error(ResourcesHelper.GetValue("ObdenixEdgeConnection_CannotSetPortNumber_0_PortsAreNumberBetween1And4", lineNumber));
                return;
            }
            var json = new JObject();
            json.Add($"VCC{lineNumber}", value);
            // The line goes straight to the TCP writer rather than through WriteDataAsync, so it
            // needs an open TCP connection and write errors reach the caller.
            await _writer.WriteLineAsync(json.ToString(Formatting.None)).ConfigureAwait(false);
            await _writer.FlushAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true when the line was a protocol command and has been consumed.
        /// </summary>
        private bool HandleProtocolCommands(object command)
        {
            if (command is string commandString)
            {
                if (commandString == "\u0010") // TCP Keep alive
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A line may start with a protocol prefix and hold several JSON objects; they are cut out
        /// one by one and raised when their Changes list is not empty.
        /// </summary>
        private void HandleConnectionEdge1(CancellationToken cancellationToken)
        {
            if (_client == null) throw new NullReferenceException();

            try
            {
                // A read with no data for five seconds throws IOException and ends the loop.
                _client.ReceiveTimeout = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;
                // While there are no cancellation tokens
                string line = string.Empty;

                while (!cancellationToken.IsCancellationRequested && _client.Connected)
                {
                    try
                    {
                        // Get the line from the stream
                        line = _reader.ReadLine();

                        if (line == null)
                        {
                            break;
                        }

                        if (string.IsNullOrEmpty(line) && _client.Connected)
                        {
                            continue;
                        }

                        // While the line is not empty
                        while (!string.IsNullOrEmpty(line) && line.Contains("{"))
                        {
                            // For devices that might start with a protocol byte, remove it
                            int jsonStart = line.IndexOf("{", StringComparison.InvariantCulture);
                            // Everything before the first brace is dropped, so x{"A":1} becomes
                            // {"A":1}.
                            line = line.Substring(jsonStart);

                            // Since the Edge may send multiple statements within the same line, we hava to crunch the first one
                            // We search for an "}", the first {Axis:..} usually has 47 chars

                            // Set the startpoint as the second "{"
                            int indexOfPossibleEnd = IndexOfOccurance(line, "}", 3);
                            // Find the }
                            string data = line.Substring(0, indexOfPossibleEnd + 1);

                            // The candidate ends at the third closing brace: for
                            // {"A":{"x":1},"B":{"y":2}} that is the last character, so the whole
                            // object is taken. With only one closing brace the search wraps and
                            // returns that brace, so a flat object is also taken whole.
                            JObject test;

                            try
                            {
                                // If the candidate is not valid JSON the inner loop stops and the
                                // rest of the line is discarded.
                                test = JObject.Parse(data);
                            }
                            catch
                            {
                                break;
                            }

                            //Remove everything until now and the "}" and continue
                            if (line.Length > indexOfPossibleEnd + 1)
                            {
                                // The remainder is scanned again, starting at its next opening
                                // brace.
                                line = line.Substring(indexOfPossibleEnd + 1);
                            }
                            else
                            {
                                line = string.Empty;
                            }

                            // Deserialise the completed line back to a ObdenixEdgeData
                            List<string> data2 = IsNewData(test);

                            // Raised when the object lists changes, and always for the first
                            // object after connecting.
                            if (data2.Any() || !_initialized)
                            {
                                _initialized = true;

                                //BeginInvoke in UI-Thread is not necessary here anymore because its done in EdgeManager.OnNewEdgeData

                                OnNewEdgeData(new NewEdgeDataEventArgs(test, data2));
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // Raised on a read timeout or a closed socket; ending the loop leads to
                        // the Disconnected event in Run.
                        break;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ResourcesHelper.GetValue("ObdenixEdgeConnection_AnUnexpectedErrorOccuredWhileReadingObdenixEdgeData_0_", ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ResourcesHelper.GetValue("ObdenixEdgeConnection_AnUnexpectedErrorOccuredWhileReadingObdenixEdgeData_0_", ex.Message));
            }
        }

        /// <summary>
        /// Asynchronously writes data to the Edge.
        /// </summary>
        /// <param name="data">Data to write.</param>
        public async Task WriteDataAsync(string data)
        {
            try
            {
                // Service bus devices publish to their topic; all others write one flushed line to
                // the TCP stream.
                if (_device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
                {
                    // when connection is via service bus, we publish to the topic
                    await MessageBrokerService.SendToTopicAsync(this._device, data, _cts.Token).ConfigureAwait(false);
                }
                else
                {
                    // With no open stream the exception lands in the general catch below, so the
                    // caller sees a Disconnected event rather than an exception.
                    if (_writer == null) throw new NullReferenceException(ResourcesHelper.GetValue("ObdenixEdgeConnection_CannotWriteDataToObdenixEdge_") + "\r\n_writer is null");
                    await _writer.WriteLineAsync(data).ConfigureAwait(false);
                    await _writer.FlushAsync().ConfigureAwait(false);
                }
            }
            // Ignore invalid strings to convert to a byte array - caused by wrong input in the json test connector
            catch (ArgumentException ex)
            {
                // ArgumentException and its subclasses are only logged and the connection state is
                // left alone.
                LogHelper.Error(ex);
            }
            catch (Exception)
            {
                // When theres an exception in WriteDataAsync, we can assume that the connnection isn't working anymore, so we start disconnecting the client and trying to reconnect
                OnConnectionStateChanged(
                    new ConnectionStateChangedEventArgs
                        { NewConnectionState = ConnectionState.Disconnected, EdgeId = _device.EdgeId, Port = _device.Port });
            }
        }

        /// <summary>
        /// Plays an Edge sound.
        /// </summary>
        /// <param name="sound">Predefined sound from <see cref="EdgeSoundEfxEnum"/>.</param>
        /// <param name="volume">Volume. Range 0 to 100.</param>
        public async Task PlaySoundAsync(EdgeSoundEfxEnum sound, int volume = 100)
        {
            // The anonymous object gives the property names sound and volume; the volume is sent
            // as passed.
            var data = JObject.FromObject(new { sound, volume });
            // Removing CRLF turns the indented JSON into one line, indentation spaces included,
            // since the stream protocol is line based.
            await WriteDataAsync(data.ToString().Replace("\r\n", string.Empty)).ConfigureAwait(false);
        }

        /// <summary>
        /// Raises the NewEdgeData event with the provided and change event arguments.
        /// </summary>
        protected virtual void OnNewEdgeData(NewEdgeDataEventArgs args) => NewEdgeData?.Invoke(this, args);

        /// <summary>
        /// Handlers see the old value in ConnectionState and the previous state in
        /// OldConnectionState, because the property is updated only after they run. On Disconnected
        /// the connection is closed without disposing and the fields are cleared; this runs each
        /// time, so the repeated Disconnected events raised during a failed connect repeat the
        /// teardown.
        /// </summary>
        protected virtual void OnConnectionStateChanged(ConnectionStateChangedEventArgs args)
        {
            args.OldConnectionState = this.ConnectionState;
            this.ConnectionStateChanged?.Invoke(this, args);

            this.ConnectionState = args.NewConnectionState;

            if (args.NewConnectionState == ConnectionState.Disconnected)
            {
                this.Close(false);
                if (!_disposed)
                {
                    // A fresh source gives the next ConnectAsync and Run an uncancelled token.
                    _cts = new CancellationTokenSource();
                }
                _client = null;
                _reader = null;
                _writer = null;
            }
        }

        /// <summary>
        /// Standard dispose pattern; the Close method ends here too.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // A second call or a call with disposing false does nothing.
            if (!disposing || _disposed)
            {
                return;
            }

            if (_cts != null)
            {
                try
                {
                    // Cancel runs registered callbacks, which may throw, so errors are ignored to
                    // let the rest of the cleanup finish.
                    _cts?.Cancel();
                }
                catch { }
                _cts?.Dispose();
                _cts = null;
            }
            if (_reader != null)
            {
                _reader.Dispose();
                _reader = null;
            }
            if (_writer != null)
            {
                _writer.Dispose();
                _writer = null;
            }
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
            _disposed = true;
        }

        #region Utils

        /// <summary>
        /// Returns the index of the given occurrence of value; a count of zero or less gives 0.
        /// </summary>
        private int IndexOfOccurance(string line, string value, int occurances)
        {
            if (occurances <= 0)
            {
                return 0;
            }

            return IndexOfOccurance(line, 0, value, occurances);
        }

        private int IndexOfOccurance(string line, int startIndex, string value, int occurances)
        {
            if (occurances <= 1)
            {
                return line.IndexOf(value, startIndex);
            }

            // Each step searches just past the previous hit; a miss returns -1, so the next search
            // starts again at index 0.
            return IndexOfOccurance(line, line.IndexOf(value, startIndex) + 1, value, occurances - 1);
        }
        #endregion

        /// <summary>
        /// Gets the names of the Edge data changed from a data JSON object.
        /// </summary>
        /// <param name="newData">Data JSON object.</param>
        /// <returns>List of added data fields.</returns>
        private List<string> IsNewData(JObject newData)
        {
            // Returns the names listed under "Changes". A missing key gives an empty list and a
            // warning; a Changes value that cannot be converted gives a fixed list of all fields,
            // so the object is still raised.
            try
            {
                var results = new List<string>();

                if (newData == null)
                {
                    return results;
                }

                if (newData.TryGetValue("Changes", out var changesToken))
                {
                    results = changesToken.ToObject<List<string>>();
                }
                else
                {
                    LogHelper.Warning(ResourcesHelper.GetValue("ObdenixEdgeConnection_KeyNamedChangesCouldNotBeFoundPleaseUpdate"));
                }

                return results;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                //Return all data as assemble all
                return new List<string> { "IN0", "IN1", "IN2", "IN3", "OUT0", "OUT1", "OUT2", "OUT3", "Text" };
            }
        }
    }
}
