/*
 * Holds the designer-side description of one callable method for an OPC UA list: its name, its
 * path, the identifier and namespace URI of both the owning object and the method itself, and two
 * parameter collections. Every property setter goes through SetProperty from the InfoObject base.
 * Cloning takes two steps: CloneOverride makes an empty instance and CloneProperties copies the
 * values onto it. ToXml writes the method as one Method element, which the method collection calls
 * for each entry.
 */
using Obdenix.Designer.Core;
using System;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
  internal class OpcUAListElementMethodInfo : InfoObject
  {
    private string _name;
    private string _path;
    private string _objectIdentifier;
    private string _objectNamespaceUri;
    private string _methodIdentifier;
    private string _methodNamespaceUri;
    /// <summary>
    /// The constructor creates both parameter collections empty, so Validate, ToXml and
    /// CloneProperties use them without null checks.
    /// </summary>
    private OpcUAListElementMethodParameterInfoCollection _inputParameters;
    private OpcUAListElementMethodParameterInfoCollection _outputParameters;

    /// <summary>
    /// Method name
    /// </summary>
    public string Name
    {
      get => _name;
      set => SetProperty(value, ref _name);
    }

    /// <summary>
    /// Path to method
    /// </summary>
    public string Path
    {
      get => _path;
      set => SetProperty(value, ref _path);
    }

    /// <summary>
    /// Object identifier of the object that owns the method
    /// </summary>
    public string ObjectIdentifier
    {
      get => _objectIdentifier;
      set => SetProperty(value, ref _objectIdentifier);
    }

    /// <summary>
    /// Namespace uri of the object that owns the method
    /// </summary>
    public string ObjectNamespaceURI
    {
      get => _objectNamespaceUri;
      set => SetProperty(value, ref _objectNamespaceUri);
    }

    /// <summary>
    /// Method identifier
    /// </summary>
    public string MethodIdentifier
    {
      get => _methodIdentifier;
      set => SetProperty(value, ref _methodIdentifier);
    }

    /// <summary>
    /// Method namespace uri
    /// </summary>
    public string MethodNamespaceURI
    {
      get => _methodNamespaceUri;
      set => SetProperty(value, ref _methodNamespaceUri);
    }

    /// <summary>
    /// Method input parameters
    /// </summary>
    public OpcUAListElementMethodParameterInfoCollection InputParameters
    {
      get => _inputParameters;
      set => SetProperty(value, ref _inputParameters, true);
    }

    /// <summary>
    /// Method output parameters
    /// </summary>
    public OpcUAListElementMethodParameterInfoCollection OutputParameters
    {
      get => _outputParameters;
      set => SetProperty(value, ref _outputParameters, true);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public OpcUAListElementMethodInfo() : base()
    {
      this.InputParameters = new OpcUAListElementMethodParameterInfoCollection();
      this.OutputParameters = new OpcUAListElementMethodParameterInfoCollection();

      // Called last, after the two default collections have been assigned through their setters.
      SetUnchanged();
    }

    /// <summary>
    /// Clone method information
    /// </summary>
    protected override object CloneOverride()
    {
      // Returns only a blank instance; CloneProperties below fills in the values from this object.
      return new OpcUAListElementMethodInfo();
    }

    /// <summary>
    /// Clone method information
    /// </summary>
    protected override object CloneProperties(object clone) => base.CloneProperties(
      clone.As<OpcUAListElementMethodInfo>(method =>
      {
        method.Name = this.Name;
        method.Path = this.Path;
        method.ObjectIdentifier = this.ObjectIdentifier;
        method.ObjectNamespaceURI = this.ObjectNamespaceURI;
        method.MethodIdentifier = this.MethodIdentifier;
        method.MethodNamespaceURI = this.MethodNamespaceURI;
        // The parameter collections are cloned rather than shared, so editing the copy's
        // parameters leaves this method's parameters untouched. If Clone returned another type,
        // the as cast would leave the property null.
        method.InputParameters = this.InputParameters.Clone() as OpcUAListElementMethodParameterInfoCollection;
        method.OutputParameters = this.OutputParameters.Clone() as OpcUAListElementMethodParameterInfoCollection;
      })); 

    /// <summary>
    /// Validate the method
    /// </summary>
    /// <param name="messages">The collection of validation results</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override void Validate(ValidationResultCollection messages)
    {
      base.Validate(messages);

      // Only the name is required here; the identifiers and namespace URIs are not checked.
      if (this.Name.IsNullOrWhiteSpace()) 
      {
        messages.AddError(ResourcesHelper.GetValue("OpcUAListElementMethodInfo_MethodNameIsNotDefinedForOPCUAList_"));
      }

      // Parameter problems go into the same messages collection, so one call reports the method's
      // own errors and those of both parameter lists together.
      this.InputParameters.Validate(messages);
      this.OutputParameters.Validate(messages);
    }

    /// <summary>
    ///  Convert method to xml
    /// </summary>
    public void ToXml(XmlTextWriter writer)
    {
      writer.WriteStartElement("Method");
      // All attributes are written before the nested parameter elements, because XmlWriter accepts
      // no attributes once element content has started. Path is not written.
      writer.WriteAttributeString("Name", this.Name);
      writer.WriteAttributeString("ObjectNamespaceURI", this.ObjectNamespaceURI);
      writer.WriteAttributeString("ObjectIdentifier", this.ObjectIdentifier);
      writer.WriteAttributeString("MethodNamespaceURI", this.MethodNamespaceURI);
      writer.WriteAttributeString("MethodIdentifier", this.MethodIdentifier);

      // Each collection writes its contents under the element name passed here.
      this.InputParameters.ToXml(writer, "InputParameters");
      this.OutputParameters.ToXml(writer, "OutputParameters");

      writer.WriteEndElement();
    }
  }
}
