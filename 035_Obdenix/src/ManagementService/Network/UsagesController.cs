/*
 * Runs two TLS-protected TCP services on the local machine. One streams CPU, RAM and per-interface
 * network byte counts to authenticated clients about once a second; the other streams the last
 * minute of log entries every three seconds. StartServerAsync loads a host certificate, creates
 * performance counters, opens both listeners and launches background loops that accept clients,
 * send data and, after a minute, run health checks. HandleNewConnectionAsync adds a client to the
 * shared list that a sender loop reads only after a successful authentication request. The shared
 * lists are guarded by locking the list itself, and one cancellation source stops the loops when
 * Dispose runs.
 */
using Obdenix.Common.Logging;
using Obdenix.Common.Network;
using Obdenix.Common.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.ManagementService.Core;

namespace Obdenix.ManagementService.Network
{
    public sealed class UsagesController : IDisposable
    {
        private readonly ControllerModel _controllers;
        private readonly CancellationTokenSource _cancellationTokenSource = new();
        /// <summary>
        /// Authenticated clients of the usages listener. HandleNewConnectionAsync adds and removes
        /// entries and StartSendingUsagesAsync takes snapshots, all under a lock on this list.
        /// </summary>
        private readonly List<Connection> _usagesConnections = new();
        /// <summary>
        /// Authenticated clients of the logs listener, handled the same way as the usages list but
        /// read by StartSendingLogsAsync.
        /// </summary>
        private readonly List<Connection> _logsConnections = new();
        /// <summary>
        /// Interfaces that are up and have at least one gateway. SetNetworkInterfaces rebuilds this
        /// list about every ten seconds, and GetEthernetUsagesAsync copies it under the same lock
        /// before reading statistics.
        /// </summary>
        private readonly List<NetworkInterface> _networkInterfaces = new();

        private TcpListener _tcpUsagesServer;
        private TcpListener _tcpLogsServer;
        private PerformanceCounter _memoryPerformanceCounter;
        private PerformanceCounter _cpuPerformanceCounter;
        private Timer _timerUpdateNtworkInterfaces;
        /// <summary>
        /// Computed once at start and used to turn the counter's available megabytes into used
        /// megabytes.
        /// </summary>
        private long _totalRamMemoryInMb;
        private X509Certificate _serverCertificate;
        private bool _isDisposed;
        /// <summary>
        /// Set only when the listener's first Start succeeded. The health check restarts a listener
        /// only when its flag is true, so a listener that never started is not retried.
        /// </summary>
        private bool _usagesServerStarted;
        private bool _logsServerStarted;

        public UsagesController(ControllerModel controllers)
        {
            _controllers = controllers;
        }

