/*
 * Static list data element that adds three flags, Save, CanRead and CanWrite, to the base list
 * element. Cloning gives the clone its own copies of Columns and Items. FromListElementInfo turns
 * any list element into this type. The XML start element carries each flag only when it is true.
 */
using System;
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels;

[DisplayIcon("pb_datasource_staticlist")]
internal class ObdenixListElementInfo : ListElementInfo
{
    /// <summary>
    /// False unless set; it is copied by cloning and by FromListElementInfo, and written as an
    /// attribute only when true.
    /// </summary>
    private Boolean _save;

    public Boolean Save
    {
        get => _save;
        set => SetProperty(value, ref _save);
    }
    
    private Boolean _canRead;

    public virtual Boolean CanRead
    {
        get => _canRead;
        set => SetProperty(value, ref _canRead);
    }

    private Boolean _canWrite;

    public virtual Boolean CanWrite
    {
        get => _canWrite;
        set => SetProperty(value, ref _canWrite);
    }

    /// <summary>
    /// Clone Me!
    /// </summary>
    /// <returns></returns>
    protected override Object CloneOverride()
    {
        return new ObdenixListElementInfo();
    }

    /// <summary>
    /// Clones the properties.
    /// </summary>
    /// <param name="clone">The clone.</param>
    /// <returns></returns>
    protected override Object CloneProperties(Object clone)
    {
        return base.CloneProperties(clone.As<ObdenixListElementInfo>(c =>
        {
            // Columns and Items are cloned, so edits to the clone's collections do not reach this
            // element.
            c.Columns = Columns.Clone() as ListElementColumnInfoCollection;
            c.Items = Items.Clone() as ObjectElementInfoCollection;
            c.CanRead = CanRead;
            c.CanWrite = CanWrite;
            c.Save = Save;
        }));
    }

    /// <summary>
    /// Builds a new element from any list element by assigning its members. Columns, Events and
    /// Items are the same instances as in the source, not copies, so a change made through one
    /// element shows in the other.
    /// </summary>
    public static ObdenixListElementInfo FromListElementInfo(ListElementInfo element)
    {
        var ret = new ObdenixListElementInfo
            {
                Columns = element.Columns,
                Events = element.Events,
                Items = element.Items,
                Name = element.Name,
                Path = element.Path,
                Licenses = element.Licenses,
                Value = element.Value
            };
        // The flags are copied only from another ObdenixListElementInfo; otherwise they stay
        // false.
        if (element is ObdenixListElementInfo phDataModelElement)
        {
            ret.Save = phDataModelElement.Save;
            ret.CanRead = phDataModelElement.CanRead;
            ret.CanWrite = phDataModelElement.CanWrite;
        }

        return ret;
    }

    /// <summary>
    /// A false flag writes no attribute, so a missing attribute stands for false.
    /// </summary>
    protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
    {
        base.WriteXmlAttributesForStartElement(writer);
        if (this.Save)
        {
            writer.WriteAttributeString("Save", "True");
        }

        if (this.CanRead)
        {
            writer.WriteAttributeString("CanRead", "True");
        }

        if (this.CanWrite)
        {
            writer.WriteAttributeString("CanWrite", "True");
        }
    }
}
