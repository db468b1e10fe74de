/*
 * Holds the live state of one box and keeps a monitoring connection to it on TCP port 40408. When
 * a tracked property actually changes, its setter sends a SignalR update, and entering the Working
 * state also raises the pool's box-started event. A 5 second timer drives the connection. It
 * resets when usage messages stop arriving, and while the box is Working it connects if there is
 * no socket or probes the existing one. ConnectToBoxSslAsync opens TLS, logs in, and then reads
 * JSON messages in a loop, retrying the login on rejection and turning usage samples into
 * BoxHardwareUsage figures.
 */
using Newtonsoft.Json;
using Obdenix.HUB.BoxConnection.Factories;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Common.SignalR;
using Obdenix.HUB.Common.SignalR.Abstraction;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.BoxConnection.Models;

public class BoxRuntime
{
    private readonly ISignalrBoxNotificationService _signalrBoxNotificationService;
    private TcpClient _tcpClient;
    /// <summary>
    /// Recent usage samples, trimmed to the last two after each message so throughput comes from
    /// the two most recent samples; Reset replaces it with an empty list.
    /// </summary>
    private List<UsagesMessage> _usages;

    /// <summary>
    /// When cancelled, the token's registration closes the current connection and the 10 second
    /// re-login delay ends early.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();

    private Connection _connection;
    private readonly System.Timers.Timer _boxesTimer;
    /// <summary>
    /// True while the TCP connect runs, so timer ticks in that window do not reset or start a
    /// second connection.
    /// </summary>
    private bool _starting;
    /// <summary>
    /// Time of the last processed usage sample; null after a reset, which turns off the 5 second
    /// staleness check until a sample arrives.
    /// </summary>
    private DateTime? _lastMessageReceive;
    private string _ipAddress;
    private Shared.Enum.EObdenixBoxState _state;
    private string _name;
    private string _username;
    private string _runtimeVersion;
    private bool _isHubAuthTrusted;
    private bool _isBoxUpdatingInProcess;
    private List<BoxUser> _users;
    private readonly IBoxesPermissionsAndTokensFactory _boxesPermissionsAndTokensFactory;

    public int BoxID { get; set; }
    public string DeviceId { get; set; }

    public string Name
    {
        get => _name;
        set
        {
            // Notifies only on a real change; the constructor's first assignment also notifies
            // unless the name is null, since the field starts null. The returned task is not
            // awaited, so the setter does not wait for delivery.
            if (_name != value)
            {
                // we only pass in the actual value to ‘object value’ but not send the whole object bc of circular references 
                _signalrBoxNotificationService.SendBoxUpdatedNotificationAsync(BoxID, value, BoxActionEnum.NameUpdate);
            }

            _name = value;
        }
    }

    public string RuntimeVersion
    {
        get => _runtimeVersion;
        set
        {
            if (_runtimeVersion != value)
            {
                // we only pass in the actual value to ‘object value’ but not send the whole object bc of circular references 
                _signalrBoxNotificationService.SendBoxUpdatedNotificationAsync(BoxID, value, BoxActionEnum.RuntimeVersionUpdate);
            }

            _runtimeVersion = value;
        }
    }

    public string Username { get; set; }
    public string Password { get; set; }

    public string IPAddress
    {
        get => _ipAddress;
        set
        {
            if (_ipAddress != value)
            {
                // we only pass in the actual value to ‘object value’ but not send the whole object bc of circular references 
                _signalrBoxNotificationService.SendBoxUpdatedNotificationAsync(BoxID, value, BoxActionEnum.IpAddressUpdate);
            }

            _ipAddress = value;
        }
    }

    public bool? ConnectionEncrypted { get; set; }
    public byte[] JwtPrivateKey { get; set; }

    public bool IsHubAuthTrusted
    {
        get => _isHubAuthTrusted;
        set
        {
            if (_isHubAuthTrusted != value)
            {
                // we only pass in the actual value to ‘object value’ but not send the whole object bc of circular references 
                _signalrBoxNotificationService.SendBoxUpdatedNotificationAsync(BoxID, value, BoxActionEnum.HubAuthTrustedUpdate);
            }

            _isHubAuthTrusted = value;
        }
    }

