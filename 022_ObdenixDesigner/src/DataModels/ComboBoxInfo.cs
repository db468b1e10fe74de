/*
 * Models a drop-down control in the designer and turns it into XAML. It holds a data source, a
 * selected value, an optional display column and appearance settings, with defaults drawn from the
 * theme's text box settings. Cloning, validation, the property grid list and data-element
 * reference tracking each handle this type's own properties and defer to the base class for the
 * rest. ToXaml reads the current package from ObjectContext, so that package must be set before
 * export; a Source binding is written only when it names a list element that has columns.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Windows;
using DesignerTemplates = Obdenix.Designer.UI.DesignerTemplates;

namespace Obdenix.Designer.DataModels;

[DebuggerDisplay("ComboBox: {Source}")]
[AssociatedMock(typeof(ComboBoxMock))]
[AssociatedVisual(typeof(Controls.ComboBoxItem))]
[DisplayIcon("pb_control_drop_down")]
[AssociatedDialog(typeof(ControlPropertiesDialog))]
[LocalizedDisplayName("_General_DropDown")]
[AssociatedEvent("SelectionChanged", typeof(RoutedEventArgsMock))]
[PbControlEditor(typeof(ComboBoxInfoEditor), typeof(MultipleComboBoxInfoEditor))]
internal class ComboBoxInfo : ControlInfo, IFontBasedControl
{
    private string _source;
    private string _font;
    private bool _isEnabled;
    private CornerRadius _cornerRadius;
    private string _borderBrush;
    private double _borderThickness;
    private string _selectedValue;
    private string _displayColumnName;
    private bool _getDisplayValueFromDifferentColumn;

    [Display(Name = "_General_DataSource", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
    [System.ComponentModel.Category("Gen")]
    [System.ComponentModel.Editor(typeof(ItemsSourcePropertyEditor), typeof(ItemsSourcePropertyEditor))]
    [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Columns")]
    [DefaultDialog]
    public string Source
    {
        get { return _source; }
        // A null value is stored as an empty string, so Source reads back non-null once
        // constructed. Validate still rejects a blank or whitespace value.
        set { SetProperty(value ?? string.Empty, ref _source); }
    }
    [Display(Name = "_General_Data_Value", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
    [System.ComponentModel.Category("Gen")]
    [System.ComponentModel.Editor(typeof(ComboBoxPropertyEditor), typeof(ComboBoxPropertyEditor))]
    [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "TypeBasedFilter;Source")]
    public string SelectedValue
    {
        get { return _selectedValue; }
        // Unlike Source, a null value is stored as given; ToXaml writes nothing for it unless it
        // parses as a binding or is non-empty.
        set { SetProperty(value, ref _selectedValue); }
    }

    [System.ComponentModel.Category("Gen")]
    public string DisplayColumnName
    {
        get { return _displayColumnName; }
        set { SetProperty(value, ref _displayColumnName); }
    }

    /// <summary>
    /// Acts as a switch for DisplayColumnName: ToXaml writes the column name only while this is
    /// true, so setting the name alone changes no output.
    /// </summary>
    [System.ComponentModel.Category("Gen")]
    public bool GetDisplayValueFromDifferentColumn
    {
        get { return _getDisplayValueFromDifferentColumn; }
        set { SetProperty(value, ref _getDisplayValueFromDifferentColumn); }
    }


    [Display(Name = "_General_Font", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
    [System.ComponentModel.Category("App")]
    [System.ComponentModel.Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
    [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
    [CopyableStyle]
    public string Font
    {
        get { return _font; }
        set { SetProperty(value, ref _font); }
    }

    [Display(Name = "_General_CornerRadius", GroupName = "_General_Appearance", Order = 19, ResourceType = typeof(Resources))]
    [System.ComponentModel.Category("App")]
    [ConditionalFormattingProperty(typeof(ConditionCornerRadiusEditor))]
    [CopyableStyle]
    public CornerRadius CornerRadius
    {
        get => _cornerRadius;
        set => SetProperty(value, ref _cornerRadius);
    }

    [Display(Name = "_General_BorderColor", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
    [System.ComponentModel.Category("App")]
    [ProjectColor]
    [System.ComponentModel.Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
    [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
    [CopyableStyle]
    public string BorderBrush
    {
        get { return _borderBrush; }
        set { SetProperty(value, ref _borderBrush); }
    }

    [Display(Name = "_General_BorderSize", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources))]
    [System.ComponentModel.Category("App")]
    [System.ComponentModel.Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    [ConditionalFormattingProperty(typeof(ConditionNonNegativeIntegerUpDownEditor))]
    [CopyableStyle]
    public double BorderThickness
    {
        get { return _borderThickness; }
        set { SetProperty(value, ref _borderThickness); }
    }

    [Display(Name = "_General_IsEnabled", GroupName = "_General_Layout", Order = 5, ResourceType = typeof(Resources))]
    [System.ComponentModel.Category("Lay")]
    [ConditionalFormattingProperty(typeof(ConditionBooleanPropertyEditor))]
    [CopyableStyle]
    public bool IsEnabled
    {
        get { return _isEnabled; }
        set { SetProperty(value, ref _isEnabled); }
    }

    /// <summary>
    /// The border, corner and background defaults come from the theme's text box settings rather
    /// than fixed values, so a new drop-down follows whatever the package theme sets for text
    /// boxes.
    /// </summary>
    public ComboBoxInfo()
    {
        Source = string.Empty;
        Font = DefaultFonts.Default;
        Width = 350;
        Height = 60;
        Margin = new ThicknessInfo(10, 10);
        ShadowDepth = 0;
        IsEnabled = true;
        Padding = new PaddingInfo();
        // Left padding can only be set after a fresh PaddingInfo is assigned, so these two steps
        // must stay in this order.
        Padding.Left = 5;
        SelectedValue = string.Empty;
        Background = DesignerTemplates.PackageThemeService.TextBox.InnerBackground;
        CornerRadius = new CornerRadius(DesignerTemplates.PackageThemeService.TextBox.CornerRadius);
        BorderBrush = DesignerTemplates.PackageThemeService.TextBox.BorderColor;
        BorderThickness = DesignerTemplates.PackageThemeService.TextBox.BorderSize;
        DisplayColumnName = string.Empty;
        GetDisplayValueFromDifferentColumn = false;
    }

    /// <summary>
    /// Returns a bare instance carrying constructor defaults; CloneProperties then overwrites those
    /// defaults with this control's values.
    /// </summary>
    protected override object CloneOverride()
    {
        return new ComboBoxInfo();
    }

    protected override object CloneProperties(object clone)
    {
        // Only the properties declared in this class are copied here, and base.CloneProperties
        // copies the inherited ones. A property added to this class must also be added here, or
        // its clones keep the constructor default.
        return base.CloneProperties(clone.As<ComboBoxInfo>(c =>
        {
            c.Source = Source;
            c.Font = Font;
            c.CornerRadius = CornerRadius;
            c.BorderBrush = BorderBrush;
            c.BorderThickness = BorderThickness;
            c.IsEnabled = IsEnabled;
            c.SelectedValue = SelectedValue;
            c.DisplayColumnName = DisplayColumnName;
            c.GetDisplayValueFromDifferentColumn = GetDisplayValueFromDifferentColumn;
        }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        // Only a missing data source is reported; an empty SelectedValue or display column passes.
        if (Source.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue("ComboBoxInfo_DataSourceForThe_Dropdown_ControlIsMissing_"));
        }
    }

    /// <summary>
    /// Entries are appended after the base entries and are plain strings. They must stay in step
    /// with the property names when a property is renamed.
    /// </summary>
    public override System.Collections.IList GetPropertiesForGrid(bool isDragging = false)
    {
        var items = base.GetPropertiesForGrid(isDragging);
        items.Add("Source");
        items.Add("Font");
        items.Add("Background");
        items.Add("ShadowDepth");
        items.Add("Padding");
        items.Add("CornerRadius");
        items.Add("BorderBrush");
        items.Add("BorderThickness");
        items.Add("IsEnabled");
        items.Add("SelectedValue");
        items.Add("DisplayColumnName");
        items.Add("GetDisplayValueFromDifferentColumn");

        // Lists the event entry beside the properties so the SelectionChanged event from the class
        // attributes can be handled in the grid.
        items.Add("SelectionChangedEvent");

        return items;
    }

    public override bool IsDataElementUsed(DataElementInfo element)
    {
        // Source and SelectedValue are the only properties searched. A null element passes a null
        // name through instead of throwing here.
        return BindingHelper.ContainsElementName(new[] { Source, SelectedValue }, element?.Name, this, true);
    }

    public override bool IsStyleElementUsed(StyleInfo style)
    {
        // A style counts as used when Font names it exactly or when any conditional formatting
        // rule refers to it.
        return string.Equals(Font, style.Name)
            || BindingHelper.ContainsStyleInConditionalFormatting(style, ConditionalFormatting);
    }

    public override System.Collections.Generic.IList<string> GetDataElementReferences()
    {
        return BindingHelper.GetDataElementReferences(new[] { Source, SelectedValue }, this, true);
    }

    public override void UpdateDataElementReferences(string oldName, string newName)
    {
        // Passes property names rather than their values, unlike the two lookups above, so that
        // the helper can write the renamed binding back. All three must cover the same two
        // properties.
        BindingHelper.UpdateElementName(new[] { "Source", "SelectedValue" }, oldName, newName, this, true);
    }

    public override void ToXaml(System.Xml.XmlTextWriter writer)
    {
        // Every attribute must be written while the start tag is still open, so all attributes
        // here come before the closing ToXaml call that may write more content.
        writer.WriteStartElement("controls:ObdenixComboBox");
        ToXamlWithoutShadowControl(writer);

        var scriptBinder = new ScriptBinder();
        var currentPackage = ObjectContext.Get<PackageInfo>();

        // A Source attribute is written only for a parsed binding whose element is a list with at
        // least one column; in any other case it is left out entirely. For example, element Orders
        // with path Name gives Source="{Binding Orders}" and Column="Name", since the doubled
        // braces are escapes in the format pattern.
        var binding = Controls.DesignerBinding.Parse(Source, false);
        if (binding != null
            && currentPackage.Data.Elements[binding.ElementName] is ListElementInfo element
            && element.Columns != null && element.Columns.Count > 0)
        {
            writer.WriteAttributeString("Source", "{{Binding {0}}}".ReplaceWith(binding.ElementName));
            if (!string.IsNullOrEmpty(binding.Path))
            {
                writer.WriteAttributeString("Column", binding.Path);
            }
        }

        // A parsable binding is written in its XAML binding form; anything else that is non-empty
        // is written as a literal value.
        binding = Controls.DesignerBinding.Parse(SelectedValue, false);
        if (binding != null)
        {
            writer.WriteAttributeString("SelectedValue", binding.ToXamlBindingString());
        }
        else if (SelectedValue.IsNotNullOrEmpty())
        {
            writer.WriteAttributeString("SelectedValue", SelectedValue);
        }

        if (!string.IsNullOrEmpty(Font))
        {
            writer.WriteAttributeString("Font", Font);
        }

        // Written only when the control is disabled; an enabled control has no attribute.
        if (!IsEnabled)
        {
            writer.WriteAttributeString("IsEnabled", "False");
        }

        // Always written, even when the radius is zero.
        writer.WriteAttributeString("CornerRadius", CornerRadius.ToString());

        // Zero passes the test, so with the constructor default the attribute is written as "0";
        // only a negative depth is left out.
        if (ShadowDepth >= 0)
        {
            writer.WriteAttributeString("ShadowDepth", ShadowDepth.ToString());
        }

        if (BorderBrush.IsNotNullOrWhiteSpace())
        {
            writer.WriteAttributeString("BorderBrush", BorderBrush);
        }

        // As with ShadowDepth, a thickness of zero is still written, and only a negative value is
        // skipped.
        if (BorderThickness >= 0)
        {
            writer.WriteAttributeString("BorderThickness", BorderThickness.ToString());
        }

        // Both conditions must hold: the switch set and a non-blank name. A name left over after
        // the switch is turned off is not written.
        if (GetDisplayValueFromDifferentColumn && DisplayColumnName.IsNotNullOrWhiteSpace())
        {
            writer.WriteAttributeString("DisplayColumnName", DisplayColumnName);
        }

        // The script binder created above is handed on here, then WriteEndElement closes the
        // element opened at the start.
        ToXaml(writer, scriptBinder);
        WriteEndElement(writer);
    }
}