        /// <summary>
        /// Returns without opening any listener if no certificate is found or the counters cannot
        /// be created. A failure of one listener does not stop the other from starting. The loops
        /// run without being awaited, so the method completes once the listeners are started.
        /// </summary>
        public async Task StartServerAsync()
        {
            if (!await SetCertificateAsync().ConfigureAwait(false))
                return;

            try
            {
                _memoryPerformanceCounter = new("Memory", "Available MBytes");
                _cpuPerformanceCounter = new("Processor", "% Processor Time", "_Total");
                // Bytes are divided down to megabytes, for example 17179869184 / 1024 / 1024 =
                // 16384 MB.
                _totalRamMemoryInMb = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1024 / 1024;
                SetNetworkInterfaces();
            }
            catch (Exception exc)
            {
                await Log.Error("Can't get a necessary data for the device performance info. Error: " + exc.ToString()).ConfigureAwait(false);
                return;
            }

            // Due in ten seconds with a period of zero, so the timer fires once.
            // UpdateNtworkInterfaces re-arms it after each refresh.
            _timerUpdateNtworkInterfaces = new(UpdateNtworkInterfaces, null, TimeSpan.FromSeconds(10), TimeSpan.Zero);

            // The addresses appear only in the start log message, so an empty or failed lookup
            // produces no more than a warning or an error entry.
            List<IPAddress> ipAddresses = null;
            try
            {
                ipAddresses = await GetIpAddressesAsync().ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                await Log.Error(exc.ToString()).ConfigureAwait(false);
            }

            if (ipAddresses == null || !ipAddresses.Any())
                await Log.Warning("The device IP Address can't be found.").ConfigureAwait(false);

            _usagesServerStarted = false;
            _logsServerStarted = false;

            try
            {
                // TcpListener.Create listens on the given port on all local addresses rather than
                // on one interface.
                _tcpUsagesServer = TcpListener.Create(40408);
                _tcpUsagesServer.Start();
                await Log.Info("The device performance monitoring service has started: IP - " + string.Join(", ", ipAddresses)).ConfigureAwait(false);
                _usagesServerStarted = true;
            }
            catch (Exception exc)
            {
                await Log.Error("The device performance monitoring service has not been started: - Error: " + exc.ToString()).ConfigureAwait(false);
            }

            try
            {
                _tcpLogsServer = TcpListener.Create(40409);
                _tcpLogsServer.Start();
                _logsServerStarted = true;
            }
            catch (Exception exc)
            {
                await Log.Error("The device logs TCP Server has not been started: - Error: " + exc.ToString()).ConfigureAwait(false);
            }

            // A service gets its accept loop and its sender loop only when its listener started.
            if (_usagesServerStarted)
            {
                _ = StartWaitingConnectionsAsync(_tcpUsagesServer, TcpServerType.Usages);
                _ = StartSendingUsagesAsync();
            }

            if (_logsServerStarted)
            {
                _ = StartWaitingConnectionsAsync(_tcpLogsServer, TcpServerType.Logs);
                _ = StartSendingLogsAsync();
            }

            // Health checks begin one minute after start and then repeat every minute until
            // cancellation is requested.
            _ = Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromMinutes(1)).ConfigureAwait(false);
                _ = HealthCheckAndRestartAsync();
            });
        }

        /// <summary>
        /// lastLoggedErrors is keyed by exception type name plus message, so a failure that repeats
        /// is logged only once while the loop runs, and the list is never cleared.
        /// </summary>
        private async Task HealthCheckAndRestartAsync()
        {
            List<string> lastLoggedErrors = new();
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    // Prüfen, ob der Listener noch läuft
                    if (_tcpUsagesServer == null || !_tcpUsagesServer.Server.IsBound)
                    {
                        if (_usagesServerStarted)
                        {
                            await Log.Warning("TCP Usages Listener is not bound or inactive. Restarting...").ConfigureAwait(false);
                            // The new listener instance is passed to a fresh accept loop, because
                            // each accept loop keeps using the listener it was given.
                            RestartTcpListener(ref _tcpUsagesServer, 40408);
                            _ = StartWaitingConnectionsAsync(_tcpUsagesServer, TcpServerType.Usages);
                        }
                    }

                    if (_tcpLogsServer == null || !_tcpLogsServer.Server.IsBound)
                    {
                        if (_logsServerStarted)
                        {
                            await Log.Warning("TCP Logs Listener is not bound or inactive. Restarting...").ConfigureAwait(false);
                            RestartTcpListener(ref _tcpLogsServer, 40409);
                            _ = StartWaitingConnectionsAsync(_tcpLogsServer, TcpServerType.Logs);
                        }
                    }
                }
                catch (Exception exc)
                {
                    string currentError = exc.GetType().Name + ": " + exc.Message;
                    if (!lastLoggedErrors.Contains(currentError))
                    {
                        await Log.Error("Health check failed: " + exc.Message).ConfigureAwait(false);
                        lastLoggedErrors.Add(currentError);
                    }
                }

                // Prüfintervall (z. B. 1 Minute)
                await Task.Delay(TimeSpan.FromMinutes(1));
            }
        }


        /// <summary>
        /// Stops the old listener and ignores any error from that. It then replaces the caller's
        /// field through ref with a newly created and started listener on the same port. A failure
        /// to start propagates to the health check's catch block.
        /// </summary>
        private void RestartTcpListener(ref TcpListener tcpListener, int port)
        {
            try
            {
                tcpListener?.Stop();
            }
            catch { /* Ebenfalls ignorieren */ }

            tcpListener = TcpListener.Create(port);
            tcpListener.Start();
        }


        /// <summary>
        /// Looks in the LocalMachine personal store for a certificate whose subject is "CN=" plus
        /// the host name and whose validity period contains the current local time, and takes the
        /// first match. Logs and returns false when no certificate matches or the store cannot be
        /// opened, which makes StartServerAsync stop.
        /// </summary>
        private async Task<bool> SetCertificateAsync()
        {
            try
            {
                using (X509Store store = new(StoreName.My, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadOnly);
                    string subjectName = "CN=" + Dns.GetHostName();
                    DateTime date = DateTime.Now;

                    // The subject test is an exact string comparison, so a certificate whose
                    // subject carries further fields after the CN is not selected.
                    _serverCertificate = (from c in store.Certificates.OfType<X509Certificate2>()
                                          where c.Subject == subjectName && c.NotBefore <= date && c.NotAfter >= date
                                          select c)
                                            .FirstOrDefault() ?? throw new Exception("A certificate for the TCP server has not been found.");
                }
            }
            catch (Exception exc)
            {
                await Log.Error(exc.ToString()).ConfigureAwait(false);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Each accepted client goes to its own task, so accepting continues at once. An accept
        /// error is logged and the loop retries immediately, with no delay.
        /// </summary>
        private async Task StartWaitingConnectionsAsync(TcpListener tcpListener, TcpServerType tcpServerType)
        {
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    TcpClient tcpClient = await tcpListener.AcceptTcpClientAsync().ConfigureAwait(false);
                    _ = Task.Run(() => { _ = HandleNewConnectionAsync(tcpClient, tcpServerType); }, _cancellationTokenSource.Token);
                }
                catch (Exception exc)
                {
                    await Log.Error(exc.ToString()).ConfigureAwait(false);
                }
            }
        }


        /// <summary>
        /// Performs the TLS handshake, then reads messages until the connection closes. The first
        /// successful AuthenticationRequest marks the connection authenticated and adds it to the
        /// list for its server type; other messages are read and ignored. On any exit, the finally
        /// block removes the connection from that list and closes it.
        /// </summary>
        private async Task HandleNewConnectionAsync(TcpClient tcpClient, TcpServerType tcpServerType)
        {
            Connection connection = null;
            try
            {
                if (_serverCertificate != null)
                {
                    SslStream sslStream = null;
                    // A 10-second receive timeout bounds the handshake, so a client that connects
                    // but never completes TLS does not hold this task forever.
                    tcpClient.ReceiveTimeout = 10000;

                    try
                    {
                        sslStream = new((tcpClient.GetStream()), false);
                        // The server does not require a client certificate, accepts only TLS 1.2
                        // and enables certificate revocation checking.
                        sslStream.AuthenticateAsServer(_serverCertificate, false, SslProtocols.Tls12, true);
                    }
                    catch (Exception exc)
                    {
                        await Log.Error(exc.ToString()).ConfigureAwait(false);
                        sslStream?.Dispose();
                        tcpClient?.Dispose();
                        return;
                    }

                    if (!sslStream.IsAuthenticated)
                    {
                        await Log.Info("Client.IpPort + " + tcpClient.Client.RemoteEndPoint?.ToString() + " not SSL / TLS authenticated, disconnecting").ConfigureAwait(false);
                        sslStream?.Dispose();
                        tcpClient?.Dispose();
                        return;
                    }

                    // A value of 0 means no timeout, so an authenticated client that stays idle is
                    // not dropped by the socket.
                    tcpClient.ReceiveTimeout = 0;
                    connection = new(tcpClient, sslStream);
                    // The stream now belongs to the Connection. Clearing the local variable means
                    // only the Connection closes the stream from here on.
                    sslStream = null;
                }
                else
                {
                    connection = new(tcpClient, null);
                }

                bool authentication = false;
                while (connection.IsConnected)
                {
                    string jsonMessage = await connection.ReadAsync().ConfigureAwait(false);

                    // A null read is treated as the end of the stream and closes the connection.
                    // Because jsonMessage stays null, this iteration skips parsing.
                    if (jsonMessage == null)
                        connection.Close();

                    UsagesBaseMessage usagesMessage = null;
                    if (jsonMessage != null)
                        usagesMessage = UsagesBaseMessage.FromJson<UsagesBaseMessage>(jsonMessage);

                    // The message is parsed twice: first as the base type to read MessageType,
                    // then as the concrete request. Authentication requests that arrive after
                    // success are ignored.
                    if (usagesMessage != null && usagesMessage.MessageType == UsagesMessageType.AuthenticationRequest && !connection.IsAuthenticated)
                    {
                        var authenticationMessage = UsagesBaseMessage.FromJson<AuthenticationRequestMessage>(jsonMessage);

                        try
                        {
                            // An exception here leaves authentication false, so the client gets a
                            // negative response instead of being dropped without one.
                            authentication = await Program.ManagementServer.AuthenticateAsync(authenticationMessage.UserName, authenticationMessage.Password, authenticationMessage.AccessToken);
                        }
                        catch (Exception exc)
                        {
                            await Log.Error(exc.ToString()).ConfigureAwait(false);
                        }

                        var response = new AuthenticationResponseMessage();
                        response.IsAuthenticated = authentication;
                        await connection.WriteAsync(response.ToJson()).ConfigureAwait(false);

                        if (authentication)
                        {
                            connection.IsAuthenticated = true;
                            // The connection is added only while it is still connected, and the
                            // Contains check keeps it from being listed twice.
                            if (connection.IsConnected)
                            {
                                switch (tcpServerType)
                                {
                                    case TcpServerType.Logs:
                                        lock (_logsConnections)
                                        {
                                            if (!_logsConnections.Contains(connection))
                                                _logsConnections.Add(connection);
                                        }
                                        break;

                                    case TcpServerType.Usages:
                                        lock (_usagesConnections)
                                        {
                                            if (!_usagesConnections.Contains(connection))
                                                _usagesConnections.Add(connection);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                var socketException = exc.InnerException as SocketException;
                // Logs the exception unless its inner exception is a SocketException with
                // ErrorCode 10054. Only that one case is silent; exceptions with no inner
                // SocketException are logged.
                if (socketException is not (not null and { ErrorCode: 10054 }))
                    await Log.Error(exc.ToString()).ConfigureAwait(false);
            }
            finally
            {
                try
                {
                    // Removing a connection that was never added, or a null one, just returns
                    // false, so this cleanup is harmless for clients that failed before
                    // authenticating.
                    switch (tcpServerType)
                    {
                        case TcpServerType.Logs:
                            lock (_logsConnections)
                            {
                                _logsConnections.Remove(connection);
                            }
                            break;

                        case TcpServerType.Usages:
                            lock (_usagesConnections)
                            {
                                _usagesConnections.Remove(connection);
                            }
                            break;
                    }

                    connection?.Close();
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Each cycle snapshots the connected clients under the lock and waits 500 ms if there are
        /// none. Otherwise it takes one sample, writes the same JSON to every client and waits 500
        /// ms. Because GetUsagesAsync has its own 500 ms delay, a cycle takes at least about one
        /// second. A failed write to one client is ignored, and removing that client is left to its
        /// handler task.
        /// </summary>
        private async Task StartSendingUsagesAsync()
        {
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    List<Connection> connectedConnections;
                    lock (_usagesConnections)
                    {
                        connectedConnections = _usagesConnections.Where(c => c.IsConnected).ToList();
                    }

                    if (connectedConnections.Count == 0)
                    {
                        await Task.Delay(500, _cancellationTokenSource.Token).ConfigureAwait(false);
                        continue;
                    }

                    UsagesMessage usagesMessage = null;
                    try
                    {
                        usagesMessage = await GetUsagesAsync().ConfigureAwait(false);
                    }
                    catch (Exception exc)
                    {
                        // A failed sample skips both the sending and the wait, so the next cycle
                        // starts at once.
                        await Log.Error(exc.ToString()).ConfigureAwait(false);
                        continue;
                    }

                    foreach (Connection connection in connectedConnections)
                    {
                        try
                        {
                            await connection.WriteAsync(usagesMessage.ToJson()).ConfigureAwait(false);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    await Task.Delay(500, _cancellationTokenSource.Token).ConfigureAwait(false);
                    usagesMessage = null;
                }
                catch (Exception exc)
                {
                    // Any exception that reaches this point is logged and ends the loop for good.
                    // This includes the OperationCanceledException that the delays throw once the
                    // token is cancelled.
                    await Log.Error(exc.ToString()).ConfigureAwait(false);
                    break;
                }
            }
        }


        /// <summary>
        /// Works like the usages loop, but sends the log entries of the last minute every 3
        /// seconds. With a 60-second window and a 3-second interval, each entry is sent in about 20
        /// messages in a row.
        /// </summary>
        private async Task StartSendingLogsAsync()
        {
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    List<Connection> connectedConnections;
                    lock (_logsConnections)
                    {
                        connectedConnections = _logsConnections.Where(c => c.IsConnected).ToList();
                    }

                    if (connectedConnections.Count == 0)
                    {
                        await Task.Delay(500, _cancellationTokenSource.Token).ConfigureAwait(false);
                        continue;
                    }

                    var logMessage = new LogMessage();

                    try
                    {
                        // Log Text einlesen
                        logMessage.Logs = await Log.GetLogEntriesAsync(LogPeriod.LastMinute, null).ConfigureAwait(false);
                    }
                    catch (Exception exc)
                    {
                        await Log.Error(exc.ToString()).ConfigureAwait(false);
                        continue;
                    }

                    foreach (Connection connection in connectedConnections)
                    {
                        try
                        {
                            await connection.WriteAsync(logMessage.ToJson()).ConfigureAwait(false);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    await Task.Delay(3000, _cancellationTokenSource.Token).ConfigureAwait(false);
                }
                catch (Exception exc)
                {
                    await Log.Error(exc.ToString()).ConfigureAwait(false);
                    break;
                }
            }
        }


        private async Task<UsagesMessage> GetUsagesAsync()
        {
            UsagesMessage usagesMessage = new();

            //Das nächste Value nach dem 500 Milliseconds hat einen korrekteren Wert.
            _cpuPerformanceCounter.NextValue();
            await Task.Delay(500, _cancellationTokenSource.Token).ConfigureAwait(false);

            float cpuUsageInPercent = _cpuPerformanceCounter.NextValue();
            float availableMemoryInMb = _memoryPerformanceCounter.NextValue();
            // Used memory is the total minus the counter's available value, for example 16384 −
            // 10240 = 6144 MB.
            float usedMemoryInMb = _totalRamMemoryInMb - availableMemoryInMb;
            List<EthernetUsage> ethernetUsages = await GetEthernetUsagesAsync().ConfigureAwait(false);

            usagesMessage.EthernetUsages.AddRange(ethernetUsages);
            usagesMessage.UsedCpuInPercent = cpuUsageInPercent;
            usagesMessage.UsedRamMemoryInMb = usedMemoryInMb;
            usagesMessage.TotalRamMemoryInMb = _totalRamMemoryInMb;
            // The timestamp is local time, not UTC.
            usagesMessage.UsageRetrievedTime = DateTime.Now;

            return usagesMessage;
        }


        /// <summary>
        /// Runs on the thread pool and copies the interface list under its lock, so a timer refresh
        /// can rebuild the list during reading. The values are cumulative IPv4 byte totals reported
        /// by each interface, not rates per interval. Sent and received come from two separate
        /// GetIPv4Statistics calls.
        /// </summary>
        private async Task<List<EthernetUsage>> GetEthernetUsagesAsync()
        {
            return await Task.Run(() =>
            {
                var ethernetUsages = new List<EthernetUsage>();

                List<NetworkInterface> networkInterfaces = null;
                lock (_networkInterfaces)
                {
                    networkInterfaces = new();
                    networkInterfaces.AddRange(_networkInterfaces);
                }

                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    long bytesSent = networkInterface.GetIPv4Statistics().BytesSent;
                    long bytesReceived = networkInterface.GetIPv4Statistics().BytesReceived;

                    ethernetUsages.Add(new EthernetUsage()
                    {
                        BytesReceived = bytesReceived,
                        BytesSent = bytesSent,
                        Description = networkInterface.Description
                    });
                }

                return ethernetUsages;
            }, _cancellationTokenSource.Token).ConfigureAwait(false);
        }


        /// <summary>
        /// Collects the non-loopback unicast addresses, both IPv4 and IPv6, of interfaces that are
        /// up. The interfaces are ordered by the numeric value of NetworkInterfaceType.
        /// </summary>
        private Task<List<IPAddress>> GetIpAddressesAsync()
        {
            List<IPAddress> result = new();

            return Task.Run(() =>
            {
                IEnumerable<NetworkInterface> interfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(c => c.OperationalStatus == OperationalStatus.Up)
                .OrderBy(c => c.NetworkInterfaceType)
                .ToList();

                foreach (NetworkInterface networkInterface in interfaces)
                {
                    foreach (var uniCastIpAddressInformation in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (IPAddress.IsLoopback(uniCastIpAddressInformation.Address))
                            continue;

                        result.Add(uniCastIpAddressInformation.Address);
                    }
                }

                return result;
            });
        }


        /// <summary>
        /// Stops the timer before refreshing and re-arms it for one more shot ten seconds later, so
        /// refreshes never overlap. No new shot is scheduled once cancellation is requested. The
        /// error log call is not awaited because a timer callback is synchronous.
        /// </summary>
        private void UpdateNtworkInterfaces(object state)
        {
            _timerUpdateNtworkInterfaces.Change(Timeout.Infinite, Timeout.Infinite);

            try
            {
                SetNetworkInterfaces();
            }
            catch (Exception exc)
            {
                _ = Log.Error(exc.ToString());
            }

            if (!_cancellationTokenSource.IsCancellationRequested)
                _timerUpdateNtworkInterfaces.Change(TimeSpan.FromSeconds(10), TimeSpan.Zero);
        }


        private void SetNetworkInterfaces()
        {
            // The interfaces are queried outside the lock, so the lock is held only while the list
            // is replaced.
            List<NetworkInterface> networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(c => c.OperationalStatus == OperationalStatus.Up)
                .ToList();

            lock (_networkInterfaces)
            {
                _networkInterfaces.Clear();
                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    // Interfaces with no gateway address are left out of the usage reports.
                    if (networkInterface.GetIPProperties().GatewayAddresses.Count > 0)
                        _networkInterfaces.Add(networkInterface);
                }
            }
        }


        /// <summary>
        /// Closes the client connections, then cancels the loops, disposes the counters and stops
        /// the listeners. The _isDisposed flag makes any repeated call return at once.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            // Connections are disposed before cancellation so blocked reads in the handlers end
            // promptly. The lists are copied under their locks before iterating.
            List<Connection> connections;
            lock (_usagesConnections)
            {
                // The locks are always taken in the order usages, then logs.
                lock (_logsConnections)
                {
                    // Union drops duplicates, so a connection found in both lists is disposed only
                    // once.
                    connections = _usagesConnections.Union(_logsConnections).ToList();
                }
            }
            foreach (Connection connection in connections)
            {
                try
                {
                    connection.Dispose();
                }
                catch { }
            }

            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();

            _memoryPerformanceCounter?.Dispose();
            _cpuPerformanceCounter?.Dispose();

            _tcpUsagesServer?.Stop();
            _tcpLogsServer?.Stop();

            _isDisposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer runs the same Dispose logic, which returns at once if Dispose already ran.
        /// </summary>
        ~UsagesController()
        {
            Dispose();
        }
    }
}
