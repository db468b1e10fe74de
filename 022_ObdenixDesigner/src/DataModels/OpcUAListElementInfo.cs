/*
 * OPC UA list data element holding a queue size, a message type and communication settings, and
 * keeping its reload settings in line with those settings. Assigning CommunicationInformation,
 * finishing deserialization and writing XML all call SyncReloadSettingsFromCommunication, so the
 * reload interval and state follow whichever communication kind is set. The message type decides
 * both the columns from InitializeColumns and the controls from GetControlMenuItems. Cloning,
 * validation, XML output and Simple column creation all read CommunicationInformation, which the
 * constructor here does not set; an assignment or CreateDefaultCommunicationInformation has to
 * provide it first.
 */
using System.Globalization;
using Newtonsoft.Json;
using System.Xml;
using Obdenix.Common.DataReload;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels;

[DisplayIcon("pb_datasource_opc_ua")]
internal class OpcUaListElementInfo : ReloadableListElementInfo
{
    private int _queueSize;

    /// <summary>
    /// Validate requires at least 1; the constructor sets 15.
    /// </summary>
    public int QueueSize
    {
        get => _queueSize;
        set => SetProperty(value, ref _queueSize);
    }

    private OpcUaMessageType _messageType;

    public OpcUaMessageType MessageType
    {
        get => _messageType;
        set => SetProperty(value, ref _messageType);
    }

    private OpcUaListElementCommunicationInfo _communicationInformation;

    /// <summary>
    /// Every assignment, null included, is followed by a resync of the reload settings.
    /// </summary>
    public OpcUaListElementCommunicationInfo CommunicationInformation
    {
        get => _communicationInformation;
        set
        {
            SetProperty(value, ref _communicationInformation, true);
            SyncReloadSettingsFromCommunication();
        }
    }

    /// <summary>
    /// Narrows the base Connection to OpcUaConnectionInfo; the getter gives null when the stored
    /// connection is of another type. Excluded from JSON.
    /// </summary>
    [JsonIgnore]
    public new OpcUaConnectionInfo Connection
    {
        get => base.Connection as OpcUaConnectionInfo;
        set => base.Connection = value;
    }

    public OpcUaListElementInfo() : this(null)
    {
    }

    public OpcUaListElementInfo(string name) : base(name)
    {
        Licenses = new License[] { License.Enterprise, License.Community };
        // SetUnchanged runs after these defaults so that they do not count as edits.
        QueueSize = 15;
        MessageType = OpcUaMessageType.Simple;
        IsEnabled = true;
        SetUnchanged();
    }

    public void CreateDefaultCommunicationInformation()
    {
        CommunicationInformation = OpcUaListElementCommunicationInfoFactory.CreateDefault();
    }

    /// <summary>
    /// For variable subscriptions, copies the interval as invariant-culture text and moves the
    /// reload state to Manual unless it is Immediate, so Off becomes Manual. Any other non-null
    /// kind turns reload off with an empty interval. Null changes nothing.
    /// </summary>
    internal void SyncReloadSettingsFromCommunication()
    {
        if (_communicationInformation is OpcUaListElementVariablesInfo variablesInfo)
        {
            ReloadInterval = variablesInfo.ReloadInterval.ToString(CultureInfo.InvariantCulture);
            if (ReloadState != ReloadState.Immediate)
            {
                ReloadState = ReloadState.Manual;
            }
        }
        else
        {
            if (_communicationInformation != null)
            {
                // methods and events are not reloadable
                ReloadState = ReloadState.Off;
                ReloadInterval = string.Empty;
            }
        }
    }

    /// <summary>
    /// Runs once deserialization finishes, so a loaded element's reload settings are re-derived
    /// from its communication settings.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    internal void OnDeserializedOpcUaMethod(System.Runtime.Serialization.StreamingContext context)
    {
        SyncReloadSettingsFromCommunication();
    }

    /// <summary>
    /// Simple takes its columns from the communication settings. Dynamic and Advanced share a fixed
    /// Timestamp, NodeId and Message layout. Any other message type leaves Columns as it was.
    /// </summary>
    public void InitializeColumns()
    {
        switch (MessageType)
        {
            case OpcUaMessageType.Simple:
                Columns = CommunicationInformation.CreateSimpleListElementColumns();
                break;
            case OpcUaMessageType.Dynamic:
            case OpcUaMessageType.Advanced:
                {
                    Columns = new ListElementColumnInfoCollection();
                    Columns.Add(new ListElementColumnInfo() { Name = "Timestamp", ElementName = "Timestamp" });
                    Columns.Add(new ListElementColumnInfo() { Name = "NodeId", ElementName = "NodeId" });
                    Columns.Add(new ListElementColumnInfo() { Name = "Message", ElementName = "Message" });
                    break;
                }
        }
    }

    #region Overridden methods

    protected override object CloneOverride()
    {
        return new OpcUaListElementInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<OpcUaListElementInfo>(c =>
        {
            c.QueueSize = QueueSize;
            c.MessageType = MessageType;
            // Assigning through the setter also resyncs the clone's reload settings.
            c.CommunicationInformation = CommunicationInformation.Clone() as OpcUaListElementCommunicationInfo;
        }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);
        // Passes this element to ObjectContext.Set before the checks below run.
        ObjectContext.Set(this);

        // Zero fails too, so the smallest accepted size is 1.
        if (QueueSize < 1)
        {
            messages.AddError(ResourcesHelper.GetValue("OpcUAListElementInfo_QueueSizeMustNotBeNegativeForOPCUAList_0_", Name));
        }

        CommunicationInformation.Validate(messages);
    }

    protected override void WriteXmlElements(XmlTextWriter writer)
    {
        // Resyncs first, so the base writes up-to-date reload settings.
        SyncReloadSettingsFromCommunication();
        base.WriteXmlElements(writer);

        writer.WriteElementString("QueueSize", QueueSize.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("MessageType", MessageType.ToString(CultureInfo.InvariantCulture));

        CommunicationInformation.ToXml(writer);
    }

    /// <summary>
    /// Simple messages can be shown as text or as a table grid; other message types use the base
    /// list.
    /// </summary>
    public override System.Collections.Generic.List<ControlMenuItem> GetControlMenuItems()
    {
        switch (MessageType)
        {
            case OpcUaMessageType.Simple:
                return new() { new() { Name = ResourcesHelper.GetValue("_General_Text_1"), IconName = "pb_control_text", TypeName = "TextBlockItem" }, new() { Name = ResourcesHelper.GetValue("MainWindow_TableGrid"), IconName = "pb_control_table_grid", TypeName = "TableGridItem" } };
            default:
                return base.GetControlMenuItems();
        }
    }

    #endregion Overridden members
} // OPCUAListElementInfo
