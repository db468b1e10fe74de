namespace Obdenix.Designer.DataModels
{
  using Core;
  using Helpers;
  using Opc.Ua;
  using System.Globalization;
  using System.Xml;

  /// <summary>
  /// The OPC UA list element subscription info. This allows individual settings for all items.
  /// </summary>
  internal class OpcUaListElementSubscriptionInfo : OpcUaListElementCommunicationInfo
  {        
    private int _publishingInterval;
    private byte _priority;
    private uint _lifetimeCount;
    private uint _keepAliveCount;
    private uint _maxNotificationsPerPublish;

    /// <summary>
    /// Gets or sets the publishing interval.
    /// </summary>
    /// <value>
    /// The publishing interval.
    /// </value>
    public int PublishingInterval
    {
      get => _publishingInterval;
      set => SetProperty(value, ref _publishingInterval);
    }

    /// <summary>
    /// Gets or sets the priority.
    /// </summary>
    /// <value>
    /// The priority.
    /// </value>
    public byte Priority
    {
      get => _priority;
      set => SetProperty(value, ref _priority);
    }

    /// <summary>
    /// Gets or sets the lifetime count.
    /// </summary>
    /// <value>
    /// The lifetime count.
    /// </value>
    public uint LifetimeCount
    {
      get => _lifetimeCount;
      set => SetProperty(value, ref _lifetimeCount);
    }

    /// <summary>
    /// Gets or sets the keep alive count.
    /// </summary>
    /// <value>
    /// The keep alive count.
    /// </value>
    public uint KeepAliveCount
    {
      get => _keepAliveCount;
      set => SetProperty(value, ref _keepAliveCount);
    }

    /// <summary>
    /// Gets or sets the max notifications per publish.
    /// </summary>
    /// <value>
    /// The max notifications per publish.
    /// </value>
    public uint MaxNotificationsPerPublish
    {
      get => _maxNotificationsPerPublish;
      set => SetProperty(value, ref _maxNotificationsPerPublish);
    }

    /// <summary>
    /// Gets the communication type associated with the communication type.
    /// </summary>
    /// <value>
    /// The communiation type of the communication type.
    /// </value>
    public override OpcUaCommunicationType CommunicationType => OpcUaCommunicationType.Subscription;

    /// <summary>
    /// Initializes a new instance of the <see cref="OpcUaListElementSubscriptionInfo"/> class.
    /// </summary>
    public OpcUaListElementSubscriptionInfo()
    {
      InitializeSettings();
      ItemCollection = new OpcUaListElementCommunicationItemInfoCollection();
      SetUnchanged();
    }

    /// <summary>
    /// Initial the subscription settings. This will reset the settings to default.
    /// </summary>
    public void InitializeSettings()
    {
      // These are the default values, applied both by the constructor and by an explicit reset.
      PublishingInterval = 500;
      Priority = 0;
      LifetimeCount = 2400;
      KeepAliveCount = 10;
      // Zero is the default for MaxNotificationsPerPublish.
      MaxNotificationsPerPublish = 0;
    }

    /// <summary>
    /// Validates this instance.
    /// </summary>
    /// <param name="messages">The collection of validation results.</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override void Validate(ValidationResultCollection messages)
    {
      base.Validate(messages);

      // The name of the owning list element is used only in the warning texts and may be null.
      var listElement = ObjectContext.Get<OpcUaListElementInfo>()?.Name;
      // A publishing interval below 200 is allowed but produces a warning.
      if (PublishingInterval < 200)
      {
        messages.AddWarning(ResourcesHelper.GetValue("OpcUaListElementSubscriptionInfo_SubscriptionSettingValueForPublishingIntervalShouldBeAtLeast", listElement));
      }

      // A byte can never exceed 255, so this warning cannot occur.
      if (Priority > 255)
      {
        messages.AddWarning(ResourcesHelper.GetValue("OpcUaListElementSubscriptionInfo_SubscriptionSettingValueForPriorityShouldBeAValueBetween0And", listElement));
      }
    }

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    protected override object CloneOverride()
    {
      return new OpcUaListElementSubscriptionInfo();
    }

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    protected override object CloneProperties(object clone)
    {
      return base.CloneProperties(clone.As<OpcUaListElementSubscriptionInfo>(c =>
      {
        c.PublishingInterval = PublishingInterval;
        c.Priority = Priority;
        c.LifetimeCount = LifetimeCount;
        c.KeepAliveCount = KeepAliveCount;
        c.MaxNotificationsPerPublish = MaxNotificationsPerPublish;
      }));
    }

    /// <summary>
    /// Converts the subscription info to XML.
    /// </summary>
    /// <param name="writer">The XML writer.</param>
    public override void ToXml(XmlTextWriter writer)
    {
      base.ToXml(writer);

      writer.WriteElementString("PublishingInterval", PublishingInterval.ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString("Priority", Priority.ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString("LifetimeCount", LifetimeCount.ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString("KeepAliveCount", KeepAliveCount.ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString("MaxNotificationsPerPublish", MaxNotificationsPerPublish.ToString(CultureInfo.InvariantCulture));
      // This closes the CommunicationInformation element that the base class opened.
      writer.WriteEndElement();
    }
  }
}
