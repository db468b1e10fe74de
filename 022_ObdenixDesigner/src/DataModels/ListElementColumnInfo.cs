/*
 * Describes one column of a list data source: an element name, a display name, a value type, an
 * optional default and an optional constraint. The type decides both the .NET type reported for
 * the column and the kind of value element CreateProperty builds, which parses incoming values
 * with the invariant culture. ToXml writes the column as a Column element whose shape changes with
 * which of those settings differ from their defaults.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels.Core;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

namespace Obdenix.Designer.DataModels;

[DebuggerDisplay("{ElementName} ({Name})")]
public class ListElementColumnInfo : InfoObject
{
    private string _name;
    private string _elementName;
    private DataElementInfoTypes _dataType;
    private object _defaultValue;
    private DataElementConstraint _constraint;

    /// <summary>
    /// The getter falls back to ElementName only while _name is null. The setter turns null into an
    /// empty string, so assigning null gives an empty Name rather than the fallback.
    /// </summary>
    public string Name
    {
        get => _name ?? _elementName;
        set => SetProperty(value ?? string.Empty, ref _name, nameof(Name));
    }

    public string ElementName
    {
        get => _elementName;
        set => SetProperty(value ?? string.Empty, ref _elementName, nameof(ElementName));
    }

    public DataElementInfoTypes DataType
    {
        get => _dataType;
        set => SetProperty(value, ref _dataType, nameof(DataType));
    }

    public object DefaultValue
    {
        get => _defaultValue;
        set => SetProperty(value, ref _defaultValue, nameof(DefaultValue));
    }

    public DataElementConstraint Constraint
    {
        get => _constraint;
        set => SetProperty(value, ref _constraint, nameof(Constraint));
    }

    public ListElementColumnInfo()
    {
        // String is the default type, and ToXml omits the DataType attribute for it.
        DataType = DataElementInfoTypes.String;
        SetUnchanged();
    }

    protected override object CloneOverride()
    {
        return new ListElementColumnInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<ListElementColumnInfo>(
            c =>
            {
                // The resolved Name is copied, so a clone of a column whose Name was never set
                // stores a Name equal to ElementName explicitly.
                c.Name = Name;
                c.ElementName = ElementName;
                c.DataType = DataType;
                c.DefaultValue = DefaultValue;
                c.Constraint = Constraint;
            }));
    }

    /// <summary>
    /// Creates a value holder of the column type with a neutral default: 0, false or an empty
    /// string.
    /// </summary>
    /// <summary>
    /// Gets the .NET type of the column's values: double for numbers, bool for booleans, string
    /// for the rest.
    /// </summary>
    public Type ToClrType()
    {
        switch (DataType)
        {
            case DataElementInfoTypes.Number:
                return typeof(double);
            case DataElementInfoTypes.Boolean:
                return typeof(bool);
            default:
                return typeof(string);
        }
    }

    /// <summary>
    /// Delegates to CreateProperty(object) with 0d, false or an empty string, each of which parses
    /// cleanly for its type.
    /// </summary>
    public DataElementInfo CreateProperty()
    {
        switch (DataType)
        {
            case DataElementInfoTypes.Number:
                return CreateProperty(0d);
            case DataElementInfoTypes.Boolean:
                return CreateProperty(false);
            default:
                return CreateProperty(string.Empty);
        }
    }

    /// <summary>
    /// Parses the string form of value into the column type. When parsing fails and throwException
    /// is false, the out variable keeps the default TryParse leaves it, so "abc" gives a
    /// NumberElementInfo of 0 and "1" for a Boolean column gives false; null behaves the same way.
    /// Any other type keeps the text and turns null into an empty string.
    /// </summary>
    public DataElementInfo CreateProperty(object value, bool throwException = false)
    {
        switch (DataType)
        {
            case DataElementInfoTypes.Number:
                if (!double.TryParse(value?.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var numberValue) && throwException)
                {
                    throw new InvalidCastException("Unable to convert value into a double value.");
                }

                return new NumberElementInfo
                {
                    Name = Name,
                    Value = numberValue
                };

            case DataElementInfoTypes.Boolean:
                // bool.TryParse accepts only True or False, ignoring case and surrounding white
                // space.
                if (!bool.TryParse(value?.ToString(), out var boolValue) && throwException)
                {
                    throw new InvalidCastException("Unable to convert value into a boolean value.");
                }
                return new BooleanElementInfo
                {
                    Name = Name,
                    Value = boolValue
                };

            default:
                return new StringElementInfo
                {
                    Name = Name,
                    Value = value?.ToString() ?? string.Empty
                };
        }
    }

    public void ToXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("Column");
        // Name is written only when it differs from ElementName. For example, Name "Price" with
        // ElementName "price" writes both, while equal values write only the element name.
        if (!Name.IsNullOrEmpty() && Name != ElementName)
        {
            writer.WriteAttributeString("Name", Name);
        }

        // DBNull counts as no default, so neither it nor null produces an attribute.
        if (DefaultValue != null && DefaultValue != DBNull.Value)
        {
            writer.WriteAttributeString("DefaultValue", DefaultValue.ToString());
        }

        if (DataType != DataElementInfoTypes.String)
        {
            writer.WriteAttributeString("DataType", DataType.ToString());
        }

        // Without a constraint, the element name is the text of Column, e.g.
        // <Column>Subject</Column>. With a constraint, it moves into an ElementName attribute and
        // a Constraint child element follows.
        if (Constraint == null)
        {
            writer.WriteString(ElementName);
        }
        else
        {
            writer.WriteAttributeString("ElementName", ElementName);
            writer.WriteStartElement("Constraint");
            writer.WriteAttributeString("Type", Constraint.Type.ToString());
            switch (Constraint.Type)
            {
                case ConstraintType.StringConstraint:
                    var constraint = (StringElementConstraint)Constraint;
                    // A string array becomes a Values list, with null entries written empty. A
                    // single string is written as a Regex attribute. Any other Values leaves the
                    // constraint with only its Type attribute.
                    if (constraint.Values is string[] stringArray)
                    {
                        writer.WriteStartElement("Values");
                        foreach (var value in stringArray)
                        {
                            writer.WriteStartElement("Value");
                            writer.WriteString(value ?? string.Empty);
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }
                    else if (constraint.Values is string)
                    {
                        writer.WriteAttributeString("Regex", constraint.Values.ToString());
                    }

                    break;
                case ConstraintType.NumberConstraint:
                    var c = (NumberElementConstraint)Constraint;
                    // Number bounds are written with the invariant culture, so decimal separators
                    // do not depend on the machine.
                    writer.WriteAttributeString("Min", Convert.ToString(c.Min, CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Max", Convert.ToString(c.Max, CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("TickSize", Convert.ToString(c.TickSize, CultureInfo.InvariantCulture));
                    break;
            }

            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }
}
