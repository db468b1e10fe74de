/*
 * Defines a base for variable elements that can mirror their value through a hub MQTT broker.
 * LoadDataFromXml stores the raw topic text. SetupOverrideAsync evaluates it (as script or
 * literal) into HubMqttTopic and starts MQTT, and CleanupOverrideAsync clears the topic and
 * disposes the client. Publishing sends Value to the topic prefixed with the hub user-group key.
 * Received messages are converted to the element's type, checked against hub constraints when the
 * broker flags an error, and applied through SetValue. _latestMqttMessage holds the last received
 * value, and publishing returns early when Value is that same object.
 */
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Packets;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Common.Data;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Core.DataClients.MQTT;
using System;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime;

public abstract class VariableDataElement<T> : DataElement<T>, IUploadDefinedVariable
{
    public bool ShareWithObdenixHubMqtt { get; set; }
    public string HubMqttTopic { get; set; }
    public bool SetValueOnUpload { get; set; }
    private MqttClientConnection _mqttClient;
    private object _latestMqttMessage;
    private string _hubMqttTopicScriptId;
    private string _hubMqttTopicScriptable;


    public VariableDataElement()
    {
        // Each instance gets its own dash-free id, which serves as the script key when the topic
        // text is evaluated.
        _hubMqttTopicScriptId = Guid.NewGuid().ToString().Replace("-", string.Empty);
    }

    protected override async Task SetupOverrideAsync()
    {
        await base.SetupOverrideAsync().ConfigureAwait(false);
        string topic;
        // ContainsCode decides whether the stored text is evaluated as script or used literally as
        // the topic.
        if (ScriptHelper.ContainsCode(_hubMqttTopicScriptable))
        {
            topic = await ScriptHelper.EvalTextAsync(_hubMqttTopicScriptId, _hubMqttTopicScriptable).ConfigureAwait(false);
        }
        else
        {
            topic = _hubMqttTopicScriptable;
        }
        HubMqttTopic = topic;
        // StartMqttAsync is not awaited, so setup can finish before the connection and
        // subscription are in place.
        StartMqttAsync();
    }

    protected override async Task CleanupOverrideAsync()
    {
        await base.CleanupOverrideAsync().ConfigureAwait(false);
        HubMqttTopic = string.Empty;
        DisposeClientConnection();
    }

    public override void LoadDataFromXml(XElement element)
    {
        base.LoadDataFromXml(element);

        ShareWithObdenixHubMqtt = element.AttributeValueOrDefault("ShareWithObdenixHubMqtt", false);
        _hubMqttTopicScriptable = element.AttributeValueOrDefault("HubMqttTopic");

        SetValueOnUpload = element.AttributeValueOrDefault("SetValueOnUpload", false);
        // Enabling SetValueOnUpload also forces Save, CanRead and CanWrite to true.
        if (SetValueOnUpload)
        {
            Save = true;
            CanRead = true;
            CanWrite = true;
        }
    }


    public override void PublishToHubMQTTIfPossible()
    {
        var type = this.GetType();
        // The comparison is by exact runtime type, so subclasses of these three types and all
        // other element types never publish from here.
        if (type == typeof(ObdenixStringElement) || type == typeof(ObdenixNumberElement) || type == typeof(ObdenixBooleanElement))
        {
            if (ShareWithObdenixHubMqtt && !HubMqttTopic.IsNullOrEmpty())
            {
                PublishToHubMQTT();
            }
        }
    }

    public void PublishToHubMQTT()
    {
        try
        {
            MqttClientPublishResult mmResult = null;

            var topic = HubMqttTopic;
            object value = Value;
            // This is a reference comparison on object: it matches only when Value is the very
            // object last received from the broker.
            if (_latestMqttMessage == value)
            {
                return;
            }

            if (_mqttClient != null)
            {
                // .Result blocks until the publish completes. With no client, mmResult stays null
                // and the "Could not execute" warning is logged.
                mmResult = _mqttClient.PublishAsync(HubMqttTopicWithKey, value.ToString()).Result;
            }

            if (mmResult?.ReasonCode == MqttClientPublishReasonCode.Success)
            {
                return;
            }

            if (mmResult != null)
            {
                Log.Warning($"MQTT-Publish for topic {topic} and message \"{value}\" failed.\r\n\r\n Reason Code: {mmResult.ReasonCode}\r\nReason Message: {mmResult.ReasonString}");
            }
            else
            {
                Log.Warning($"Could not execute MQTT-Publish for topic {topic} and message \"{value}\"");
            }
        }
        catch (Exception excp)
        {
            Log.Error(excp);
        }
    }

