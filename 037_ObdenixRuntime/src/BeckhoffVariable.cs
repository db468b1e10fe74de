/*
 * Describes one PLC variable parsed from a Variable XML element: name, path, type name, TwinCAT
 * type category, dimensions text and a selection flag. Each value is held in a field and set
 * through SetProperty.
 */
using System;
using System.Xml.Linq;
using TwinCAT.TypeSystem;

namespace Obdenix.Runtime;

public class BeckhoffVariable : DataElement
{
    private string? _name;

    public String? Name
    {
        get => _name;
        set => SetProperty(value, ref _name, nameof(Name));
    }

    private string? _path;

    public String? Path
    {
        get => _path;
        set => SetProperty(value, ref _path, nameof(Path));
    }

    private string? _dataTypeName;
    public String? DataTypeName
    {
        get => _dataTypeName;
        set => SetProperty(value, ref _dataTypeName, nameof(DataTypeName));
    }

    /// <summary>
    /// Stays at the enum's default until set; FromXml falls back to DataTypeCategory.Unknown when
    /// the attribute is absent.
    /// </summary>
    private DataTypeCategory _dataTypeCategory;
    public DataTypeCategory DataTypeCategory
    {
        get => _dataTypeCategory;
        set => SetProperty(value, ref _dataTypeCategory, nameof(DataTypeCategory));
    }

    /// <summary>
    /// Kept as raw text; nothing here parses it into bounds.
    /// </summary>
    private string? _dimensions;
    public String? Dimensions
    {
        get => _dimensions;
        set => SetProperty(value, ref _dimensions, nameof(Dimensions));
    }

    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(value, ref _isSelected, nameof(IsSelected));
    }

    public static BeckhoffVariable FromXml(XElement element)
    {
        // The element is checked against the name Variable before any attribute is read.
        element.ThrowIfNameAndTypeIsNotValid("Variable");

        // Every string attribute defaults to empty rather than null, and IsSelected defaults to
        // false, so a bare Variable element still yields an object with no null strings.
        var item = new BeckhoffVariable
        {
            // Attributes
            Name = element.AttributeValueOrDefault("Name", string.Empty),
            Path = element.AttributeValueOrDefault("Path", string.Empty),
            DataTypeName = element.AttributeValueOrDefault("DataTypeName", string.Empty),
            DataTypeCategory = element.AttributeValueOrDefault("DataTypeCategory", DataTypeCategory.Unknown),
            Dimensions = element.AttributeValueOrDefault("Dimensions", string.Empty),
            IsSelected = element.AttributeValueOrDefault("IsSelected", false),
        };

        return item;
    }
}
