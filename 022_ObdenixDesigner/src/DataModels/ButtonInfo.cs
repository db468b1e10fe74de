/*
 * Models a standard button in the designer: caption, font, colours, border, corner radius, enabled
 * flag, icon and text alignment, with defaults taken from PackageThemeService.Button. The icon
 * comes either from inline XAML text or from a project resource. Each of the two setters clears
 * the other, so after either one runs at most one source is set. Clones copy these settings, and
 * the data and style lookups cover Text and Font. ToXaml writes everything as a
 * controls:ObdenixButton element, deriving indicator size and colours from Height and Background,
 * then hands a ScriptBinder to the base overload and closes the element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Windows;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using ProjectColorsConverters = Obdenix.Designer.Utility.ProjectColorsConverters;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels;

/// <summary>
/// Designer model of a standard button. It holds text, font, colours, border, icon and alignment
/// settings and writes them out as a ObdenixButton element.
/// </summary>
[DebuggerDisplay("PBButton")]
[LocalizedDisplayName(nameof(Resources._General_Button))]
[DisplayIcon("pb_control_button")]
[AssociatedMock(typeof(ButtonMock))]
[AssociatedVisual(typeof(ButtonItem))]
[AssociatedDialog(typeof(ControlPropertiesDialog))]
[AssociatedEvent(
    "Tapped",
    typeof(RoutedEventArgsMock))]
[PbControlEditor(typeof(ButtonInfoEditor), typeof(MultipleButtonInfoEditor))]
internal class ButtonInfo : ControlInfo, IFontBasedControl
{
    /// <summary>
    /// Backs the overridden Background; its setter stores null as an empty string.
    /// </summary>
    private string _background;
    private string _text;
    private string _font;
    /// <summary>
    /// Defaults to true in the constructor; ToXaml writes the attribute only when it is false.
    /// </summary>
    private bool _isEnabled;
    private CornerRadius _cornerRadius;
    private string _borderBrush;
    private double _borderThickness;
    /// <summary>
    /// Filled from the part after ';' when IconXaml is given a combined value, and copied
    /// separately by CloneProperties.
    /// </summary>
    private string _iconName;
    private string _iconXaml;
    /// <summary>
    /// Alternative icon source to _iconXaml; each of the two property setters nulls the other one's
    /// field.
    /// </summary>
    private ResourceInfo _iconResource;
    private ButtonInfoIconPositions _iconPosition;
    private double _iconSize;
    private Thickness _iconPadding;
    private TextAlignment _align;

    [Display(
        ResourceType = typeof(Resources),
        Name = nameof(Resources._General_Data_Text),
        GroupName = nameof(Resources._General_General),
        Order = 3)]
    [Category("Gen")]
    [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
    [ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor))]
    [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
    [DefaultDialog]
    public string Text
    {
        get => _text;
        // Null is coerced to an empty string, so once the constructor has run Text is never null.
        set => SetProperty(
            value ?? string.Empty,
            ref _text);
    }


    [Display(
        GroupName = nameof(Resources._General_Appearance),
        ResourceType = typeof(Resources),
        Name = nameof(Resources._General_BackgroundColor),
        Order = 15)]
    [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
    [ConditionalFormattingProperty(typeof(ConditionGradientColorEditor))]
    [ProjectColor]
    [CopyableStyle]
    public override string Background
    {
        get => _background;
        // Null is stored as an empty string. ToXaml treats empty, whitespace, "Transparent",
        // "#00000000" and gradient values alike when choosing indicator colours.
        set => SetProperty(
            value ?? string.Empty,
            ref _background);
    }

    [Display(
        ResourceType = typeof(Resources),
        Name = nameof(Resources._General_Font),
        GroupName = nameof(Resources._General_Appearance),
        Order = 0)]
    [Category("App")]
    [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
    [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
    [CopyableStyle]
    public string Font
    {
        get => _font;
        set => SetProperty(value, ref _font);
    }

    /// <summary>
    /// Unlike the icon properties that follow, this has no display or editor attributes and is not
    /// in the grid list. It is set by IconXaml's setter and by CloneProperties.
    /// </summary>
    public string IconName
    {
        get => _iconName;
        set => SetProperty(value, ref _iconName);
    }

    [Display(
        GroupName = nameof(Resources._General_General),
        ResourceType = typeof(Resources),
        Name = nameof(Resources._General_Icon),
        Description = nameof(Resources.IconViewInfo_DefaultOrMainIcon),
        Order = 3)]
    [Category("Gen")]
    [Editor(typeof(IconPropertyEditor), typeof(IconPropertyEditor))]
    [ConditionalFormattingProperty(typeof(ConditionIconEditor))]
    [ProjectColor(typeof(ProjectColorsConverters.IconViewColorConvertor))]
    public string IconXaml
    {
        get => _iconXaml;
        set
        {
            // Setting inline XAML always drops any resource icon, even when value is null, which
            // keeps the two icon sources exclusive.
            SetProperty<ResourceInfo>(null, ref _iconResource, "IconResource");
            // A combined value is split on ';'. For "xaml;name", "name" becomes IconName and only
            // "xaml" is stored. With "a;b;c", IconName is "b", IconXaml is "a" and "c" is dropped.
            // Without a ';', IconName is left unchanged. Either way, the stored IconXaml never
            // contains ';'.
            if (value != null && value.Contains(';'))
            {
                string[] iconParts = value.Split(';');
                SetProperty(iconParts[1], ref _iconName, "IconName");
                SetProperty(iconParts[0], ref _iconXaml, "IconXaml");
            }
            else
            {
                SetProperty(value, ref _iconXaml, "IconXaml");
            }
        }
    }

    [Display(
        ResourceType = typeof(Resources),
        Name = nameof(Resources._General_IconFromResources),
        GroupName = nameof(Resources._General_Appearance),
        Order = 2)]
    [Category("App")]
    [Editor(typeof(ResourcePropertyEditor), typeof(ResourcePropertyEditor))]
    [ConditionalFormattingProperty(typeof(ConditionResourcePropertyEditor), "ResourceID")]
    public ResourceInfo IconResource
    {
        get => _iconResource;
        set
        {
            // Setting a resource clears the inline XAML but leaves IconName as it was.
            SetProperty<string>(null, ref _iconXaml, "IconXaml");
            this.SetProperty(value, ref _iconResource, nameof(this.IconResource));
        }
    }

    [Display(
           GroupName = nameof(Resources._General_Appearance),
           ResourceType = typeof(Resources),
          Name = nameof(Resources.ButtonInfo_IconPosition),
          Order = 3)]
    [Category("App")]
    [ItemsSource(typeof(ControlInfoEnumItemsSource<ButtonInfoIconPositions>))]
    [ConditionalFormattingProperty(typeof(ConditionEnumEditor))]
    [CopyableStyle]
    public ButtonInfoIconPositions IconPosition
    {
        get => _iconPosition;
        set => SetProperty(value, ref _iconPosition, nameof(this.IconPosition));
    }

    [Display(
        GroupName = nameof(Resources._General_Appearance),
        ResourceType = typeof(Resources),
        Name = nameof(Resources.SfChartLegendInfo_IconSize),
        Order = 4)]
    [Category("App")]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    [ConditionalFormattingProperty(typeof(ConditionNonNegativeDoubleUpDownEditor))]
    [CopyableStyle]
    public double IconSize
    {
        get => _iconSize;
        set => SetProperty(value, ref _iconSize, nameof(this.IconSize));
    }

    [Display(
        GroupName = nameof(Resources._General_Appearance),
        ResourceType = typeof(Resources),
        Name = nameof(Resources.ButtonInfo_IconPadding),
        Order = 45)]
    [Category("App")]
    [Editor(typeof(PaddingPropertyEditor), typeof(PaddingPropertyEditor))]
    [ConditionalFormattingProperty(typeof(ConditionPaddingEditor))]
    [CopyableStyle]
    public Thickness IconPadding
    {
        get => _iconPadding;
        set => SetProperty(value, ref _iconPadding, nameof(this.IconPadding));
    }

    [Display(
        GroupName = nameof(Resources._General_Appearance),
        ResourceType = typeof(Resources),
        Name = nameof(Resources._General_CornerRadius),
        Order = 19)]
    [Category("App")]
    [ConditionalFormattingProperty(typeof(ConditionCornerRadiusEditor))]
    [CopyableStyle]
    public CornerRadius CornerRadius
    {
        get => _cornerRadius;
        set => SetProperty(
            value,
            ref _cornerRadius);
    }

    [Display(
        GroupName = nameof(Resources._General_Appearance),
        ResourceType = typeof(Resources),
        Name = nameof(Resources._General_BorderColor),
        Order = 17)]
    [Category("App")]
    [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
    [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
    [ProjectColor]
    [CopyableStyle]
    public string BorderBrush
    {
        get => _borderBrush;
        set => SetProperty(value, ref _borderBrush);
    }

    [Display(
        GroupName = nameof(Resources._General_Appearance),
        ResourceType = typeof(Resources),
        Name = nameof(Resources._General_BorderSize),
        Order = 18)]
    [Category("App")]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    [ConditionalFormattingProperty(typeof(ConditionNonNegativeDoubleUpDownEditor))]
    [CopyableStyle]
    public double BorderThickness
    {
        get => _borderThickness;
        set => SetProperty(value, ref _borderThickness);
    }

    [Display(
        ResourceType = typeof(Resources),
        Name = nameof(Resources._General_AlignHorizontal))]
    [Category("App")]
    [ItemsSource(typeof(ControlInfoEnumItemsSource<TextAlignment>))]
    [CopyableStyle]
    public TextAlignment Align
    {
        get => _align;
        set => SetProperty(value, ref _align, nameof(this.Align));
    }

    [Display(
     ResourceType = typeof(Resources),
     Name = nameof(Resources._General_IsEnabled),
         GroupName = nameof(Resources._General_Layout),
     Order = 5)]
    [Category("Lay")]
    [ConditionalFormattingProperty(typeof(ConditionBooleanEditor))]
    [CopyableStyle]
    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(value, ref _isEnabled, nameof(this.IsEnabled));
    }

    public ButtonInfo()
    {
        // Font, background, corner radius, border colour and border size come from the theme.
        // ShadowDepth starts at 0, which ToXaml writes because only negative depths are skipped.
        // IconPadding pads only the right side, by 15, and the icon starts at TextLeft.
        this.Text = "Click Me";
        this.Width = 300;
        this.Height = 60;
        this.Font = PackageThemeService.Button.Font;
        this.Margin = new ThicknessInfo(10, 10);
        this.Background = PackageThemeService.Button.BackgroundColor;
        this.CornerRadius = new CornerRadius(PackageThemeService.Button.CornerRadius);
        this.ShadowDepth = 0;
        this.BorderBrush = PackageThemeService.Button.BorderColor;
        this.BorderThickness = PackageThemeService.Button.BorderSize;
        this.IsEnabled = true;
        this.Padding = new PaddingInfo { Top = 0, Left = 20, Right = 20, Bottom = 0 };
        this.IconPosition = ButtonInfoIconPositions.TextLeft;
        this.IconSize = 40;
        this.IconPadding = new Thickness(0, 0, 15, 0);
        this.Align = TextAlignment.Center;
    }

    protected override object CloneOverride()
    {
        return new ButtonInfo();
    }

    protected override object CloneProperties(object clone)
    {
        // The lambda copies this type's settings onto the clone before the clone goes to the base
        // method. Background is not among the lambda's assignments.
        return base.CloneProperties(clone.As<ButtonInfo>(c =>
                {
                    c.Text = this.Text;
                    c.Font = this.Font;
                    c.CornerRadius = this.CornerRadius;
                    c.BorderBrush = this.BorderBrush;
                    c.BorderThickness = this.BorderThickness;
                    c.IsEnabled = this.IsEnabled;
                    // IconResource is copied before IconXaml and each is guarded for null, because
                    // assigning either one, even null, clears the other on the clone.
                    if (this.IconResource != null) { c.IconResource = this.IconResource.Clone() as ResourceInfo; }
                    if (this.IconXaml != null) { c.IconXaml = this.IconXaml; }
                    c.IconPosition = this.IconPosition;
                    c.IconSize = this.IconSize;
                    c.IconPadding = this.IconPadding;
                    // The stored IconXaml never contains ';', so copying it does not set IconName
                    // on the clone; this line carries the name over.
                    c.IconName = this.IconName;
                    c.Align = this.Align;
                }));
    }

    public override IList GetPropertiesForGrid(bool isDragging = false)
    {
        // Names are appended after the base entries. IconXaml, IconSize, IconPadding and IconName
        // are not among them, while "TappedEvent" is added as a literal string.
        var props = base.GetPropertiesForGrid(isDragging);
        props.Add(nameof(Text));
        props.Add(nameof(Font));
        props.Add(nameof(Background));
        props.Add(nameof(ShadowDepth));
        props.Add(nameof(Padding));
        props.Add(nameof(CornerRadius));
        props.Add(nameof(BorderBrush));
        props.Add(nameof(BorderThickness));
        props.Add(nameof(IsEnabled));
        props.Add(nameof(IconResource));
        props.Add(nameof(IconPosition));
        props.Add("TappedEvent");
        props.Add(nameof(Align));
        return props;
    }

    public override bool IsDataElementUsed(DataElementInfo element)
    {
        // Only Text is searched for data element names, the same single property that the two
        // reference methods below read and rename.
        return BindingHelper.ContainsElementName(this.Text, element?.Name, this);
    }

    public override bool IsResourceElementUsed(ResourceInfo resource)
    {
        // The icon resource is compared with the given resource as an image-type resource.
        return BindingHelper.ContainsResource(this.IconResource, resource, ResourceInfoTypes.Image, this);
    }

    public override bool IsStyleElementUsed(StyleInfo style)
    {
        // Unlike the toggle, this uses a plain Equals, and a null Font never matches.
        return (this.Font != null && this.Font.Equals(style.Name))
               || BindingHelper.ContainsStyleInConditionalFormatting(style, this.ConditionalFormatting);
    }

    public override IList<string> GetDataElementReferences()
    {
        return BindingHelper.GetDataElementReferences(
            this.Text,
            this);
    }

    public override void UpdateDataElementReferences(string oldName, string newName)
    {
        BindingHelper.UpdateElementName(
            nameof(this.Text),
            oldName,
            newName,
            this);
    }

    public override void ToXaml(XmlTextWriter writer)
    {
        writer.WriteStartElement("controls:ObdenixButton");

        ToXamlWithoutShadowControl(writer);

        var scriptBinder = new ScriptBinder();

        // If Text holds a script, it goes to the binder instead of an attribute; otherwise
        // ToXamlBindingString converts the value.
        if (scriptBinder.IsScriptDefined(this.Text))
        {
            scriptBinder.BindToProperty("Text", this.Text);
        } else
        {
            writer.WriteAttributeString("Text", ToXamlBindingString(this.Text));
        }
        if (!string.IsNullOrEmpty(this.Font))
        {
            writer.WriteAttributeString("Font", this.Font);
        }
        if (!this.IsEnabled)
        {
            writer.WriteAttributeString("IsEnabled", "False");
        }
        // Always written, in CornerRadius.ToString form.
        writer.WriteAttributeString("CornerRadius", CornerRadius.ToString());
        // A negative depth skips the attribute, so the constructor's 0 is still written.
        if (this.ShadowDepth >= 0)
        {
            writer.WriteAttributeString("ShadowDepth", this.ShadowDepth.ToString());
        }
        // The indicator height is a tenth of Height, rounded, with 6 as the floor. Height 60 gives
        // 6, and Height 82 gives 8.2, rounded to 8. Height 125 gives 12.5, which Math.Round's
        // default to-even rounding takes to 12.
        double indicatorHeight = Math.Max(6, Math.Round(this.Height * 0.1, 0));
        // When the result is not below Height, as happens for any Height of 6 or less, the
        // indicator falls back to 3.
        if (indicatorHeight >= this.Height)
        {
            indicatorHeight = 3;
        }
        writer.WriteAttributeString("IndicatorHeight", indicatorHeight.ToString());
        if (String.IsNullOrWhiteSpace(Background) || Background == "Transparent" || Background == "#00000000" || Obdenix.Designer.Helpers.ColorHelper.IsGradientString(this.Background))
        {
            // If there is no background or the background is set to transparent, we replace the 
            // default indicator colors.
            writer.WriteAttributeString("IndicatorBrush", "DarkGray");
            writer.WriteAttributeString("IndicatorBackgroundBrush", "LightGray");
        } else
        {
            // For a solid colour, the helper's first two results become the indicator brush and
            // the indicator background brush, in that order.
            var colors = Obdenix.Controls.Helpers.ColorTransformHelper.ChangeColorBrightness(this.Background);
            writer.WriteAttributeString("IndicatorBrush", colors[0].ToString());
            writer.WriteAttributeString("IndicatorBackgroundBrush", colors[1].ToString());
        }

        // Border colour is written only when it has non-whitespace text.
        if (StringExtensions.IsNotNullOrWhiteSpace(this.BorderBrush))
        {
            writer.WriteAttributeString("BorderBrush", this.BorderBrush);
        }
        // Zero is written; only a negative thickness is omitted.
        if (BorderThickness >= 0)
        {
            writer.WriteAttributeString("BorderThickness", BorderThickness.ToString());

        }
        // The resource writes its own XML here. The attribute writes that follow need the start
        // tag to still be open after this call.
        this.IconResource?.ToXml(writer);
        writer.WriteAttributeString("IconXaml", this.IconXaml?.ToString());
        // IconSize, IconPosition, IconPadding and Align are written unconditionally in their
        // ToString form, for example IconPosition as TextLeft by default.
        writer.WriteAttributeString("IconSize", this.IconSize.ToString());
        writer.WriteAttributeString("IconPosition", this.IconPosition.ToString());
        writer.WriteAttributeString("IconPadding", this.IconPadding.ToString());
        writer.WriteAttributeString("Align", this.Align.ToString());
        // Scripts collected in the binder pass to the base overload only after every attribute of
        // this element has been written.
        this.ToXaml(writer, scriptBinder);

        this.WriteEndElement(writer);
    }
}