    public Shared.Enum.EObdenixBoxState State
    {
        get => _state;
        set
        {
            // Only a change notifies; moving into Working from any other state also raises the
            // pool's box-started event.
            if (_state != value)
            {
                // we only pass in the actual value to ‘object value’ but not send the whole object bc of circular references 
                _signalrBoxNotificationService.SendBoxUpdatedNotificationAsync(BoxID, value.ToString(), BoxActionEnum.StateUpdate);

                if (value == Shared.Enum.EObdenixBoxState.Working)
                {
                    ObdenixBoxesPool.RaiseBoxStarted(null, BoxID);
                }
            }

            _state = value;
            // Availability is logged on every assignment, including ones that leave the state
            // unchanged.
            ObdenixBoxesLogger.LogBoxAvailability(BoxID, _state);
        }
    }

    public DateTime? LastCallTime { get; set; }

    public bool IsBoxUpdatingInProcess
    {
        get => _isBoxUpdatingInProcess;
        set
        {
            if (_isBoxUpdatingInProcess != value)
            {
                // we only pass in the actual value to ‘object value’ but not send the whole object bc of circular references 
                _signalrBoxNotificationService.SendBoxUpdatedNotificationAsync(BoxID, value, BoxActionEnum.BoxUpdatingInProcessUpdate);
            }

            _isBoxUpdatingInProcess = value;
        }
    }

    public List<BoxUser> Users
    {
        get => _users;
        set
        {
            // Old and new lists are compared by their JSON text, so a new list with equal content
            // sends nothing. A difference asks clients to pull the boxes again instead of sending
            // the list.
            var oldUsersString = JsonConvert.SerializeObject(_users);
            var newUsersString = JsonConvert.SerializeObject(value);
            
            if (oldUsersString != newUsersString)
            {
                _signalrBoxNotificationService.SendPullBoxesNotificationAsync(BoxID);
            }

            _users = value;
        }
    }

    public bool IsBoxInfoUpdatingInProcess { get; set; }
    public bool IsBoxConnectionSecurityCheckingInProcess { get; set; }
    public bool IsBoxScreenshotUpdatingInProcess { get; set; }
    public bool IsBoxUsersAndRolesUpdatingInProcess { get; set; }
    public BoxHardwareUsage BoxHardwareUsage { get; set; }

    public BoxRuntime(
        ISignalrBoxNotificationService signalrBoxNotificationService,
        int boxID, string deviceId, string name, 
        string runtimeVersion, string username, string password, 
        string ipAddress, Shared.Enum.EObdenixBoxState state, 
        bool? connectionEncrypted, byte[] jwtPrivateKey, 
        bool isHubAuthTrusted, IBoxesPermissionsAndTokensFactory boxesPermissionsAndTokensFactory
        )
    {
        // Assigned before the property setters below, since those setters call it.
        _signalrBoxNotificationService = signalrBoxNotificationService;
        _boxesPermissionsAndTokensFactory = boxesPermissionsAndTokensFactory;
        // BoxID is set before the notifying setters so their messages carry this box's ID.
        BoxID = boxID;
        DeviceId = deviceId;
        Name = name;
        RuntimeVersion = runtimeVersion;
        Username = username;
        Password = password;
        IPAddress = ipAddress;
        State = state;
        ConnectionEncrypted = connectionEncrypted;
        JwtPrivateKey = jwtPrivateKey;
        IsHubAuthTrusted = isHubAuthTrusted;
        // Ticks every 5000 ms with AutoReset on; enabling it here starts monitoring as soon as the
        // object exists.
        _boxesTimer = new(5000);
        _boxesTimer.Elapsed += boxesTimer_OnTimedEvent;
        _boxesTimer.AutoReset = true;
        _boxesTimer.Enabled = true;
    }

