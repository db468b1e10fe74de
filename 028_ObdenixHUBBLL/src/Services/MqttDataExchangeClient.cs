/*
 * Wraps an MQTTnet client that publishes data to one broker. ConnectAsync stores the connection
 * parameters, connects, and starts a 10-second timer that reconnects with those stored parameters
 * whenever the client is down. Callers publish either directly through PublishAsync or through
 * EnqueuePublish, whose unbounded channel is drained in order by a loop the constructor starts.
 * One single-slot semaphore serializes connecting, disconnecting, reconnecting and publishing on
 * _client. TLS server certificates are checked against an optional pinned certificate, and a
 * rejected one is kept in PendingServerCertificate so the user can accept it. Failures come back
 * as error text or are logged, never thrown.
 */
using Obdenix.HUB.BLL.Abstractions;
using Obdenix.HUB.Data.Common.Enums;
using MQTTnet;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services;

/// <summary>
/// One queued publish request, holding every argument that PublishAsync needs so the background
/// loop can send it later.
/// </summary>
internal record MqttPublishMessage(string Topic, string Payload, MqttDataExchangeQoS QoS, bool Retain);

public class MqttDataExchangeClient : IMqttDataExchangeClient, IAsyncDisposable
{
    private IMqttClient _client;
    private readonly MqttClientFactory _factory;
    /// <summary>
    /// Single-slot lock shared by ConnectAsync, DisconnectAsync, PublishAsync and the reconnect
    /// timer; ReconnectIfNeeded only tries it with a zero timeout.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    /// <summary>
    /// Unbounded, so TryWrite in EnqueuePublish fails only after DisposeAsync completes the writer.
    /// </summary>
    private readonly Channel<MqttPublishMessage> _publishQueue = Channel.CreateUnbounded<MqttPublishMessage>();
    /// <summary>
    /// Created by ConnectAsync, replaced on each later connect, and disposed by DisconnectAsync or
    /// DisposeAsync.
    /// </summary>
    private System.Threading.Timer _reconnectTimer;

    // Store connection parameters for reconnect
    private string _brokerUrl;
    private int _port;
    private MqttDataExchangeAuthType _authType;
    private string _username;
    private string _password;
    private byte[] _certificate;
    private string _certificatePassword;
    private byte[] _serverCertificate;
    private bool _useTls;
    private bool _disposed;
    /// <summary>
    /// Parsed client certificate that the TLS options refer to; it is disposed when a new one is
    /// parsed and on dispose.
    /// </summary>
    private X509Certificate2 _cert;
    /// <summary>
    /// Volatile because ValidateServerCertificate writes it during the TLS handshake while callers
    /// may read it from other threads; a successful connect resets it to null.
    /// </summary>
    private volatile byte[] _pendingServerCertificate;

    public bool IsConnected => _client?.IsConnected ?? false;

    /// <summary>
    /// Contains the broker's server certificate if it could not be validated.
    /// Check this property after a failed connection with certificate authentication.
    /// </summary>
    public byte[] PendingServerCertificate => _pendingServerCertificate;

    public MqttDataExchangeClient()
    {
        _factory = new MqttClientFactory();
        // Started without awaiting; the loop runs until the channel writer is completed in
        // DisposeAsync.
        _ = ProcessPublishQueueAsync();
    }

