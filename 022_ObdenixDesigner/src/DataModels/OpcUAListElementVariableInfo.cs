/*
 * One OPC UA variable given by a namespace URI, an identifier and a name, with change tracking,
 * cloning, validation, XML output and a lower-cased text key. Validation needs all three values,
 * and the name must also pass IsValidName. ToXml writes them as attributes of a Variable element.
 */
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels;

internal class OpcUAListElementVariableInfo : InfoObject
{
    private string _namespaceUri;

    public string NamespaceUri
    {
        get => _namespaceUri;
        set => SetProperty(value, ref _namespaceUri);
    }

    private string _identifier;

    public string Identifier
    {
        get => _identifier;
        set => SetProperty(value, ref _identifier);
    }

    private string _name;

    public string Name
    {
        get => _name;
        set => SetProperty(value, ref _name);
    }

    public OpcUAListElementVariableInfo()
    {
        SetUnchanged();
    } // OpcUAListElementVariableInfo


    protected override object CloneOverride()
    {
        return new OpcUAListElementVariableInfo();
    } // CloneOverride


    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<OpcUAListElementVariableInfo>(c =>
        {
            c.NamespaceUri = NamespaceUri;
            c.Identifier = Identifier;
            c.Name = Name;
        }));
    } // CloneProperties

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        // Each missing value adds its own error, and none of them stops the later checks.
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
        else
        {
            // Runs only for a non-blank name, so a blank name gives one error, not two.
            if (!Name.IsValidName())
            {
                messages.AddError(ResourcesHelper.GetValue("OpcUAListElementVariableInfo_NameIsNotValid_MustBeUsableInScriptCode_"));
            }
        }
    } // Validate


    public void ToXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("Variable");
        writer.WriteAttributeString("NamespaceUri", NamespaceUri);
        writer.WriteAttributeString("Identifier", Identifier);
        writer.WriteAttributeString("Name", Name);
        writer.WriteEndElement();
    } // ToXml


    /// <summary>
    /// Joins namespace and identifier with a colon and lower-cases the result in invariant culture,
    /// so "Ns" and "Temp1" give "ns:temp1". The name is not part of it, and two variables differing
    /// only in letter case give the same text.
    /// </summary>
    public override string ToString()
    {
        return (NamespaceUri + ":" + Identifier).ToLowerInvariant();
    } // ToString
} // OpcUAListElementVariableInfo