    /// <summary>
    /// Async void timer handler; the outer catch swallows every exception, so a failing tick never
    /// escapes onto the timer thread.
    /// </summary>
    private async void boxesTimer_OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
    {
        if (_starting)
        {
            return;
        }

        try
        {
            if (_lastMessageReceive != null)
            {
                // E.g. a last sample at 12:00:00 and a tick at 12:00:05 gives 5 seconds, so the
                // connection is reset. The next tick then reconnects, because _tcpClient is null.
                if (DateTime.Now.Subtract(_lastMessageReceive.Value).TotalSeconds >= 5)
                {
                    Reset();
                    return;
                }
            }
            // Only Working boxes are connected or probed; other states leave any existing socket
            // untouched.
            if (State != Shared.Enum.EObdenixBoxState.Working)
            {
                return;
            }
            if (_tcpClient == null)
            {
                Start();
                return;
            }
            if (!_tcpClient.Connected)
            {
                Start();
                return;
            }
            // A zero-byte non-blocking send probes the socket, and a failed probe makes Connected
            // false so a later tick calls Start. The original blocking mode is restored in
            // finally.
            bool blockingState = _tcpClient.Client.Blocking;
            try
            {
                byte[] tmp = new byte[1];
                _tcpClient.Client.Blocking = false;
                _tcpClient.Client.Send(tmp, 0, SocketFlags.None);
            }
            catch (SocketException ex)
            {
                Log.Error(ex, ex.Message);
            }
            finally
            {
                _tcpClient.Client.Blocking = blockingState;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Closes the client, ignoring close errors, and clears the usage history and hardware figures
    /// so old numbers are not kept after a disconnect.
    /// </summary>
    private void Reset()
    {
        if (_tcpClient != null)
        {
            try { _tcpClient.Close(); } catch { }
        }
        BoxHardwareUsage = null;
        _lastMessageReceive = null;
        _usages = new List<UsagesMessage>();
        _tcpClient = null;
    }

    /// <summary>
    /// Resets, then connects on a thread-pool task that is not awaited; the timer keeps running
    /// meanwhile.
    /// </summary>
    private void Start()
    {
        Reset();
        Task.Run(ConnectToBoxSslAsync);
    }

    private static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
        System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        return true;
    }

    private async Task ConnectToBoxSslAsync()
    {
        _starting = true;
        try
        {
            // The TcpClient constructor connects synchronously. On failure _tcpClient stays null
            // and the next Working tick retries through Start.
            _tcpClient = new TcpClient(IPAddress, 40408);
        }
        catch (Exception e)
        {
            Log.Error(e, e.Message);
            _starting = false;
            return;
        }

        _starting = false;

        var cancellationToken = _cancellationTokenSource.Token;
        var registration = cancellationToken.Register(
            () =>
            {
                _connection.Close();
                return;
            });
        try
        {
            var sslConnectionCreated = false;
            SslStream sslStream = null;
            while (!sslConnectionCreated)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    sslStream = new SslStream(
                        _tcpClient.GetStream(),
                        false,
                        ValidateServerCertificate,
                        null);
                    try
                    {
                        sslConnectionCreated = true;
                        await sslStream.AuthenticateAsClientAsync(string.Empty);
                    }
                    catch (AuthenticationException e)
                    {
                        Console.WriteLine("Exception: {0}", e.Message);
                        if (e.InnerException != null) Console.WriteLine("Inner exception: {0}", e.InnerException.Message);

                        Console.WriteLine("Authentication failed - closing the connection.");
                        Log.Error(e, e.Message);

                        continue;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                }
            }

            // Continues only if the socket is still connected after the TLS step; otherwise the
            // method ends and the timer reconnects later.
            if (_tcpClient.Connected)
            {
                _connection = new Connection(_tcpClient, sslStream);

                await Authenticate();

                // Null-conditional because Reset on the timer thread can set _tcpClient to null
                // while this loop runs, which ends the loop.
                while (_tcpClient?.Connected == true)
                {
                    string message = await _connection.ReadAsync();
                    if (message != null)
                    {
                        // Parsed once as the base type to read MessageType, then again as the
                        // concrete type; messages of any other type are ignored.
                        var baseMessage = UsagesBaseMessage.FromJson<UsagesBaseMessage>(message);
                        if (baseMessage.MessageType == UsagesMessageType.Authentication)
                        {
                            var authSuccess = UsagesBaseMessage.FromJson<AuthenticationMessage>(message).IsAuthenticated;
                            if (!authSuccess)
                            {
                                // A rejected login waits 10 seconds, or less if cancelled, then
                                // sends the same credentials or a fresh token again.
                                await Task.Delay(10000, cancellationToken);
                                await Authenticate();
                            }
                        }
                        else if (baseMessage.MessageType == UsagesMessageType.Usage)
                        {
                            UsageOperation(message);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, e.Message);
        }
        finally
        {
            // Detaches the close callback from the shared token once this connection attempt is
            // over.
            await registration.DisposeAsync();
        }
    }

    /// <summary>
    /// Sends the login request over _connection, so it must run after the connection is created. A
    /// trusted hub sends an access token from the factory, built from JwtPrivateKey and BoxID;
    /// otherwise it sends the stored user name and password.
    /// </summary>
    private async Task Authenticate()
    {
        var authenticationMessage = new AuthenticationRequestMessage();
        if (this.IsHubAuthTrusted)
        {
            var (accessToken, _) =
                await _boxesPermissionsAndTokensFactory.GetAccessTokenWithPermissionsAsync(JwtPrivateKey, BoxID, null, true);
            authenticationMessage.AccessToken = accessToken;
        }
        else
        {
            authenticationMessage.UserName = Username;
            authenticationMessage.Password = Password;
        }

        await _connection.WriteAsync(authenticationMessage.ToJson());
    }

    /// <summary>
    /// Stores the sample and, when there is a previous one, sums per-interface byte differences
    /// into kilobits. An interface whose description contains "wireless" in any case counts as
    /// WiFi, and all others count as internet. Example: BytesSent going from 1,000,000 to 1,125,000
    /// gives 125,000 × 0.008 = 1000. The first sample after a reset, or a change in the number of
    /// interfaces, gives zeros.
    /// </summary>
    private void UsageOperation(String message)
    {
        try
        {
            UsagesMessage usagesMessage = UsagesBaseMessage.FromJson<UsagesMessage>(message);
            _usages.Add(usagesMessage);

            (double internetSend, double internetReceive, double wiFiSend, double wiFiReceive) = (0, 0, 0, 0);
            if (_usages.Count > 1)
            {
                UsagesMessage last = _usages.Last();
                UsagesMessage beforeLast = _usages[_usages.Count - 2];
                // Interfaces are matched by list position, so the lists must be the same length
                // for the differences to line up.
                if (last.EthernetUsages.Count == beforeLast.EthernetUsages.Count)
                {
                    for (int i = 0; i < last.EthernetUsages.Count; i++)
                    {
                        if (last.EthernetUsages[i].Description.ToLower().Contains("wireless"))
                        {
                            wiFiSend += (last.EthernetUsages[i].BytesSent - beforeLast.EthernetUsages[i].BytesSent) * 0.008;
                            wiFiReceive += (last.EthernetUsages[i].BytesReceived - beforeLast.EthernetUsages[i].BytesReceived) * 0.008;
                        }
                        else
                        {
                            internetSend += (last.EthernetUsages[i].BytesSent - beforeLast.EthernetUsages[i].BytesSent) * 0.008;
                            internetReceive += (last.EthernetUsages[i].BytesReceived - beforeLast.EthernetUsages[i].BytesReceived) * 0.008;
                        }
                    }
                }
            }

            // Keeps two samples, enough for the next difference.
            _usages = _usages.TakeLast(2).ToList();
            // Refreshing this stops the timer from resetting the connection; a sample that throws
            // before this line does not count as received.
            _lastMessageReceive = DateTime.Now;
            
            // Created lazily because Reset sets it to null.
            BoxHardwareUsage ??= new BoxHardwareUsage();
            BoxHardwareUsage.UsedCpuInPercent = usagesMessage.UsedCpuInPercent;
            BoxHardwareUsage.UsageRetrievedTime = DateTime.Now;
            BoxHardwareUsage.SendKbpsInternet = internetSend;
            BoxHardwareUsage.ReceivedKbpsInternet = internetReceive;
            BoxHardwareUsage.SendKbpsWiFi = wiFiSend;
            BoxHardwareUsage.ReceivedKbpsWiFi = wiFiReceive;
            BoxHardwareUsage.UsedRamMemoryInMb = usagesMessage.UsedRamMemoryInMb;
            BoxHardwareUsage.TotalRamMemoryInMb = usagesMessage.TotalRamMemoryInMb;
        }
        catch
        {
            // ignored
        }
    }
}