    /// <summary>
    /// Returns null on success or an error text. The parameters are stored before connecting so the
    /// timer can retry with them even if this first attempt fails.
    /// </summary>
    public async Task<string> ConnectAsync(string brokerUrl, int port, MqttDataExchangeAuthType authType, string username, string password, byte[] certificate, bool useTls, byte[] serverCertificate = null, string certificatePassword = null)
    {
        if (string.IsNullOrWhiteSpace(brokerUrl))
        {
            Log.Warning("MqttDataExchange: ConnectAsync called with empty broker URL");
            return "Broker URL is not configured";
        }

        await _semaphore.WaitAsync();
        try
        {
            _brokerUrl = NormalizeBrokerHost(brokerUrl);
            _port = port;
            _authType = authType;
            _username = username;
            _password = password;
            _certificate = certificate;
            _certificatePassword = certificatePassword;
            _serverCertificate = serverCertificate;
            _useTls = useTls;

            string error = await ConnectInternalAsync();

            // Start reconnect timer (dispose any existing one first)
            if (_reconnectTimer != null)
            {
                await _reconnectTimer.DisposeAsync();
            }
            var reconnectInterval = TimeSpan.FromSeconds(10);
            // The timer is created whether or not the first attempt succeeded, so an unreachable
            // broker is retried every 10 seconds, starting 10 seconds from now.
            _reconnectTimer = new System.Threading.Timer(async _ =>
            {
                // The async lambda on a Timer is async void, so an exception that escaped it would
                // reach the thread pool unobserved; it is swallowed here instead.
                try { await ReconnectIfNeeded(); }
                catch (Exception) { /* ignore reconnect errors */ }
            }, null, reconnectInterval, reconnectInterval);

            return error;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Normalizes a broker host: trims whitespace and strips a common scheme prefix
    /// (e.g. "mqtt://broker" or "mqtts://broker", users may also paste "tcp://..."),
    /// since MQTTnet's WithTcpServer expects only a host name or IP address.
    /// </summary>
    private static string NormalizeBrokerHost(string brokerUrl)
    {
        string host = brokerUrl.Trim();
        int schemeIndex = host.IndexOf("://", StringComparison.Ordinal);
        if (schemeIndex >= 0)
        {
            host = host.Substring(schemeIndex + 3);
        }

        int pathIndex = host.IndexOf('/');
        if (pathIndex >= 0)
        {
            host = host.Substring(0, pathIndex);
        }

        return host;
    }

    public async Task DisconnectAsync()
    {
        await _semaphore.WaitAsync();
        try
        {
            // The timer is stopped before the client is torn down, so it starts no new reconnect
            // attempt against the client being released.
            if (_reconnectTimer != null)
            {
                await _reconnectTimer.DisposeAsync();
            }
            _reconnectTimer = null;

            await DisconnectInternalAsync();

            // Clear any pending messages so stale data doesn't leak into a future session
            while (_publishQueue.Reader.TryRead(out _)) { }
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Failures are only logged. The early return when disconnected still passes through finally,
    /// which releases the semaphore.
    /// </summary>
    public async Task PublishAsync(string topic, string payload, MqttDataExchangeQoS qos, bool retain)
    {
        try
        {
            await _semaphore.WaitAsync();

            var client = _client;
            if (client is null || !client.IsConnected)
            {
                return; // Silently ignore if not connected (topic simply not published)
            }

            var message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(payload)
                .WithRetainFlag(retain);

            // Any unknown enum value falls back to at-most-once delivery.
            switch (qos)
            {
                case MqttDataExchangeQoS.AtMostOnce:
                    message.WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                    break;
                case MqttDataExchangeQoS.AtLeastOnce:
                    message.WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce);
                    break;
                case MqttDataExchangeQoS.ExactlyOnce:
                    message.WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.ExactlyOnce);
                    break;
                default:
                    message.WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                    break;
            }

            await _client.PublishAsync(message.Build(), CancellationToken.None);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "MqttDataExchange: Failed to publish to topic {Topic}", topic);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Called only while the semaphore is held. It tears down any previous client, builds a new one
    /// from the stored fields, and returns null on success or an error text.
    /// </summary>
    private async Task<string> ConnectInternalAsync()
    {
        try
        {
            if (string.IsNullOrWhiteSpace(_brokerUrl))
            {
                return "Broker URL is not configured";
            }

            await DisconnectInternalAsync();

            _client = _factory.CreateMqttClient();

            var options = new MqttClientOptionsBuilder()
                .WithTcpServer(_brokerUrl, _port);

            // Configure authentication
            switch (_authType)
            {
                // Only Basic and CertificateBasic send a username and password; Certificate alone
                // relies on the client certificate.
                case MqttDataExchangeAuthType.Basic:
                case MqttDataExchangeAuthType.CertificateBasic:
                    options.WithCredentials(_username, _password);
                    break;
            }

            // Client-certificate authentication requires TLS+PFX upfront — fail fast if those are missing
            bool usesClientCertificate = _authType == MqttDataExchangeAuthType.Certificate ||
                _authType == MqttDataExchangeAuthType.CertificateBasic;

            if (usesClientCertificate)
            {
                if (_certificate == null || _certificate.Length == 0)
                {
                    return $"Failed to connect to {_brokerUrl}:{_port} - Certificate is required for authentication type '{_authType}' but none was provided";
                }

                try
                {
                    // Releases the certificate parsed on an earlier attempt before parsing the
                    // current bytes.
                    _cert?.Dispose();
                    _cert = new X509Certificate2(_certificate, _certificatePassword);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "MqttDataExchange: Invalid certificate");
                    return $"Failed to connect to {_brokerUrl}:{_port} - Invalid certificate: {ex.Message}";
                }

                // A certificate without a private key cannot prove the client's identity in the
                // TLS handshake, so this check rejects it early with a clear message.
                if (!_cert.HasPrivateKey)
                {
                    Log.Error("MqttDataExchange: Client certificate has no private key");
                    return $"Failed to connect to {_brokerUrl}:{_port} - The client certificate does not contain a private key. Upload a .pfx or .p12 file (a .cer/.crt/.pem cannot be used for client authentication).";
                }

                // A client certificate turns TLS on regardless of _useTls.
                options.WithTlsOptions(BuildTlsParameters(_cert));
            }
            else if (_useTls)
            {
                options.WithTlsOptions(BuildTlsParameters(null));
            }

            var result = await _client.ConnectAsync(options.Build(), CancellationToken.None);

            // On a refused connection _client stays created but unconnected, so the timer's
            // IsConnected check tries again on the next tick.
            if (result.ResultCode != MqttClientConnectResultCode.Success)
            {
                Log.Error("MqttDataExchange: Connection to {BrokerUrl}:{Port} returned {ResultCode}", _brokerUrl, _port, result.ResultCode);
                string reason = result.ResultCode switch
                {
                    MqttClientConnectResultCode.BadUserNameOrPassword => "Bad username or password",
                    MqttClientConnectResultCode.NotAuthorized => "Not authorized. Please check credentials.",
                    MqttClientConnectResultCode.UnsupportedProtocolVersion => "Unsupported MQTT protocol version",
                    MqttClientConnectResultCode.ServerUnavailable => "Server unavailable",
                    MqttClientConnectResultCode.ServerBusy => "Server busy",
                    MqttClientConnectResultCode.Banned => "Client has been banned",
                    _ => $"Broker returned: {result.ResultCode}"
                };
                return $"Failed to connect to {_brokerUrl}:{_port} - {reason}";
            }

            Log.Information("MqttDataExchange: Connected to {BrokerUrl}:{Port}", _brokerUrl, _port);
            // Clears any certificate that an earlier attempt left pending, now that the broker has
            // been accepted.
            _pendingServerCertificate = null;
            return null;
        }
        catch (MQTTnet.Exceptions.MqttCommunicationException mqttEx)
        {
            Log.Error(mqttEx, "MqttDataExchange: Failed to connect to {BrokerUrl}:{Port}", _brokerUrl, _port);
            // Uses the inner exception's message when there is one, otherwise the outer
            // exception's message.
            return $"Failed to connect to {_brokerUrl}:{_port} - Connection error: {mqttEx.InnerException?.Message ?? mqttEx.Message}";
        }
        catch (Exception ex)
        {
            Log.Error(ex, "MqttDataExchange: Failed to connect to {BrokerUrl}:{Port}", _brokerUrl, _port);
            return $"Failed to connect to {_brokerUrl}:{_port} - {ex.Message}";
        }
    }

    /// <summary>
    /// Pins TLS 1.2 and leaves the trust decision to ValidateServerCertificate; a client
    /// certificate is attached only when one is passed.
    /// </summary>
    private MqttClientTlsOptions BuildTlsParameters(X509Certificate2 clientCertificate)
    {
        var tlsParams = new MqttClientTlsOptions
        {
            UseTls = true,
            SslProtocol = System.Security.Authentication.SslProtocols.Tls12,
            AllowUntrustedCertificates = false,
            IgnoreCertificateChainErrors = false,
            IgnoreCertificateRevocationErrors = false,
            CertificateValidationHandler = ValidateServerCertificate
        };

        if (clientCertificate != null)
        {
            tlsParams.ClientCertificatesProvider = new DefaultMqttCertificatesProvider(new List<X509Certificate> { clientCertificate });
        }

        return tlsParams;
    }

    /// <summary>
    /// Returns true to accept the broker. With a pin, it accepts on a thumbprint match or a chain
    /// tied to the pin. Without a pin, it accepts only when the platform reports no policy errors.
    /// Every other case stores the broker's certificate as pending and rejects, and any exception
    /// rejects.
    /// </summary>
    private bool ValidateServerCertificate(MqttClientCertificateValidationEventArgs context)
    {
        try
        {
            if (context.Certificate == null)
            {
                return false;
            }

            // A disposable copy that provides Thumbprint and Export for the checks below.
            using var serverCert = new X509Certificate2(context.Certificate);

            // Certificate pinning: if a server certificate was stored for this broker, require it
            // (thumbprint match, or the broker's cert chains up to the stored one). On any other
            // certificate, hold it as "pending" so the user can accept it (accept-on-first-use),
            // instead of rejecting with no way to proceed.
            if (_serverCertificate != null && _serverCertificate.Length > 0)
            {
                X509Certificate2 trusted = null;
                try
                {
                    // The pinned bytes are parsed on every handshake and disposed in finally.
                    trusted = new X509Certificate2(_serverCertificate);

                    if (string.Equals(serverCert.Thumbprint, trusted.Thumbprint, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    // Self-signed server certificates are their own root, so check the chain against a
                    // store whose only trust anchor is the pinned certificate (NoCheck so the pinned
                    // cert itself need not pass standard root-trust checks — the pin is the trust model).
                    using (var chain = new X509Chain())
                    {
                        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreWrongUsage;
                        chain.ChainPolicy.CustomTrustStore.Add(trusted);

                        // Accepts if the chain builds against the pinned anchor, or if the pinned
                        // certificate appears anywhere in the chain that was built, even when
                        // Build reports errors.
                        if (chain.Build(serverCert) ||
                            chain.ChainElements.Cast<X509ChainElement>().Any(e => string.Equals(e.Certificate.Thumbprint, trusted.Thumbprint, StringComparison.OrdinalIgnoreCase)))
                        {
                            return true;
                        }

                        Log.Warning("MqttDataExchange: Broker certificate {Thumbprint} did not match the stored server certificate", serverCert.Thumbprint);
                        // Exported as DER bytes, which a caller can later pass back to
                        // ConnectAsync as serverCertificate.
                        _pendingServerCertificate = serverCert.Export(X509ContentType.Cert);
                        return false;
                    }
                }
                finally
                {
                    trusted?.Dispose();
                }
            }

            // No server certificate stored yet: validate normally; an unknown certificate is
            // accept-on-first-use (pending) rather than a hard failure.
            if (context.SslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            Log.Warning("MqttDataExchange: Broker certificate {Thumbprint} is not trusted ({Errors}); awaiting user acceptance", serverCert.Thumbprint, context.SslPolicyErrors);
            _pendingServerCertificate = serverCert.Export(X509ContentType.Cert);
            return false;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "MqttDataExchange: Error validating broker certificate");
            return false;
        }
    }

    /// <summary>
    /// Disconnect errors are only logged; finally still disposes and clears the client, so the next
    /// connect always creates a fresh one.
    /// </summary>
    private async Task DisconnectInternalAsync()
    {
        try
        {
            if (_client is not null && _client.IsConnected)
            {
                await _client.DisconnectAsync();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "MqttDataExchange: Error during disconnect");
        }
        finally
        {
            _client?.Dispose();
            _client = null;
        }
    }

    private async Task ReconnectIfNeeded()
    {
        // Checked outside the semaphore, so a healthy connection costs the timer tick nothing.
        if (_client?.IsConnected == true)
        {
            return;
        }

        // Skip silently if no broker is configured yet — avoids spurious resolution errors in the log
        if (string.IsNullOrWhiteSpace(_brokerUrl))
        {
            return;
        }

        // Skip if another operation (connect/disconnect) is in progress — avoids blocking the timer thread
        if (!await _semaphore.WaitAsync(0))
        {
            return;
        }

        try
        {
            Log.Verbose("MqttDataExchange: Attempting reconnect to {BrokerUrl}:{Port}", _brokerUrl, _port);
            // The returned error text is dropped here.
            await ConnectInternalAsync();
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public void EnqueuePublish(string topic, string payload, MqttDataExchangeQoS qos, bool retain)
    {
        // Only queue messages while connected — no point enqueuing during reconnect
        if (_client?.IsConnected != true)
        {
            return;
        }

        // Fails only when the writer has been completed by DisposeAsync.
        if (!_publishQueue.Writer.TryWrite(new MqttPublishMessage(topic, payload, qos, retain)))
        {
            Log.Warning("MqttDataExchange: Publish queue is closed, dropping message for topic {Topic}", topic);
        }
    }

    /// <summary>
    /// Sends one message at a time in the order they were queued, each waiting for the semaphore
    /// inside PublishAsync; the catch keeps the loop alive after a failed message.
    /// </summary>
    private async Task ProcessPublishQueueAsync()
    {
        await foreach (var message in _publishQueue.Reader.ReadAllAsync())
        {
            try
            {
                await PublishAsync(message.Topic, message.Payload, message.QoS, message.Retain);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to publish queued message to {Topic}", message.Topic);
            }
        }
    }

    /// <summary>
    /// The _disposed flag makes any later call a no-op. Completing the writer ends the consumer
    /// loop and makes later enqueues fail; then the timer, client, semaphore and certificate are
    /// released.
    /// </summary>
    async ValueTask IAsyncDisposable.DisposeAsync()
    {
        if (_disposed) { return; }
        _disposed = true;

        _publishQueue.Writer.Complete();

        if (_reconnectTimer != null)
        {
            await _reconnectTimer.DisposeAsync();
        }

        _client?.Dispose();
        _semaphore?.Dispose();
        _cert?.Dispose();
    }
}
