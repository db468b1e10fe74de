/*
 * Holds the editable settings of a gauge control in the designer and turns them into a XAML
 * element. Each property stores its value through SetProperty. The constructor fills in defaults
 * and then calls SetUnchanged, which derived gauges call again after their own overrides. Value,
 * Minimum and Maximum are strings, so each can hold either a number or a binding; Validate checks
 * them, the data-element methods search and rename them, and ToXaml writes them out.
 * CloneProperties, GetPropertiesForGrid and ToXaml each list the gauge properties separately, so a
 * new property has to be added to each of them.
 */
namespace Obdenix.Designer.DataModels;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;

using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using Obdenix.Localization;

using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Views;

#nullable disable
/// <summary>
/// Abstract: ToXaml builds the element name from the runtime type name, so it relies on a concrete
/// subclass such as SfLinearGaugeInfo.
/// </summary>
[AssociatedMock(typeof(SfGaugeMock))]
[AssociatedDialog(typeof(ControlPropertiesDialog))]
internal abstract class SfGaugeInfo : ControlInfo
{
    /// <summary>
    /// Value, Minimum and Maximum are stored as strings so a data-element binding or a script can
    /// stand in place of a number; Validate accepts either form.
    /// </summary>
    private string _value;
    private string _minimum;
    private string _maximum;
    private double _barWidth;
    private bool _showValue;
    private string _valueFont;
    private string _valueFormat;
    private string _emptyBarBrush;
    private string _filledBarBrush;
    private SfGaugeHeaderAlignment _headerAlignment;
    private string _barBorderBrush;
    private double _barBorderThickness;
    private double _barBorderCornerRadius;