    public async Task<MqttClientConnectResult> ConnectAsync()
    {
        if (_mqttClient == null)
        {
            _mqttClient = new MqttClientConnection
            {
                ApplicationMessageReceivedAction = (message, userProperties) =>
                {
                    object typedValue = null;
                    // Received text is converted to the element's own type; for any other type it
                    // stays null and is not applied below.
                    if (this is BooleanElement)
                    {
                        // Text is converted to the element's own type; for element types not
                        // checked here, typedValue stays null and is never applied.
                        typedValue = message?.ToString().AsBoolean();
                    }

                    if (this is StringElement)
                    {
                        typedValue = message?.ToString();
                    }

                    if (this is NumberElement)
                    {
                        typedValue = message?.ToString().AsDouble();
                    }
                    
                    _latestMqttMessage = typedValue;

                    // check with UserProperties for the flag indicating that the published value did not pass constraint-filtering and was corrected for its published valued.
                    // Deserialize the Hub-Constraints used for the VariableElement and run a ValidateConstrains again over the publish Value.
                    if (userProperties.Any(p => p.Name == "ConstraintError"))
                    {
                        // The "ConstraintError" property carries JSON in the VariableConstraintHub
                        // shape, and it is checked against the element's current Value.
                        var hubConstraint = JsonConvert.DeserializeObject<VariableConstraintHub>(userProperties.FirstOrDefault(p => p.Name == "ConstraintError").Value);
                        ValidateConstrains(this.Value, hubConstraint);
                    }

                    // Equals on the boxed values makes sure that only a non-null value that
                    // differs from the current one triggers SetValue.
                    if (typedValue != null && !typedValue.Equals(this.Value))
                    {
                        SetValue(typedValue);
                    }
                }
            };
        }

        // An existing connected client is reused. In that case a result with IsSessionPresent set
        // is returned without contacting the broker.
        if (_mqttClient.Client == null || !_mqttClient.Client.IsConnected)
        {
            return await _mqttClient.ConnectAsync(await CreateClientOptions().ConfigureAwait(false)).ConfigureAwait(false);
        }
        else
        {
            return new MqttClientConnectResult
            {
                IsSessionPresent = true
            };
        }

    }

    public async Task<bool> DisconnectAsync()
    {
        try
        {
            if (_mqttClient != null)
            {
                await _mqttClient.DisconnectAsync().ConfigureAwait(false);
            }
            // Reports whether the client is still connected after disconnecting; when there is no
            // client, this yields true.
            return _mqttClient?.Client?.IsConnected ?? true;
        }
        catch (Exception excp)
        {
            Log.Error(excp);
            return false;
        }
    }


    /// <summary>
    /// Starts MQTT communication.
    /// </summary>
    /// <returns></returns>
    public async Task StartMqttAsync()
    {
        // Nothing happens unless sharing is enabled. Subscribing additionally needs a non-empty
        // topic, and it uses the key-prefixed form.
        if (ShareWithObdenixHubMqtt)
        {
            await ConnectAsync().ConfigureAwait(false);

            if (!HubMqttTopic.IsNullOrEmpty())
            {
                await _mqttClient.SubscribeListElementIndependedAsync(this.HubMqttTopicWithKey).ConfigureAwait(false);
            }
        }
    }

    public void DisposeClientConnection()
    {
        // Setting the field to null lets a later ConnectAsync build a fresh client with a new
        // message callback.
        if (_mqttClient != null)
        {
            _mqttClient.Dispose();
            _mqttClient = null;
        }
    }

    private async Task<MqttClientOptions> CreateClientOptions()
    {
        // Access rights are checked before any broker options are built.
        RuntimeApplication.Current.CheckAccess(new[] { RA.ObdenixHubMQTT, RA.ObdenixHubData });

        var builder = new MqttClientOptionsBuilder()
            .WithTcpServer(RuntimeApplication.Current.ObdenixHubMQTTServer, RuntimeApplication.Current.ObdenixHubMQTTServerPort)
            .WithCredentials("MqttObdenixHubUser", RuntimeApplication.Current.ObdenixHubUserGroupKey);

        // A null secure-channel flag counts as false. When TLS is used it is limited to TLS 1.2,
        // with certificate revocation errors ignored.
        if (RuntimeApplication.Current.ObdenixHubIsMQTTSecureChannel.GetValueOrDefault())
        {
            builder.WithTlsOptions(o => o
                .UseTls(true)
                .WithSslProtocols(SslProtocols.Tls12)
                .WithIgnoreCertificateRevocationErrors(true));
        }

        // MQTT 5 is required for the user properties that the message callback reads.
        builder.WithProtocolVersion(MqttProtocolVersion.V500);

        return builder.Build();
    }

    public string HubMqttTopicWithKey
    {
        get
        {
            RuntimeApplication.Current.CheckAccess(new[] { RA.ObdenixHubData });

            // The topic is the group key, a backslash, then HubMqttTopic; for example, key "k1"
            // and topic "temp" give "k1\temp".
            return RuntimeApplication.Current.ObdenixHubUserGroupKey + "\\" + HubMqttTopic;
        }
    }
}
