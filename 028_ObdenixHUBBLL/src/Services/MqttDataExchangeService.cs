/*
 * Stores MQTT data-exchange broker settings as named rows in the Settings table, drives the
 * injected exchange client's connect and disconnect from them, and sends variable values and list
 * changes to per-entity topics. Settings writers change tracked rows and then call
 * SaveChangesAsync, and every connect path reads the saved rows again, so a change only reaches
 * the client after it has been saved. Per-entity topic, QoS and retain configs sit in their own
 * repositories and are cached for 60 seconds in IMemoryCache. The save and remove methods evict
 * those cache entries so the next publish sees the new values. Publishing goes through the
 * client's queue and is silently dropped when the client is not connected or the entity has no
 * topic.
 */
using MediatR;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO;
using Obdenix.HUB.BLL.DTO.Request.MqttDataExchange;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services
{
    public class MqttDataExchangeService : IMqttDataExchangeService
    {
        /// <summary>
        /// Unit of work for both the Settings rows and the two per-entity config repositories;
        /// SaveChangesAsync on it commits every pending setting and config change together.
        /// </summary>
        private readonly IObdenixHUBDatabase _obdenixHubDatabase;
        /// <summary>
        /// Holds the live broker connection, its IsConnected flag, the publish queue and any server
        /// certificate it was offered but could not validate.
        /// </summary>
        private readonly HUB.BLL.Abstractions.IMqttDataExchangeClient _client;
        /// <summary>
        /// Holds per-entity publish configs keyed by GetConfigCacheKey, including null entries for
        /// entities that have no topic.
        /// </summary>
        private readonly IMemoryCache _cache;

        /// <summary>
        /// All three dependencies are stored as given and shared by every method; nothing is opened
        /// or connected until InitializeAsync or another connect path runs.
        /// </summary>
        public MqttDataExchangeService(
            IObdenixHUBDatabase database,
            HUB.BLL.Abstractions.IMqttDataExchangeClient client,
            IMemoryCache cache)
        {
            _obdenixHubDatabase = database;
            _client = client;
            _cache = cache;
        }

        /// <summary>
        /// Startup hook: connects only when the enabled setting is exactly "Yes", because the
        /// comparison is ordinal and case-sensitive. A failed connect or a failed settings read is
        /// logged and never thrown, so startup carries on without a connection.
        /// </summary>
        public async Task InitializeAsync()
        {
            try
            {
                var settings = (await _obdenixHubDatabase.Settings.GetAllAsync()).ToList();
                var enabled = GetSettingValue(settings, "MqttDataExchangeEnabled");

                if (enabled == "Yes")
                {
                    var result = await ConnectAsync();
                    // ConnectAsync reports failure through Errors rather than by throwing, so the
                    // error list is checked here to choose which log line to write.
                    if (result.Errors is { Count: > 0 })
                    {
                        Log.Error("MQTT Data Exchange Client failed to start: {Error}", string.Join(", ", result.Errors));
                    }
                    else
                    {
                        Log.Information("MQTT Data Exchange Client Started");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to initialize MQTT Data Exchange Client");
            }
        }

        /// <summary>
        /// Builds the settings view from a single read of all settings; keys with no row come back
        /// null unless a default is applied below.
        /// </summary>
        public async Task<ResponseResult> GetConfigAsync()
        {
            try
            {
                var settings = (await _obdenixHubDatabase.Settings.GetAllAsync()).ToList();

                // The port falls back to 1883, the standard MQTT port, when the value is missing
                // or not an integer. The auth type falls back to "None". Both Has flags are true
                // only for a non-empty stored certificate.
                var response = new MqttDataExchangeConfigResponse
                {
                    Enabled = GetSettingValue(settings, "MqttDataExchangeEnabled") == "Yes",
                    BrokerUrl = GetSettingValue(settings, "MqttDataExchangeBrokerUrl"),
                    Port = int.TryParse(GetSettingValue(settings, "MqttDataExchangePort"), out var p) ? p : 1883,
                    BaseTopic = NormalizeBaseTopic(GetSettingValue(settings, "MqttDataExchangeBaseTopic")),
                    AuthType = GetSettingValue(settings, "MqttDataExchangeAuthType") ?? "None",
                    Username = GetSettingValue(settings, "MqttDataExchangeUsername"),
                    Password = GetSettingValue(settings, "MqttDataExchangePassword"),
                    HasCertificate = !string.IsNullOrEmpty(GetSettingValue(settings, "MqttDataExchangeCertificate")),
                    CertificateBase64 = GetSettingValue(settings, "MqttDataExchangeCertificate"),
                    CertificatePassword = GetSettingValue(settings, "MqttDataExchangeCertificatePassword"),
                    HasServerCertificate = !string.IsNullOrEmpty(GetSettingValue(settings, "MqttDataExchangeServerCertificate")),
                    ServerCertificateBase64 = GetSettingValue(settings, "MqttDataExchangeServerCertificate"),
                    UseTls = GetSettingValue(settings, "MqttDataExchangeUseTls") == "Yes",
                    IsConnected = _client.IsConnected
                };

                // IsConnected is read from the live client, not from a setting, so it can differ
                // from Enabled.
                return new ResponseResult<MqttDataExchangeConfigResponse>(data: response);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to get config");
                return new ResponseResult("Failed to get MQTT Data Exchange configuration");
            }
        }

        /// <summary>
        /// Saves every field, commits, and then connects with the request's own values or
        /// disconnects. A validation or connect error comes back as the result's error after the
        /// settings have already been committed.
        /// </summary>
        public async Task<ResponseResult> SaveConfigAsync(MqttDataExchangeConfigRequest request)
        {
            try
            {
                // SaveSettingAsync only updates rows that already exist, so a setting name with no
                // row is left unsaved without any error.
                await SaveSettingAsync("MqttDataExchangeEnabled", request.Enabled ? "Yes" : "No");
                await SaveSettingAsync("MqttDataExchangeBrokerUrl", request.BrokerUrl ?? "");
                await SaveSettingAsync("MqttDataExchangePort", request.Port.ToString());
                // The base topic is normalized before it is stored, so the value saved here
                // already ends with "/" when it is not empty.
                await SaveSettingAsync("MqttDataExchangeBaseTopic", NormalizeBaseTopic(request.BaseTopic));
                await SaveSettingAsync("MqttDataExchangeAuthType", request.AuthType ?? "None");
                await SaveSettingAsync("MqttDataExchangeUsername", request.Username ?? "");
                await SaveSettingAsync("MqttDataExchangePassword", request.Password ?? "");
                await SaveSettingAsync("MqttDataExchangeCertificatePassword", request.CertificatePassword ?? "");
                await SaveSettingAsync("MqttDataExchangeUseTls", request.UseTls ? "Yes" : "No");

                // An empty Certificate keeps the stored client certificate; this method can
                // replace it but cannot clear it.
                if (!string.IsNullOrEmpty(request.Certificate))
                {
                    await SaveSettingAsync("MqttDataExchangeCertificate", request.Certificate);
                }

                // The remove flag wins over a supplied server certificate; with neither, the
                // stored server certificate is kept.
                if (request.RemoveServerCertificate)
                {
                    await SaveSettingAsync("MqttDataExchangeServerCertificate", "");
                }
                else if (!string.IsNullOrEmpty(request.ServerCertificate))
                {
                    await SaveSettingAsync("MqttDataExchangeServerCertificate", request.ServerCertificate);
                }

                // Committed before connecting, so the certificate reads below see the values just
                // saved.
                await _obdenixHubDatabase.SaveChangesAsync();

                if (request.Enabled)
                {
                    // A certificate in the request is used directly; otherwise the stored one is
                    // read back. An invalid Base64 string throws FormatException, which ends in
                    // the generic save error after the settings are already committed.
                    byte[] certBytes = null;
                    if (!string.IsNullOrEmpty(request.Certificate))
                    {
                        certBytes = Convert.FromBase64String(request.Certificate);
                    }
                    else
                    {
                        var certSetting = GetSettingValue(
                            (await _obdenixHubDatabase.Settings.GetAllAsync()).ToList(),
                            "MqttDataExchangeCertificate");
                        if (!string.IsNullOrEmpty(certSetting))
                        {
                            certBytes = Convert.FromBase64String(certSetting);
                        }
                    }

                    byte[] serverCertBytes = null;
                    // When RemoveServerCertificate is set, serverCertBytes stays null, matching
                    // the empty value just stored.
                    if (!request.RemoveServerCertificate)
                    {
                        var serverCertSetting = !string.IsNullOrEmpty(request.ServerCertificate)
                            ? request.ServerCertificate
                            : GetSettingValue(
                                (await _obdenixHubDatabase.Settings.GetAllAsync()).ToList(),
                                "MqttDataExchangeServerCertificate");
                        if (!string.IsNullOrEmpty(serverCertSetting))
                        {
                            serverCertBytes = Convert.FromBase64String(serverCertSetting);
                        }
                    }

                    // Enum.TryParse fails on a null or unknown AuthType string, so either case
                    // connects with None, even though the raw string was stored as given.
                    var authType = Enum.TryParse<MqttDataExchangeAuthType>(request.AuthType, out var at) ? at : MqttDataExchangeAuthType.None;
                    // The connect uses the request's broker, port and credentials as passed, not
                    // the stored copies, so fields the settings defaulted (such as a null
                    // BrokerUrl saved as "") reach the client unchanged.
                    var error = await _client.ConnectAsync(
                        request.BrokerUrl,
                        request.Port,
                        authType,
                        request.Username,
                        request.Password,
                        certBytes,
                        request.UseTls,
                        serverCertBytes,
                        request.CertificatePassword);
                    // The client returns null on success and an error message otherwise.
                    if (error != null)
                    {
                        return new ResponseResult(error);
                    }
                }
                else
                {
                    // Disabling always disconnects, whatever the current state of the client.
                    await _client.DisconnectAsync();
                }

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to save config");
                return new ResponseResult("Failed to save MQTT Data Exchange configuration");
            }
        }

        /// <summary>
        /// Flips only the enabled setting and then connects from stored settings or disconnects. A
        /// failed connect is logged as a warning, and the call still succeeds with the resulting
        /// IsConnected value.
        /// </summary>
        public async Task<ResponseResult> SetEnabledAsync(bool enabled)
        {
            try
            {
                await SaveSettingAsync("MqttDataExchangeEnabled", enabled ? "Yes" : "No");
                await _obdenixHubDatabase.SaveChangesAsync();

                if (enabled)
                {
                    // Uses the public ConnectAsync, which reads every setting again after the
                    // commit above.
                    var connectResult = await ConnectAsync();
                    if (connectResult.HasErrors)
                    {
                        Log.Warning("MqttDataExchange: enable succeeded but connect failed: {Errors}", string.Join(", ", connectResult.Errors));
                    }
                }
                else
                {
                    // Goes through DisconnectAsync, which catches client errors and returns them
                    // in its result; that result is not checked here.
                    await DisconnectAsync();
                }

                return new ResponseResult<MqttDataExchangeStatusResponse>(data: new MqttDataExchangeStatusResponse
                {
                    IsConnected = _client.IsConnected
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to set enabled state");
                return new ResponseResult("Failed to update MQTT Data Exchange enabled state");
            }
        }

        /// <summary>
        /// Synchronous: it only reads the client's flag and wraps it in a completed task.
        /// </summary>
        public Task<ResponseResult> GetConnectionStatusAsync()
        {
            var status = new MqttDataExchangeStatusResponse
            {
                IsConnected = _client.IsConnected
            };

            return Task.FromResult<ResponseResult>(new ResponseResult<MqttDataExchangeStatusResponse>(data: status));
        }

        /// <summary>
        /// Rebuilds every connection parameter from the stored settings and applies the same
        /// defaults as GetConfigAsync: port 1883, auth None, and TLS only when the setting is
        /// "Yes".
        /// </summary>
        public async Task<ResponseResult> ConnectAsync()
        {
            try
            {
                var settings = (await _obdenixHubDatabase.Settings.GetAllAsync()).ToList();
                var brokerUrl = GetSettingValue(settings, "MqttDataExchangeBrokerUrl");
                var port = int.TryParse(GetSettingValue(settings, "MqttDataExchangePort"), out var p) ? p : 1883;
                var authType = Enum.TryParse<MqttDataExchangeAuthType>(GetSettingValue(settings, "MqttDataExchangeAuthType") ?? "None", out var at) ? at : MqttDataExchangeAuthType.None;
                var username = GetSettingValue(settings, "MqttDataExchangeUsername");
                var password = GetSettingValue(settings, "MqttDataExchangePassword");
                var certBase64 = GetSettingValue(settings, "MqttDataExchangeCertificate");
                // Empty or missing certificate settings become null byte arrays rather than empty
                // arrays.
                var certBytes = !string.IsNullOrEmpty(certBase64) ? Convert.FromBase64String(certBase64) : null;
                var certPassword = GetSettingValue(settings, "MqttDataExchangeCertificatePassword");
                var serverCertBase64 = GetSettingValue(settings, "MqttDataExchangeServerCertificate");
                var serverCertBytes = !string.IsNullOrEmpty(serverCertBase64) ? Convert.FromBase64String(serverCertBase64) : null;
                var useTls = GetSettingValue(settings, "MqttDataExchangeUseTls") == "Yes";

                var error = await _client.ConnectAsync(brokerUrl, port, authType, username, password, certBytes, useTls, serverCertBytes, certPassword);
                if (error != null)
                {
                    // A client-reported error goes into the result without being logged here;
                    // callers choose whether to log it.
                    return new ResponseResult(error);
                }

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to connect");
                // Unlike most methods in this class, the exception's own message is returned, so
                // Base64 or database errors reach the caller as raw text.
                return new ResponseResult(ex.Message);
            }
        }

        /// <summary>
        /// Client exceptions come back as an error result carrying the exception message.
        /// </summary>
        public async Task<ResponseResult> DisconnectAsync()
        {
            try
            {
                await _client.DisconnectAsync();
                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to disconnect");
                return new ResponseResult(ex.Message);
            }
        }

        /// <summary>
        /// Describes the server certificate the client is holding as pending. With none, it returns
        /// a response whose HasPendingCertificate is left at its default.
        /// </summary>
        public Task<ResponseResult> GetPendingServerCertificateAsync()
        {
            var response = new MqttDataExchangeServerCertificateResponse();
            try
            {
                var pending = _client.PendingServerCertificate;
                if (pending is { Length: > 0 })
                {
                    // The bytes are parsed as an X509Certificate2 only to read its fields, and the
                    // using disposes it at the end of the block. Unparseable bytes throw and reach
                    // the catch below.
                    using var cert = new X509Certificate2(pending);
                    response.HasPendingCertificate = true;
                    response.Subject = cert.Subject;
                    response.Issuer = cert.Issuer;
                    response.Thumbprint = cert.Thumbprint;
                    // The "o" round-trip format gives ISO 8601 text with the offset or kind, for
                    // example 2024-01-01T00:00:00.0000000+00:00.
                    response.NotBefore = cert.NotBefore.ToString("o");
                    response.NotAfter = cert.NotAfter.ToString("o");
                    // The raw pending bytes are echoed back as Base64, the same form
                    // AcceptServerCertificateAsync stores.
                    response.Base64 = Convert.ToBase64String(pending);
                }

                return Task.FromResult<ResponseResult>(new ResponseResult<MqttDataExchangeServerCertificateResponse>(data: response));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to read pending server certificate");
                return Task.FromResult<ResponseResult>(new ResponseResult("Failed to read pending server certificate"));
            }
        }

        /// <summary>
        /// Trusts the pending certificate by storing it as the server certificate, then reconnects
        /// from the stored settings. A connect failure is returned as the result, unlike
        /// SetEnabledAsync, which only logs it.
        /// </summary>
        public async Task<ResponseResult> AcceptServerCertificateAsync()
        {
            try
            {
                var pending = _client.PendingServerCertificate;
                if (pending is not { Length: > 0 })
                {
                    return new ResponseResult("There is no server certificate to accept");
                }

                // The certificate is committed before ConnectAsync runs, because that method reads
                // only stored settings.
                await SaveSettingAsync("MqttDataExchangeServerCertificate", Convert.ToBase64String(pending));
                await _obdenixHubDatabase.SaveChangesAsync();

                var connectResult = await ConnectAsync();
                if (connectResult.HasErrors)
                {
                    return connectResult;
                }

                return new ResponseResult<MqttDataExchangeStatusResponse>(data: new MqttDataExchangeStatusResponse
                {
                    IsConnected = _client.IsConnected
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to accept server certificate");
                return new ResponseResult("Failed to accept server certificate");
            }
        }

        /// <summary>
        /// Clears the stored server certificate and reconnects only when the exchange is enabled. A
        /// reconnect failure is logged, and removal still reports success.
        /// </summary>
        public async Task<ResponseResult> RemoveServerCertificateAsync()
        {
            try
            {
                await SaveSettingAsync("MqttDataExchangeServerCertificate", "");
                await _obdenixHubDatabase.SaveChangesAsync();

                // Settings are read again after the commit, so the enabled check sees stored
                // state, not any pending change.
                var settings = (await _obdenixHubDatabase.Settings.GetAllAsync()).ToList();
                if (GetSettingValue(settings, "MqttDataExchangeEnabled") == "Yes")
                {
                    var connectResult = await ConnectAsync();
                    if (connectResult.HasErrors)
                    {
                        Log.Warning("MqttDataExchange: server certificate removed but reconnect failed: {Errors}", string.Join(", ", connectResult.Errors));
                    }
                }

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to remove server certificate");
                return new ResponseResult("Failed to remove server certificate");
            }
        }

        /// <summary>
        /// Upserts the per-variable config keyed by MqttVariableId. With duplicate rows for one id,
        /// FirstOrDefaultAsync returns one of them and only that one is updated.
        /// </summary>
        public async Task<ResponseResult> SaveVariableConfigAsync(MqttDataExchangeVariableConfigRequest request)
        {
            try
            {
                var configs = await _obdenixHubDatabase.MqttDataExchangeVariableConfigRepository.FirstOrDefaultAsync(
                    c => c.MqttVariableId == request.MqttVariableId);

                if (configs == null)
                {
                    var config = new MqttDataExchangeVariableConfig
                    {
                        MqttVariableId = request.MqttVariableId,
                        Topic = request.Topic,
                        QoS = request.QoS,
                        Retain = request.Retain
                    };
                    _obdenixHubDatabase.MqttDataExchangeVariableConfigRepository.Add(config);
                }
                else
                {
                    // The existing entity is changed in place, so it must be the tracked instance
                    // for SaveChangesAsync below to persist the change.
                    configs.Topic = request.Topic;
                    configs.QoS = request.QoS;
                    configs.Retain = request.Retain;
                }

                await _obdenixHubDatabase.SaveChangesAsync();
                // The cache is evicted only after the commit succeeds, so a publish reading
                // between the two still gets the old cached config, never an uncommitted one.
                InvalidateConfigCache(MqttDataExchangeEntityType.Variable, request.MqttVariableId);

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to save variable config");
                return new ResponseResult("Failed to save variable data exchange config");
            }
        }

        /// <summary>
        /// Returns the stored entity itself, or a success result with null data when no config
        /// exists for the id.
        /// </summary>
        public async Task<ResponseResult> GetVariableConfigAsync(int mqttVariableId)
        {
            try
            {
                var config = await _obdenixHubDatabase.MqttDataExchangeVariableConfigRepository.FirstOrDefaultAsync(
                    c => c.MqttVariableId == mqttVariableId);

                return new ResponseResult<MqttDataExchangeVariableConfig>(data: config);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to get variable config");
                return new ResponseResult("Failed to get variable data exchange config");
            }
        }

        /// <summary>
        /// Removing a config that does not exist is not an error; the cache is still evicted and
        /// success is returned.
        /// </summary>
        public async Task<ResponseResult> RemoveVariableConfigAsync(int mqttVariableId)
        {
            try
            {
                var config = await _obdenixHubDatabase.MqttDataExchangeVariableConfigRepository.FirstOrDefaultAsync(
                    c => c.MqttVariableId == mqttVariableId);

                if (config != null)
                {
                    _obdenixHubDatabase.MqttDataExchangeVariableConfigRepository.Remove(config);
                    await _obdenixHubDatabase.SaveChangesAsync();
                }

                // Evicted even when nothing was removed, which also drops a cached null entry for
                // the id.
                InvalidateConfigCache(MqttDataExchangeEntityType.Variable, mqttVariableId);

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to remove variable config");
                return new ResponseResult("Failed to remove variable data exchange config");
            }
        }

        /// <summary>
        /// Same upsert and cache-eviction flow as SaveVariableConfigAsync, keyed by
        /// SharedVariableListId and using the List cache type.
        /// </summary>
        public async Task<ResponseResult> SaveListConfigAsync(MqttDataExchangeListConfigRequest request)
        {
            try
            {
                var configs = await _obdenixHubDatabase.MqttDataExchangeListConfigRepository.FirstOrDefaultAsync(
                    c => c.SharedVariableListId == request.SharedVariableListId);

                if (configs == null)
                {
                    var config = new MqttDataExchangeListConfig
                    {
                        SharedVariableListId = request.SharedVariableListId,
                        Topic = request.Topic,
                        QoS = request.QoS,
                        Retain = request.Retain
                    };
                    _obdenixHubDatabase.MqttDataExchangeListConfigRepository.Add(config);
                }
                else
                {
                    configs.Topic = request.Topic;
                    configs.QoS = request.QoS;
                    configs.Retain = request.Retain;
                }

                await _obdenixHubDatabase.SaveChangesAsync();
                InvalidateConfigCache(MqttDataExchangeEntityType.List, request.SharedVariableListId);

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to save list config");
                return new ResponseResult("Failed to save list data exchange config");
            }
        }

        /// <summary>
        /// Returns the stored list config, or a success result with null data when none exists.
        /// </summary>
        public async Task<ResponseResult> GetListConfigAsync(int sharedVariableListId)
        {
            try
            {
                var config = await _obdenixHubDatabase.MqttDataExchangeListConfigRepository.FirstOrDefaultAsync(
                    c => c.SharedVariableListId == sharedVariableListId);

                return new ResponseResult<MqttDataExchangeListConfig>(data: config);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to get list config");
                return new ResponseResult("Failed to get list data exchange config");
            }
        }

        /// <summary>
        /// Removes the list config if present; the cache entry is evicted either way, and success
        /// is returned.
        /// </summary>
        public async Task<ResponseResult> RemoveListConfigAsync(int sharedVariableListId)
        {
            try
            {
                var config = await _obdenixHubDatabase.MqttDataExchangeListConfigRepository.FirstOrDefaultAsync(
                    c => c.SharedVariableListId == sharedVariableListId);

                if (config != null)
                {
                    _obdenixHubDatabase.MqttDataExchangeListConfigRepository.Remove(config);
                    await _obdenixHubDatabase.SaveChangesAsync();
                }

                InvalidateConfigCache(MqttDataExchangeEntityType.List, sharedVariableListId);

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to remove list config");
                return new ResponseResult("Failed to remove list data exchange config");
            }
        }

        /// <summary>
        /// The entity name is the second backslash-separated part of the variable's topic, for
        /// example "Plant\\Temp\\Raw" gives "Temp". A topic with no backslash makes the index throw
        /// here, before EnqueuePublishAsync's try block, so the exception reaches the caller.
        /// </summary>
        public async Task PublishVariableValueAsync(MqttVariable variable, string value)
        {
            await EnqueuePublishAsync(MqttDataExchangeEntityType.Variable, variable.MqttVariableId,
                variable.Topic.Split('\\')[1], MqttDataExchangeAction.Update, new MqttDataExchangePayload { Value = value });
        }

        /// <summary>
        /// jsonData becomes the payload Value as given, and may be null; the action and list name
        /// travel in the payload metadata that EnqueuePublishAsync fills in.
        /// </summary>
        public async Task PublishListChangesAsync(int sharedVariableListId, string listName,
            MqttDataExchangeAction action, string jsonData = null)
        {
            await EnqueuePublishAsync(MqttDataExchangeEntityType.List, sharedVariableListId,
                listName, action, new MqttDataExchangePayload { Value = jsonData });
        }

        /// <summary>
        /// Publishes an empty retained message to the variable's configured topic, which under MQTT
        /// removes the broker's retained message for that topic.
        /// </summary>
        public async Task<ResponseResult> ClearVariableRetainedAsync(int mqttVariableId)
        {
            try
            {
                var config = await GetPublishConfigAsync(MqttDataExchangeEntityType.Variable, mqttVariableId);
                if (config == null)
                {
                    return new ResponseResult("No data exchange topic configured for this variable");
                }

                // Sent directly with PublishAsync instead of through the queue, at QoS 0, under
                // the base-topic prefix. When the client is disconnected, PublishToTopicAsync
                // returns without sending, and this method still reports success.
                await PublishToTopicAsync(config.Value.topic, "", MqttDataExchangeQoS.AtMostOnce, true);

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to clear retained for variable {Id}", mqttVariableId);
                return new ResponseResult("Failed to clear retained message");
            }
        }

        /// <summary>
        /// List version of ClearVariableRetainedAsync, with the same direct publish and the same
        /// silent no-op when disconnected.
        /// </summary>
        public async Task<ResponseResult> ClearListRetainedAsync(int sharedVariableListId)
        {
            try
            {
                var config = await GetPublishConfigAsync(MqttDataExchangeEntityType.List, sharedVariableListId);
                if (config == null)
                {
                    return new ResponseResult("No data exchange topic configured for this list");
                }

                await PublishToTopicAsync(config.Value.topic, "", MqttDataExchangeQoS.AtMostOnce, true);

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to clear retained for list {Id}", sharedVariableListId);
                return new ResponseResult("Failed to clear retained message");
            }
        }

        /// <summary>
        /// True only when the client is connected and the entity has a non-empty topic configured;
        /// the config lookup may be served from the cache.
        /// </summary>
        public async Task<bool> CheckConnectionAsync(MqttDataExchangeEntityType entityType, int entityId)
        {
            if (!_client.IsConnected) return false;
            var config = await GetPublishConfigAsync(entityType, entityId);
            return config != null;
        }

        /// <summary>
        /// Fills in the payload metadata and hands the message to the client's publish queue.
        /// Errors are logged and swallowed, so a failed publish never reaches the code that changed
        /// the variable or list.
        /// </summary>
        private async Task EnqueuePublishAsync(MqttDataExchangeEntityType entityType, int entityId,
            string entityName, MqttDataExchangeAction action, MqttDataExchangePayload payloadData)
        {
            try
            {
                // Checked before the config lookup, so publishes made while disconnected are
                // dropped rather than queued and cost no database read.
                if (!_client.IsConnected)
                    return;

                var config = await GetPublishConfigAsync(entityType, entityId);
                if (config == null) return;

                // The timestamp is UTC in round-trip format. Action and entity type are lowercased
                // enum names, for example Update becomes "update".
                payloadData.Timestamp = DateTime.UtcNow.ToString("o");
                payloadData.Action = action.ToString().ToLowerInvariant();
                payloadData.EntityType = entityType.ToString().ToLowerInvariant();
                payloadData.EntityName = entityName;

                var baseTopic = await GetBaseTopicAsync();
                // The base topic is normalized to end with "/", so "plant" and "line1/temp" join
                // as "plant/line1/temp". An empty base topic leaves the entity topic unchanged.
                var fullTopic = baseTopic + config.Value.topic;
                var payload = JsonConvert.SerializeObject(payloadData);
                _client.EnqueuePublish(fullTopic, payload, config.Value.qos, config.Value.retain);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MqttDataExchange: Failed to enqueue publish for {EntityType} {EntityId}", entityType, entityId);
            }
        }

        /// <summary>
        /// Returns the topic, QoS and retain flag for an entity, or null when there is no config or
        /// its topic is empty. A null result is cached too, so an unconfigured entity is not
        /// queried again until its entry expires or is evicted.
        /// </summary>
        private async Task<(string topic, MqttDataExchangeQoS qos, bool retain)?> GetPublishConfigAsync(
            MqttDataExchangeEntityType entityType, int entityId)
        {
            var cacheKey = GetConfigCacheKey(entityType, entityId);
            // The type argument must match the stored nullable tuple exactly; a cached null also
            // counts as a hit and returns null.
            if (_cache.TryGetValue(cacheKey, out (string topic, MqttDataExchangeQoS qos, bool retain)? cachedConfig))
            {
                return cachedConfig;
            }

            (string topic, MqttDataExchangeQoS qos, bool retain)? result = null;

            switch (entityType)
            {
                case MqttDataExchangeEntityType.Variable:
                    var varConfig = await _obdenixHubDatabase.MqttDataExchangeVariableConfigRepository
                        .FirstOrDefaultAsync(c => c.MqttVariableId == entityId, c => c.MqttVariable);
                    if (varConfig != null && !string.IsNullOrEmpty(varConfig.Topic))
                    {
                        // QoS is stored as a number and cast straight to the enum, so a number
                        // with no matching member stays an unnamed enum value.
                        result = (varConfig.Topic, (MqttDataExchangeQoS)varConfig.QoS, varConfig.Retain);
                    }
                    break;

                case MqttDataExchangeEntityType.List:
                    var listConfig = await _obdenixHubDatabase.MqttDataExchangeListConfigRepository
                        .FirstOrDefaultAsync(c => c.SharedVariableListId == entityId);
                    if (listConfig != null && !string.IsNullOrEmpty(listConfig.Topic))
                    {
                        result = (listConfig.Topic, (MqttDataExchangeQoS)listConfig.QoS, listConfig.Retain);
                    }
                    break;
            }

            // Stored with a 60-second absolute expiry, which bounds how long a change made outside
            // this class's save and remove methods can go unseen.
            _cache.Set(cacheKey, result, TimeSpan.FromSeconds(60));

            return result;
        }

        /// <summary>
        /// Evicts one entity's cached config; the save and remove methods call it after their
        /// database work so the next publish reads again.
        /// </summary>
        private void InvalidateConfigCache(MqttDataExchangeEntityType entityType, int entityId)
        {
            var cacheKey = GetConfigCacheKey(entityType, entityId);
            _cache.Remove(cacheKey);
        }

        /// <summary>
        /// Adds the base-topic prefix and publishes right away instead of queuing; a disconnected
        /// client makes it return without sending or raising an error.
        /// </summary>
        private async Task PublishToTopicAsync(string topic, string payload, MqttDataExchangeQoS qos, bool retain)
        {
            if (!_client.IsConnected)
                return;

            var baseTopic = await GetBaseTopicAsync();
            var fullTopic = baseTopic + topic;
            await _client.PublishAsync(fullTopic, payload, qos, retain);
        }

        /// <summary>
        /// Works on a settings list already loaded into memory; a missing name gives null rather
        /// than throwing.
        /// </summary>
        private static string GetSettingValue(List<Setting> settings, string name)
        {
            return settings.FirstOrDefault(s => s.SettingName == name)?.SettingValue;
        }

        /// <summary>
        /// Only changes a tracked row and does not commit; callers must call SaveChangesAsync. A
        /// name with no existing row is ignored, so no new setting is ever created here.
        /// </summary>
        private async Task SaveSettingAsync(string name, string value)
        {
            var setting = await _obdenixHubDatabase.Settings.FirstOrDefaultAsync(
                s => s.SettingName == name);

            if (setting != null)
            {
                setting.SettingValue = value;
            }
        }

        /// <summary>
        /// Reads the setting on every publish without caching, so a saved base-topic change applies
        /// to the very next message.
        /// </summary>
        private async Task<string> GetBaseTopicAsync()
        {
            var setting = await _obdenixHubDatabase.Settings.FirstOrDefaultAsync(
                s => s.SettingName == "MqttDataExchangeBaseTopic");
            return NormalizeBaseTopic(setting?.SettingValue);
        }

        /// <summary>
        /// Turns null or empty into "" and otherwise makes sure the value ends with one "/":
        /// "plant" becomes "plant/", and "plant/" is unchanged.
        /// </summary>
        private static string NormalizeBaseTopic(string baseTopic)
        {
            if (string.IsNullOrEmpty(baseTopic))
            {
                return "";
            }

            return baseTopic.EndsWith('/') ? baseTopic : baseTopic + "/";
        }

        /// <summary>
        /// Builds one key per entity type and id, for example "MqttDEConfig:Variable:42", so
        /// variable and list configs with the same id never share a cache entry.
        /// </summary>
        private static string GetConfigCacheKey(MqttDataExchangeEntityType entityType, int entityId)
        {
            return $"MqttDEConfig:{entityType}:{entityId}";
        }
    }
}