    [Display(Name = "_General_Data_Value", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
    [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Number")]
    [DefaultDialog]
    public string Value
    {
        get => _value;
        set => SetProperty(value, ref _value);
    }

    [Display(Name = "_General_Minimum", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(TextPropertyEditor), typeof(NumberOrStringPropertyEditor))]
    [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Number")]
    public string Minimum
    {
        get => _minimum;
        set => SetProperty(value, ref _minimum);
    }

    [Display(Name = "_General_Maximum", GroupName = "_General_General", Order = 6, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(TextPropertyEditor), typeof(NumberOrStringPropertyEditor))]
    [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Number")]
    public string Maximum
    {
        get => _maximum;
        set => SetProperty(value, ref _maximum);
    }

    [Display(Name = "_General_BarWidth", GroupName = "_General_Appearance", Order = 20, ResourceType = typeof(Resources))]
    [Category("App")]
    [ConditionalFormattingProperty]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    [CopyableStyle]
    public double BarWidth
    {
        get => _barWidth;
        // The condition admits zero, any positive value, positive infinity and NaN. A negative
        // value such as -1 fails it, and SetProperty receives the ArgumentOutOfRangeException
        // factory.
        set => SetProperty(value, ref _barWidth, nameof(BarWidth), value is >= 0 or double.NaN, () => new ArgumentOutOfRangeException(nameof(value)));
    }

    [Display(Name = "_General_ShowValue", GroupName = "_General_Appearance", Order = 22, ResourceType = typeof(Resources))]
    [Category("App")]
    [ConditionalFormattingProperty]
    [CopyableStyle]
    public bool ShowValue
    {
        get => _showValue;
        set => SetProperty(value, ref _showValue);
    }

    [Display(Name = "SfGaugeInfo_ValueAlignment", GroupName = "_General_Appearance", Order = 23, ResourceType = typeof(Resources))]
    [Category("App")]
    [CopyableStyle]
    [ItemsSource(typeof(ControlInfoEnumItemsSource<SfGaugeHeaderAlignment>))]
    public SfGaugeHeaderAlignment HeaderAlignment
    {
        get => _headerAlignment;
        set => SetProperty(value, ref _headerAlignment);
    }

    [Display(Name = "_General_ValueFont", GroupName = "_General_Appearance", Order = 24, ResourceType = typeof(Resources))]
    [Category("App")]
    [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
    [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
    [CopyableStyle]
    public string ValueFont
    {
        get => _valueFont;
        set => SetProperty(value, ref _valueFont);
    }

    /// <summary>
    /// The constructor gives ValueFormat no default, so a new gauge starts with null here, unlike
    /// the other properties.
    /// </summary>
    [Display(Name = "_General_ValueFormat", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
    [Category("App")]
    [Editor(typeof(NumberFormatPropertyEditor), typeof(NumberFormatPropertyEditor))]
    [DefaultDialog]
    [CopyableStyle]
    public string ValueFormat
    {
        get => _valueFormat;
        set => SetProperty(value, ref _valueFormat);
    }

    [Display(Name = "_General_EmptyBarColor", GroupName = "_General_Appearance", Order = 25, ResourceType = typeof(Resources))]
    [Category("App")]
    [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
    [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
    [ProjectColor]
    [CopyableStyle]
    public string EmptyBarBrush
    {
        get => _emptyBarBrush;
        set => SetProperty(value, ref _emptyBarBrush);
    }

    [Display(Name = "_General_FilledBarColor", GroupName = "_General_Appearance", Order = 26, ResourceType = typeof(Resources))]
    [Category("App")]
    [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
    [ConditionalFormattingProperty(typeof(ConditionGradientColorEditor))]
    [ProjectColor]
    [CopyableStyle]
    public string FilledBarBrush
    {
        get => _filledBarBrush;
        set => SetProperty(value, ref _filledBarBrush);
    }

    [Display(Name = "_General_BarBorderBrush", GroupName = "_General_Appearance", Order = 27, ResourceType = typeof(Resources))]
    [Category("App")]
    [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
    [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
    [ProjectColor]
    [CopyableStyle]
    public string BarBorderBrush
    {
        get => _barBorderBrush;
        set => SetProperty(value, ref _barBorderBrush);
    }

    [Display(Name = "_General_BarBorderThickness", GroupName = "_General_Appearance", Order = 28, ResourceType = typeof(Resources))]
    [Category("App")]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    [CopyableStyle]
    public double BarBorderThickness
    {
        get => _barBorderThickness;
        set => SetProperty(value, ref _barBorderThickness);
    }

    [Display(Name = "_General_BarBorderCornerRadius", GroupName = "_General_Appearance", Order = 29, ResourceType = typeof(Resources))]
    [Category("App")]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    [CopyableStyle]
    public double BarBorderCornerRadius
    {
        get => _barBorderCornerRadius;
        set => SetProperty(value, ref _barBorderCornerRadius);
    }

    public SfGaugeInfo()
    {
        // These are base defaults; a derived constructor runs after this one and overwrites some
        // of them, for example SfLinearGaugeInfo sets Width to 450 and Height to 90.
        Width = 300;
        Height = 300;
        Margin = new ThicknessInfo(10, 10);
        Padding = new PaddingInfo();
        Value = "0";
        Minimum = "0";
        Maximum = "100";
        BarWidth = 26;
        ShowValue = true;
        ValueFont = DefaultFonts.Default;

        EmptyBarBrush = "#FFE6E6E6";
        FilledBarBrush = "#FF00D8D8";
        HeaderAlignment = SfGaugeHeaderAlignment.Bottom;

        // Copies the empty-bar color string as it is at this point; a later change to
        // EmptyBarBrush does not carry over, so the linear gauge assigns it again after replacing
        // EmptyBarBrush.
        BarBorderBrush = EmptyBarBrush;
        BarBorderThickness = 0;
        BarBorderCornerRadius = 0;

        // Stays after every default assignment so that all of them are included when the state is
        // marked unchanged.
        SetUnchanged();
    }

    protected override object CloneProperties(object clone)
    {
        // The lambda copying the gauge properties onto the clone is an argument, so it is applied
        // before base.CloneProperties copies the inherited ones. A property left out of this block
        // keeps whatever value the clone already holds.
        return base.CloneProperties(
            clone.As<SfGaugeInfo>(c =>
            {
                c.Value = Value;
                c.ValueFormat = ValueFormat;
                c.ShowValue = ShowValue;
                c.Minimum = Minimum;
                c.Maximum = Maximum;
                c.ValueFont = ValueFont;
                c.BarWidth = BarWidth;

                c.EmptyBarBrush = EmptyBarBrush;
                c.FilledBarBrush = FilledBarBrush;
                c.HeaderAlignment = HeaderAlignment;

                c.BarBorderBrush = BarBorderBrush;
                c.BarBorderThickness = BarBorderThickness;
                c.BarBorderCornerRadius = BarBorderCornerRadius;
            })
        );
    }

    public override IList GetPropertiesForGrid(bool isDragging = false)
    {
        // Appends names to the base list, mixing inherited properties (Title, Subtitle,
        // Background, Padding, ShadowDepth) with the gauge ones. A gauge property that is missing
        // here is not added by this override, even if it carries Display attributes.
        var properties = base.GetPropertiesForGrid(isDragging);
        properties.Add(nameof(Title));
        properties.Add(nameof(Subtitle));
        properties.Add(nameof(Background));
        properties.Add(nameof(Padding));
        properties.Add(nameof(Value));
        properties.Add(nameof(ValueFormat));
        properties.Add(nameof(Minimum));
        properties.Add(nameof(Maximum));
        properties.Add(nameof(BarWidth));
        properties.Add(nameof(ShowValue));
        properties.Add(nameof(ValueFont));
        properties.Add(nameof(EmptyBarBrush));
        properties.Add(nameof(FilledBarBrush));
        properties.Add(nameof(HeaderAlignment));
        properties.Add(nameof(ShadowDepth));
        properties.Add(nameof(BarBorderBrush));
        properties.Add(nameof(BarBorderThickness));
        properties.Add(nameof(BarBorderCornerRadius));
        return properties;
    }

    public override IList GetPropertiesOrderForConditionalFormatting()
    {
        // Returns a fresh list holding only FilledBarBrush; the base implementation's list is not
        // consulted.
        List<string> properties =
        [
            nameof(FilledBarBrush)
        ];
        return properties;
    }

    public override void Validate(ValidationResultCollection messages)
    {
        // Base checks run first. Every check below appends to the same collection and none returns
        // early, so one call can report several errors.
        base.Validate(messages);

        // A null or empty string fails at once; otherwise the text must be a binding or convert to
        // a double. For example "42" and a binding both pass, while "abc" adds the error. Minimum
        // and Maximum follow the same rule below.
        if (string.IsNullOrEmpty(Value) ||
            (!BindingHelper.IsBindingExisting(Value) && !Value.TryConvertToDouble(out _)))
        {
            messages.AddError(ResourcesHelper.GetValue("_General_InvalidValueForTheGaugeDiagram"));
        }

        if (string.IsNullOrEmpty(Minimum) ||
            (!BindingHelper.IsBindingExisting(Minimum) && !Minimum.TryConvertToDouble(out _)))
        {
            messages.AddError(ResourcesHelper.GetValue("_General_InvalidMinimumValueForTheGaugeDiagram"));
        }

        if (string.IsNullOrEmpty(Maximum) ||
            (!BindingHelper.IsBindingExisting(Maximum) && !Maximum.TryConvertToDouble(out _)))
        {
            messages.AddError(ResourcesHelper.GetValue("_General_InvalidMaximumValueForTheGaugeDiagram"));
        }

        // Rejects zero as well as negatives, so a width of 0, which the setter allowed, is
        // reported here.
        if (BarWidth <= 0)
        {
            messages.AddError(ResourcesHelper.GetValue("_General_BarWidthMustNotBeNegative_"));
        }

        // Whitespace-only strings count as missing for the font and for both bar colors;
        // BarBorderBrush is not checked.
        if (ValueFont.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue("_General_ValueFontIsNotValid_"));
        }

        if (EmptyBarBrush.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue("_General_EmptyBarColorIsNotValid_"));
        }

        if (FilledBarBrush.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue("_General_FilledBarColorIsNotValid_"));
        }
    }

    public override bool IsDataElementUsed(DataElementInfo element)
    {
        // Only the three value strings are searched; element?.Name passes null when no element is
        // given instead of throwing at this point.
        return BindingHelper.ContainsElementName([Value, Minimum, Maximum], element?.Name, this, true);
    }

    /// <summary>
    /// A style counts as used if its name equals ValueFont exactly (string.Equals is ordinal, so
    /// case matters) or if the conditional formatting rules refer to it.
    /// </summary>
    public override bool IsStyleElementUsed(StyleInfo style)
    {
        // A null ValueFont, which Validate reports, matches no style.
        return string.Equals(ValueFont, style.Name) ||
               BindingHelper.ContainsStyleInConditionalFormatting(style, ConditionalFormatting);
    }

    public override void UpdateStyleReferences(string oldName, string newName)
    {
        // Base references are renamed first, then ValueFont is passed through the helper with the
        // old and new names.
        base.UpdateStyleReferences(oldName, newName);

        ValueFont = BindingHelper.UpdateStyleName(ValueFont, oldName, newName);
    }

    public override IList<string> GetDataElementReferences()
    {
        // Searches the same three strings as IsDataElementUsed, so both methods agree on which
        // elements a gauge refers to.
        return BindingHelper.GetDataElementReferences([Value, Minimum, Maximum], this, true);
    }

    public override void UpdateDataElementReferences(string oldName, string newName)
    {
        // Passes the property names rather than their values, together with this instance, unlike
        // GetDataElementReferences, which passes the strings themselves.
        BindingHelper.UpdateElementName([nameof(Value), nameof(Minimum), nameof(Maximum)], oldName, newName, this, true);
    }

    /// <summary>
    /// The element name drops "Info" from the runtime type name. For example, SfLinearGaugeInfo
    /// becomes controls:ObdenixSfLinearGauge.
    /// </summary>
    public override void ToXaml(XmlTextWriter writer)
    {
        // .. SfGauge start tag and properties
        var gaugeName = $"controls:Obdenix{GetType().Name.Replace("Info", string.Empty)}";
        writer.WriteStartElement(gaugeName);
        // The common ControlInfo attributes are written first, on the element just opened.
        ToXaml(writer, false, true);

        // Scripting
        var sb = new ScriptBinder();
        // When Value holds a script, it is registered on the binder and no Value attribute is
        // written; otherwise it is written as a binding string. Minimum and Maximum are always
        // written as binding strings, without the script check.
        if (sb.IsScriptDefined(Value))
        {
            sb.BindToProperty(nameof(Value), Value);
        }
        else
        {
            writer.WriteAttributeString(nameof(Value), ToXamlBindingString(Value));
        }
        writer.WriteAttributeString(nameof(ValueFormat), ValueFormat);
        writer.WriteAttributeString(nameof(Minimum), ToXamlBindingString(Minimum));
        writer.WriteAttributeString(nameof(Maximum), ToXamlBindingString(Maximum));

        // Invariant culture fixes the decimal separator, so 26.5 is written as "26.5" even where
        // the UI culture uses a comma.
        writer.WriteAttributeString(nameof(BarWidth), BarWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
        // Writes "True" or "False"; HeaderAlignment below is written by its enum name, such as
        // "Bottom".
        writer.WriteAttributeString(nameof(ShowValue), ShowValue.ToString());
        writer.WriteAttributeString(nameof(ValueFont), ValueFont);
        writer.WriteAttributeString(nameof(EmptyBarBrush), EmptyBarBrush);
        writer.WriteAttributeString(nameof(HeaderAlignment), HeaderAlignment.ToString());

        writer.WriteAttributeString(nameof(BarBorderBrush), BarBorderBrush);
        writer.WriteAttributeString(nameof(BarBorderThickness), BarBorderThickness.ToString(System.Globalization.CultureInfo.InvariantCulture));
        writer.WriteAttributeString(nameof(BarBorderCornerRadius), BarBorderCornerRadius.ToString(System.Globalization.CultureInfo.InvariantCulture));

        // A gradient is not written as a plain FilledBarBrush attribute. It goes into the attached
        // controls:ObdenixXaml.SolidOrGradientSetting, whose value is "FilledBarBrush:" followed
        // by the gradient string.
        if (ColorHelper.IsGradientString(FilledBarBrush))
        {
            writer.WriteAttributeString("controls:ObdenixXaml.SolidOrGradientSetting", $"{nameof(FilledBarBrush)}:{FilledBarBrush}");
        }
        else
        {
            writer.WriteAttributeString(nameof(FilledBarBrush), FilledBarBrush);
        }

        // The binder is passed on after all attributes, carrying the Value script registered above
        // if there was one.
        ToXaml(writer, sb);

        WriteEndElement(writer);
    }
}
