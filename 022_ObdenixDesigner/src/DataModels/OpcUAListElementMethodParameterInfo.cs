/*
 * Holds one OPC UA method parameter as a name, a type and a description, with change-tracked
 * properties, cloning, validation and XML output. ToXml writes a Parameter element with only the
 * name and type; the description is not written.
 */
using System.Diagnostics;
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels;

/// <summary>
/// The debugger shows name, type and description side by side.
/// </summary>
[DebuggerDisplay("{Name} {Type} {Description}")]
internal class OpcUAListElementMethodParameterInfo : InfoObject
{
    private string _name;

    public string Name
    {
        get => _name;
        set => SetProperty(value, ref _name);
    }

    private string _type;

    public string Type
    {
        get => _type;
        set => SetProperty(value, ref _type);
    }

    private string _description;

    public string Description
    {
        get => _description;
        set => SetProperty(value, ref _description);
    }

    public OpcUAListElementMethodParameterInfo()
    {
        // Marks the new object as unchanged, so creating it counts as no edit.
        SetUnchanged();
    }
    
    protected override object CloneOverride()
    {
        return new OpcUAListElementMethodParameterInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<OpcUAListElementMethodParameterInfo>(c =>
        {
            c.Name = Name;
            c.Type = Type;
            c.Description = Description;
        }));
    }

    /// <summary>
    /// A blank name and a blank type each add their own error, so both can appear at once.
    /// </summary>
    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        if (Name.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue("OpcUAListElementMethodParameterInfo_MethodParameterNameIsNotDefinedForOPCUAList_"));
        }

        if (Type.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue("OpcUAListElementMethodParameterInfo_MethodParameterTypeIsNotDefinedForOPCUAList_"));
        }
    }

    public void ToXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("Parameter");
        writer.WriteAttributeString("Name", Name);
        writer.WriteAttributeString("Type", Type);
        writer.WriteEndElement();
    } // ToXml
} // OpcUAListElementMethodParameterInfo
