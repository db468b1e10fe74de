namespace Obdenix.Designer.DataModels
{
  using Core;
  using Helpers;
  using Newtonsoft.Json;
  using Opc.Ua;
  using System;
  using System.Xml;

  /// <summary>
  /// The OPC UA subscription item event info.
  /// </summary>
  internal class OpcUaListElementSubscriptionItemEventInfo : InfoObject
  {
    private string _namespaceUri;
    private string _identifier;
    private string _name;

    /// <summary>
    /// Gets or sets the namespace URI.
    /// </summary>
    /// <value>
    /// The namespace URI.
    /// </value>
    public string NamespaceUri
    {
      get => _namespaceUri;
      set => SetProperty(value, ref _namespaceUri);
    }

    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public string Identifier
    {
      get => _identifier;
      set => SetProperty(value, ref _identifier);
    }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name
    {
      get => _name;
      set => SetProperty(value, ref _name);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OpcUaListElementSubscriptionItemEventInfo"/> class.
    /// </summary>
    public OpcUaListElementSubscriptionItemEventInfo()
    {
      SetUnchanged();
    }

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    protected override object CloneOverride()
    {
      return new OpcUaListElementSubscriptionItemEventInfo();
    }

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    protected override object CloneProperties(object clone)
    {
      return base.CloneProperties(clone.As<OpcUaListElementSubscriptionItemEventInfo>(c =>
      {
        c.NamespaceUri = NamespaceUri;
        c.Identifier = Identifier;
        c.Name = Name;
      }));
    }

    /// <summary>
    /// Validates this instance.
    /// </summary>
    /// <param name="messages">The collection of validation results.</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override void Validate(ValidationResultCollection messages)
    {
      base.Validate(messages);

      if (NamespaceUri.IsNullOrWhiteSpace())
      {
        messages.AddError(ResourcesHelper.GetValue("_General_SpecifyNamespaceURI_"));
      }

      if (Identifier.IsNullOrWhiteSpace())
      {
        messages.AddError(ResourcesHelper.GetValue("_General_IdentifierIsNotDefined_"));
      }

      if (Name.IsNullOrWhiteSpace())
      {
        messages.AddError(ResourcesHelper.GetValue("_General_NameIsNotDefined"));
      }
    }

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    public void ToXml(XmlTextWriter writer)
    {
      // Event data is written as attributes on an empty Event element.
      writer.WriteStartElement("Event");
      writer.WriteAttributeString("NamespaceUri", NamespaceUri);
      writer.WriteAttributeString("Identifier", Identifier);
      writer.WriteAttributeString("Name", Name);
      writer.WriteEndElement();
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      // The key is lower-cased and combines namespace and identifier, so two events differing only
      // in letter case give the same string.
      return (NamespaceUri + ":" + Identifier).ToLowerInvariant();
    }
  }
}
