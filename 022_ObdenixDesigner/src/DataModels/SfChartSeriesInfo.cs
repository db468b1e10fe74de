/*
 * Abstract base model for a designer chart series. It stores general, sorting, adornment and
 * colour settings, copies them on clone, validates them, tracks and renames the data elements and
 * styles it refers to, and writes itself as XAML. ToXaml opens an element named after the concrete
 * type, then calls WriteXmlAttributesForStartElement and then WriteXmlElements; subclasses
 * override these two to add output. Palette and CustomColors change what they return once Interior
 * has text. Validation and attribute writing read the series index, package and chart model from
 * ObjectContext, and the package is used without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Utility.ProjectColorsConverters;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Resources = Obdenix.Resources;

namespace Obdenix.Designer.DataModels;

public abstract class SfChartSeriesInfo : InfoObject, IPropertyGridBrowsable
{
    private string _title;
    private string _xBindingPath;
    private string _source;
    private string _font;
    private string _label;
    private SfChartSeriesInfoLegendIconTypes _legendIcon;
    private bool _enableAnimation;
    private uint _animationDuration;
    private SfChartSeriesInfoColorPaletteTypes _palette;
    private bool _isSortData;
    private SfChartSeriesInfoSortingAxisTypes _sortBy;
    private SfChartSeriesInfoDirectionTypes _sortDirection;
    private bool _showLabel;
    private SfChartAdornmentLabelInfo _labelOptions;
    private bool _showMarker;
    private SfChartAdornmentMarkerInfo _markerOptions;
    private string _interior;
    private string _stroke;
    private double? _strokeThickness;
    private string _customColors;
    private bool _isGradient;
    /// <summary>
    /// Gets or sets the title of this instance
    /// </summary>
    [Display(Name = "_General_Title", GroupName = "_General_General", Order = 1, ResourceType = typeof(Resources))]
    [Category("Gen")]
    public string Title
    {
        get => _title;
        set => SetProperty(value, ref _title, nameof(Title));
    }

    /// <summary>
    /// Gets or sets the property path that is used to bind the XAxis property.
    /// </summary>
    [Display(Name = "_General_XAxis", GroupName = "_General_General", Order = 1, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(ChartsXAxisListSourceEditor), typeof(ChartsXAxisListSourceEditor))]
    public string XBindingPath
    {
        get => _xBindingPath;
        set
        {
            // After storing the path, the setter also overwrites Label with it, so picking an X
            // column replaces any legend name typed earlier. A custom Label must be set after
            // XBindingPath to survive.
            SetProperty(value, ref _xBindingPath, nameof(XBindingPath));

            // Sets the Path binding field value as the Label property value
            Label = value;
        }
    }

    /// <summary>
    /// Gets or sets the data source of the series.
    /// </summary>
    [Display(Name = "_General_Source", GroupName = "_General_General", Order = 0, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(ChartsListSourceEditor), typeof(ChartsListSourceEditor))]
    public string Source
    {
        get => _source;
        set => SetProperty(value, ref _source, nameof(Source));
    }

    /// <summary>
    /// Gets or sets the font style name of the Series.
    /// </summary>
    [Display(Name = "_General_Font", GroupName = "_General_General", ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
    [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
    [ShowInGrid(false)]
    public string Font
    {
        get => _font;
        set => SetProperty(value, ref _font, nameof(Font));
    }

    /// <summary>
    /// Gets or sets the label name of the Series.
    /// </summary>
    [Display(Name = "SfChartSeriesInfo_LegendName", GroupName = "_General_General", Order = 0, ResourceType = typeof(Resources))]
    [Category("Gen")]
    public string Label
    {
        get => _label;
        set => SetProperty(value, ref _label, nameof(Label));
    }

    /// <summary>
    /// Gets or sets the legend icon that specifies which legend icon type to use to display in the Legend component.
    /// </summary>
    [Display(Name = "_General_LegendIcon", GroupName = "_General_General", Order = 1, ResourceType = typeof(Resources))]
    [Category("Gen")]
    public SfChartSeriesInfoLegendIconTypes LegendIcon
    {
        get => _legendIcon;
        set => SetProperty(value, ref _legendIcon, nameof(LegendIcon));
    }

    /// <summary>
    /// Gets or sets a value indicating whether animation is enabled for the chart.
    /// </summary>
    [Display(Name = "SfChartSeriesInfo_EnableAnimation", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
    [Category("App")]
    public bool EnableAnimation
    {
        get => _enableAnimation;
        set => SetProperty(value, ref _enableAnimation, nameof(EnableAnimation));
    }

    /// <summary>
    /// Gets or sets the duration of series animation in milliseconds.
    /// </summary>
    [Display(Name = "SfChartSeriesInfo_AnimationDuration", GroupName = "_General_Appearance", Order = 1, ResourceType = typeof(Resources))]
    [Category("App")]
    public uint AnimationDuration
    {
        get => _animationDuration;
        set => SetProperty(value, ref _animationDuration, nameof(AnimationDuration));
    }

    /// <summary>
    /// Gets or sets a value palette to use.
    /// </summary>
    [ShowInGrid(false)]
    [Display(Name = "_General_UseAPalette", GroupName = "_General_Appearance", Order = 2, ResourceType = typeof(Resources))]
    [Category("App")]
    public SfChartSeriesInfoColorPaletteTypes Palette
    {
        // Whenever Interior has text this reports Custom whatever was stored; the stored _palette
        // shows again only after Interior is cleared. The setter always writes the field, so a
        // value set while Interior is filled stays hidden.
        get => string.IsNullOrEmpty(Interior)
                   ? _palette
                   : SfChartSeriesInfoColorPaletteTypes.Custom;
        set => SetProperty(value, ref _palette, nameof(Palette));
    }

    // Sorting

    [Display(Name = "SfChartSeriesInfo_SortData", GroupName = "_General_General", Order = 11, ResourceType = typeof(Resources))]
    [Category("Gen")]
    public bool IsSortData
    {
        get => _isSortData;
        set => SetProperty(value, ref _isSortData, nameof(IsSortData));
    }

    [Display(Name = "SfChartSeriesInfo_SortBy", GroupName = "_General_General", Order = 12, ResourceType = typeof(Resources))]
    [Category("Gen")]
    public SfChartSeriesInfoSortingAxisTypes SortBy
    {
        get => _sortBy;
        set => SetProperty(value, ref _sortBy, nameof(SortBy));
    }

    [Display(Name = "SfChartSeriesInfo_SortDirection", GroupName = "_General_General", Order = 13, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [ItemsSource(typeof(ControlInfoEnumItemsSource<SfChartSeriesInfoDirectionTypes>))]
    public SfChartSeriesInfoDirectionTypes SortDirection
    {
        get => _sortDirection;
        set => SetProperty(value, ref _sortDirection, nameof(SortDirection));
    }

    // Adornment configuration

    [Display(Name = "_General_ShowLabel", GroupName = "_General_Appearance", Order = 1, ResourceType = typeof(Resources))]
    [Category("App")]
    public bool ShowLabel
    {
        get => _showLabel;
        set => SetProperty(value, ref _showLabel, nameof(ShowLabel));
    }

    [Display(Name = "SfChartSeriesInfo_LabelOptions", GroupName = "_General_Appearance", Order = 2, ResourceType = typeof(Resources))]
    [Category("App")]
    public SfChartAdornmentLabelInfo LabelOptions
    {
        get => _labelOptions;
        set => SetProperty(value, ref _labelOptions, nameof(LabelOptions), true);
    }

    [Display(Name = "SfChartSeriesInfo_ShowMarker", GroupName = "_General_Appearance", Order = 3, ResourceType = typeof(Resources))]
    [Category("App")]
    public bool ShowMarker
    {
        get => _showMarker;
        set => SetProperty(value, ref _showMarker, nameof(ShowMarker));
    }

    [Display(Name = "SfChartSeriesInfo_MarkerOptions", GroupName = "_General_Appearance", Order = 4, ResourceType = typeof(Resources))]
    [Category("App")]
    public SfChartAdornmentMarkerInfo MarkerOptions
    {
        get => _markerOptions;
        set => SetProperty(value, ref _markerOptions, nameof(MarkerOptions), true);
    }

    [ShowInGrid(false)]
    public string Interior
    {
        get => _interior;
        set => SetProperty(value, ref _interior, nameof(Interior));
    }

    [Display(Name = "_General_StrokeColor", GroupName = "_General_Appearance", Order = 6, ResourceType = typeof(Resources))]
    [Category("App")]
    [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
    [ProjectColor()]
    public string Stroke
    {
        get => _stroke;
        set => SetProperty(value, ref _stroke, nameof(Stroke));
    }

    [Display(Name = "_General_StrokeThickness", GroupName = "_General_Appearance", Order = 5, ResourceType = typeof(Resources))]
    [Category("App")]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    public double? StrokeThickness
    {
        get => _strokeThickness;
        set => SetProperty(value, ref _strokeThickness, nameof(StrokeThickness));
    }

    [Display(Name = "_General_Colors", GroupName = "_General_Appearance", Order = 2, ResourceType = typeof(Resources))]
    [Category("App")]
    [Editor(typeof(ChartsCustomColorsEditor), typeof(ChartsCustomColorsEditor))]
    [ProjectColor(typeof(ChartSeriesCustomColorsConvertor))]
    public string CustomColors
    {
        // When Interior has text the getter returns Interior and ignores _customColors. The setter
        // writes only _customColors, so a value set while Interior is filled is not visible until
        // Interior is emptied.
        get => string.IsNullOrEmpty(Interior)
                   ? _customColors
                   : _interior;
        set => SetProperty(value, ref _customColors, nameof(CustomColors));
    }

    [Display(Name = "_General_IsGradient", GroupName = "_General_Appearance", Order = 4, ResourceType = typeof(Resources))]
    [Category("App")]
    public bool IsGradient
    {
        get => _isGradient;
        set => SetProperty(value, ref _isGradient, nameof(IsGradient));
    }

    /// <summary>
    /// Returns the display name of the series type.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    [ShowInGrid(false)]
    public string DisplayName => GetDisplayName();

    /// <summary>
    /// Returns the series type.
    /// </summary>
    [Browsable(false)]
    [ShowInGrid(false)]
    public string SeriesTypeName => GetType().Name;

    /// <summary>
    /// Returns the name of the icon representing the series type.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    [Browsable(false)]
    [ShowInGrid(false)]
    public string IconName => GetIconName();

    /// <summary>
    /// Returns the color of icon representing the axis type.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    [Browsable(false)]
    [ShowInGrid(false)]
    public string IconColor => GetIconColor();

    /// <summary>
    /// Defaults are applied through the property setters. Interior is still null here, so Palette
    /// and CustomColors read back their stored fields.
    /// </summary>
    public SfChartSeriesInfo()
    {
        // Set default values

        Font = DefaultFonts.Small;
        LegendIcon = SfChartSeriesInfoLegendIconTypes.Circle;
        EnableAnimation = false;
        AnimationDuration = 1500;

        LabelOptions = new SfChartAdornmentLabelInfo();
        MarkerOptions = new SfChartAdornmentMarkerInfo();
        Palette = SfChartSeriesInfoColorPaletteTypes.Custom;
        StrokeThickness = 0;

        var type = GetType();
        // Non-cartesian series get the whole theme colour string. SfChartCartesianSeriesInfo and
        // its subclasses keep only the first '|' entry. For example, "Red|Green|Blue" gives "Red".
        if (type != typeof(SfChartCartesianSeriesInfo) && !typeof(SfChartCartesianSeriesInfo).IsAssignableFrom(type))
        {
            CustomColors = PackageThemeService.ChartColors.Colors;
        }
        else
        {
            CustomColors = PackageThemeService.ChartColors.Colors.Split('|').First();
        }
    }

    protected override object CloneProperties(object clone)
    {
        // Both adornment option objects are cloned so the copy does not share them with this
        // series. Palette and CustomColors are read through their getters, so with Interior set
        // the clone stores Custom and the Interior text in its own fields.
        return base.CloneProperties(clone.As<SfChartSeriesInfo>(c =>
        {
            c.Title = Title;
            c.XBindingPath = XBindingPath;
            c.Source = Source;
            c.Font = Font;
            // Label is copied after XBindingPath because that setter overwrites Label; in the
            // opposite order the clone's legend name would become the X path.
            c.Label = Label;
            c.LegendIcon = LegendIcon;
            c.EnableAnimation = EnableAnimation;
            c.AnimationDuration = AnimationDuration;
            c.Palette = Palette;
            c.IsSortData = IsSortData;
            c.SortBy = SortBy;
            c.SortDirection = SortDirection;
            c.ShowLabel = ShowLabel;
            c.LabelOptions = LabelOptions.Clone() as SfChartAdornmentLabelInfo;
            c.ShowMarker = ShowMarker;
            c.MarkerOptions = MarkerOptions.Clone() as SfChartAdornmentMarkerInfo;
            c.Interior = Interior;
            c.Stroke = Stroke;
            c.StrokeThickness = StrokeThickness;
            c.CustomColors = CustomColors;
            c.IsGradient = IsGradient;
        }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        var seriesIndex = ObjectContext.Get<int>("SeriesIndex");
        var seriesDisplayName = ObjectContext.Get<string>("SeriesDisplayName");

        // Source and X path are required for every series and are reported with the series index
        // and name taken from the object context.
        if (string.IsNullOrEmpty(Source))
        {
            messages.AddError(ResourcesHelper.GetValue("SfChartSeriesInfo_SourcePropertyOfThe_0_Series_1_IsNotValid_", seriesIndex, seriesDisplayName));
        }

        if (string.IsNullOrEmpty(XBindingPath))
        {
            messages.AddError(ResourcesHelper.GetValue("SfChartSeriesInfo_XAxisProperty_0_OfTheSeries_1_IsNotValid_", seriesIndex, seriesDisplayName));
        }

        // Adornment validation

        if (ShowLabel)
        {
            LabelOptions.Validate(messages);
        }

        if (ShowMarker)
        {
            MarkerOptions.Validate(messages);
        }
    }

    public virtual IList GetPropertiesForGrid(bool isDragging = false)
    {
        // Names of the properties shown in the grid for a single selection. Title, Font, Palette
        // and Interior are not listed. Subclasses append their own names to this list.
        return new List<string>
        {
            nameof(XBindingPath),
            nameof(Source),
            nameof(Label),
            nameof(LegendIcon),
            nameof(EnableAnimation),
            nameof(AnimationDuration),

            // Sorting
            nameof(IsSortData),
            nameof(SortBy),
            nameof(SortDirection),

            // Adornment
            nameof(ShowLabel),
            nameof(LabelOptions),
            nameof(ShowMarker),
            nameof(MarkerOptions),
            nameof(Stroke),
            nameof(StrokeThickness),
            nameof(CustomColors),
            nameof(IsGradient),
        };
    }

    public virtual IList GetPropertiesForGridInMultipleSelection()
    {
        // An empty list means this class offers no properties when several series are selected at
        // once; subclasses may return some.
        return new List<string>();
    }

    public virtual bool IsDataElementUsed(DataElementInfo element)
    {
        return IsDataElementUsed(element.Name);
    }

    public virtual bool IsDataElementUsed(string name)
    {
        // Braces and spaces are trimmed from both ends of Source before an exact, case-sensitive
        // comparison. For example, "{ Orders }" becomes "Orders", which matches "Orders" but not
        // "orders". An empty or whitespace Source matches nothing.
        if (Source.IsNotNullOrWhiteSpace() && name.IsNotNullOrEmpty() && Source.Trim('{', '}', ' ').Equals(name))
        {
            return true;
        }

        return false;
    }

    public virtual bool IsStyleElementUsed(StyleInfo style)
    {
        // A null Font matches no style.
        return (string.Equals(Font, style.Name)
                    || LabelOptions.IsStyleElementUsed(style));
    }

    public virtual void UpdateStyleReferences(string oldName, string newName)
    {
        // The font reference is renamed through BindingHelper. Label options are updated only when
        // present, because a clone or a load may have left them unset.
        Font = BindingHelper.UpdateStyleName(Font, oldName, newName);

        if (LabelOptions != null)
        {
            LabelOptions.UpdateStyleReferences(oldName, newName);
        }
    }

    public virtual IList<string> GetDataElementReferences()
    {
        // Holds at most one name: the Source with braces and spaces trimmed.
        var collection = new List<string>();

        if (Source.IsNotNullOrWhiteSpace())
        {
            var refName = Source.Trim('{', '}', ' ');
            collection.Add(refName);
        }

        return collection;
    }

    public virtual void UpdateDataElementReferences(string oldName, string newName)
    {
        // Source is rewritten only when it currently refers to oldName, and always in braced form.
        // For example, "{ Orders }" renamed from Orders to Sales becomes "{Sales}", and the inner
        // spaces are lost.
        if (Source.IsNotNullOrWhiteSpace()
            && oldName.IsNotNullOrEmpty()
            && newName.IsNotNullOrEmpty()
            && IsDataElementUsed(oldName))
        {
            Source = '{' + newName + '}';
        }
    }

    public virtual bool ContainsCustomTemplate()
    {
        return false;
    }

    /// <summary>
    /// Writes additional Xml elements for the chart
    /// </summary>
    /// <param name="writer">The xml writer</param>
    public virtual void WriteXmlElementsForChartResources(XmlTextWriter writer)
    {
    }

    public virtual void ToXaml(XmlTextWriter writer)
    {
        // The element name uses the concrete type. For example, SfChartLineSeriesInfo gives
        // "controls:ObdenixLineSeries".
        var seriesName = GetSeriesName();

        // Write <controls:Obdenix{}>
        writer.WriteStartElement($"controls:Obdenix{seriesName}");

        // Write properties
        WriteXmlAttributesForStartElement(writer);

        // Write child elements
        WriteXmlElements(writer);

        // Write </controls:Obdenix{}>
        writer.WriteEndElement();
    }

    protected virtual void WriteXmlAttributesForStartElement(XmlTextWriter writer)
    {
        var project = ObjectContext.Get<PackageInfo>();

        #region Time Axis

        // A null parse result means Source is not a usable binding, and then no ItemsSource
        // attribute is written at all.
        var parsedDesignerBinding = DesignerBinding.Parse(Source, false);
        var isTimeBasedLineChartSeries = false;
        var timeConfigurationInputFormat = string.Empty;
        var seriesXBindingPath = string.Empty;
        var seriesYBindingPath = string.Empty;

        // Time-axis output applies only when the chart model's primary axis is a date-time
        // category axis and this series is an SfChartXyDataSeriesInfo. Any other case leaves the
        // flag false and every path empty.
        var seriesInfo = ObjectContext.Get<SfChartInfo>(ObjectContextID.ChartModel);
        if (seriesInfo != null)
        {
            if (seriesInfo.PrimaryAxis is SfChartDateTimeCategoryAxisInfo dateTimeCategoryAxis)
            {
                if (this is SfChartXyDataSeriesInfo xyDataSeriesInfo)
                {
                    isTimeBasedLineChartSeries = dateTimeCategoryAxis.TimeAxis;
                    timeConfigurationInputFormat = dateTimeCategoryAxis.InputFormat;
                    seriesXBindingPath = xyDataSeriesInfo.XBindingPath;
                    seriesYBindingPath = xyDataSeriesInfo.YBindingPath;
                }
            }
        }

        #endregion

        // If bound to list element
        if (parsedDesignerBinding != null)
        {
            // ItemsSource is written only for a list element that has at least one column; other
            // element kinds and empty lists get none.
            if (project.Data.Elements[parsedDesignerBinding.ElementName] is ListElementInfo list)
            {
                if (list.Columns != null && list.Columns.Count > 0)
                {
                    if (isTimeBasedLineChartSeries && timeConfigurationInputFormat.IsNotNullOrWhiteSpace() && seriesXBindingPath.IsNotNullOrWhiteSpace() && seriesYBindingPath.IsNotNullOrWhiteSpace())
                    {
                        // Used only when the time axis is on and the format and both paths are
                        // set. The converter parameter joins the X path, input format, Y path and
                        // X path again with '|'. For example, X "Date", format "yyyy-MM-dd" and Y
                        // "Sales" give "Date|yyyy-MM-dd|Sales|Date".
                        writer.WriteAttributeString("ItemsSource", "{{Binding {0}, Converter={{x:Static controls:DateTimeSourceConverter.Instance}}, ConverterParameter='{1}'}}".ReplaceWith(parsedDesignerBinding.ElementName, $"{seriesXBindingPath}|{timeConfigurationInputFormat}|{seriesYBindingPath}|{seriesXBindingPath}"));
                    }
                    else
                    {
                        writer.WriteAttributeString("ItemsSource", "{{Binding {0}}}".ReplaceWith(parsedDesignerBinding.ElementName));
                    }
                }
            }
        }

        // Written on every call, even when the path is empty.
        writer.WriteAttributeString("XBindingPath", XBindingPath);

        // Set the properties of the style
        if (StringExtensions.IsNotNullOrWhiteSpace(Font))
        {
            // A font naming a style missing from the package writes no font attributes; a found
            // style writes only foreground and font attributes.
            var style = project.Styles[Font];
            if (style != null)
            {
                style.ToXamlAttributes(writer, "Foreground", "FontFamily", "FontSize", "FontStyle", "FontWeight");
            }
        }

        if (StringExtensions.IsNotNullOrWhiteSpace(Label))
        {
            writer.WriteAttributeString("Label", Label);
        }

        writer.WriteAttributeString("LegendIcon", LegendIcon.ToString());

        if (EnableAnimation)
        {
            writer.WriteAttributeString("EnableAnimation", EnableAnimation.ToString());

            var animationDuration = AnimationDuration;
            // The duration is raised to at least 10 ms before conversion. For example, 0 becomes
            // "00:00:00.0100000", and the default 1500 becomes "00:00:01.5000000".
            if (animationDuration < 10)
            {
                animationDuration = 10;
            }

            writer.WriteAttributeString("AnimationDuration", TimeSpan.FromMilliseconds(animationDuration).ToString());
        }

        // Palette is read through its getter, so any Interior text forces the "Custom" branch
        // here.
        if (Palette != SfChartSeriesInfoColorPaletteTypes.Custom)
        {
            var paletteName = Palette.ToString();
            writer.WriteAttributeString("Palette", paletteName);
        }
        else
        {
            writer.WriteAttributeString("Palette", "Custom");
        }

        // Series sorting

        if (IsSortData && !isTimeBasedLineChartSeries)
        {
            writer.WriteAttributeString("IsSortData", IsSortData.ToString());
            writer.WriteAttributeString("SortBy", SortBy.ToString());
            writer.WriteAttributeString("SortDirection", SortDirection.ToString());
        }

        if (StringExtensions.IsNotNullOrWhiteSpace(Interior))
        {
            writer.WriteAttributeString("Interior", Interior);
        }

        // IsGradient is written only when the concrete type implements
        // ISfChartSeriesGradientSupport and that interface reports true; it is never written as
        // False.
        if (this is ISfChartSeriesGradientSupport gradientSupportInfo)
        {
            if (gradientSupportInfo.IsGradient)
            {
                writer.WriteAttributeString("IsGradient", true.ToString());
            }
        }

        if (StringExtensions.IsNotNullOrWhiteSpace(Stroke))
        {
            writer.WriteAttributeString("Stroke", Stroke);
        }

        // Invariant culture keeps '.' as the decimal separator. The constructor default of 0 is
        // written as "0" unless the value is cleared to null.
        if (StrokeThickness != null)
        {
            writer.WriteAttributeString("StrokeThickness", StrokeThickness.Value.ToString(CultureInfo.InvariantCulture));
        }
    }

    protected virtual void WriteXmlElements(XmlTextWriter writer)
    {
        var seriesName = GetSeriesName();

        #region Adornments

        // Label and marker settings share one ChartAdornmentInfo element. Its attributes are all
        // written before the LabelTemplate child, as the writer requires.
        if (ShowLabel || ShowMarker)
        {
            // Write <controls:Obdenix{}.AdornmentsInfo>
            writer.WriteStartElement($"controls:Obdenix{seriesName}.AdornmentsInfo");

            // Write <SfChart:ChartAdornmentInfo> 
            writer.WriteStartElement("SfChart:ChartAdornmentInfo");

            if (ShowLabel)
            {
                writer.WriteAttributeString("ShowLabel", "True");

                writer.WriteAttributeString("LabelRotationAngle", LabelOptions.LabelRotationAngle.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("LabelPosition", LabelOptions.LabelPosition.ToString());
                writer.WriteAttributeString("AdornmentsPosition", LabelOptions.AdornmentsPosition.ToString());

                if (LabelOptions.ShowConnectorLine)
                {
                    writer.WriteAttributeString("ShowConnectorLine", "True");
                    writer.WriteAttributeString("ConnectorHeight", LabelOptions.ConnectorHeight.ToString(CultureInfo.InvariantCulture));
                }
            }

            if (ShowMarker)
            {
                writer.WriteAttributeString("ShowMarker", "True");
                writer.WriteAttributeString("Symbol", MarkerOptions.Symbol.ToString());

                if (!MarkerOptions.SymbolInterior.IsNullOrEmpty())
                {
                    writer.WriteAttributeString("SymbolInterior", MarkerOptions.SymbolInterior);
                }

                if (!MarkerOptions.SymbolStroke.IsNullOrEmpty())
                {
                    writer.WriteAttributeString("SymbolStroke", MarkerOptions.SymbolStroke);
                }

                // A width or height of zero or less is left out, so the chart's own size applies.
                if (MarkerOptions.SymbolWidth > 0)
                {
                    writer.WriteAttributeString("SymbolWidth", MarkerOptions.SymbolWidth.ToString(CultureInfo.InvariantCulture));
                }

                if (MarkerOptions.SymbolHeight > 0)
                {
                    writer.WriteAttributeString("SymbolHeight", MarkerOptions.SymbolHeight.ToString(CultureInfo.InvariantCulture));
                }
            }

            // Label context

            if (ShowLabel)
            {
                // Write <SfChart:ChartAdornmentInfo.LabelTemplate>
                writer.WriteStartElement("SfChart:ChartAdornmentInfo.LabelTemplate");

                LabelOptions.WriteXmlElementsForLabelTemplate(writer, false);

                // Write </SfChart:ChartAdornmentInfo.LabelTemplate
                writer.WriteEndElement();

                if (LabelOptions.ShowConnectorLine)
                {
                    // Write SfChart:ChartAdornmentInfo.ConnectorLineStyle
                    writer.WriteStartElement("SfChart:ChartAdornmentInfo.ConnectorLineStyle");

                    LabelOptions.WriteXmlElementsForConnectorLineStyle(writer, false);

                    // Write </SfChart:ChartAdornmentInfo.ConnectorLineStyle
                    writer.WriteEndElement();
                }
            }

            // Write </SfChart:ChartAdornmentInfo>
            writer.WriteEndElement();

            // Write </controls:Obdenix{}.AdornmentsInfo>
            writer.WriteEndElement();
        }

        #endregion

        #region Custom Colors

        // Custom brushes are written only for the Custom palette; the colours come from the
        // parser, and each one is trimmed before it is written.
        if (Palette == SfChartSeriesInfoColorPaletteTypes.Custom && CustomColors.IsNotNullOrEmpty())
        {
            var colorStrings = SfChartHelper.ParseAndConvertCustomColorsToColorStringMap(CustomColors);
            if (colorStrings.Count > 0)
            {
                // Write <controls:Obdenix{}.ColorModel>
                writer.WriteStartElement($"controls:Obdenix{seriesName}.ColorModel");

                // Write <SfChart:ChartColorModel> 
                writer.WriteStartElement("SfChart:ChartColorModel");

                // Write <SfChart:ChartColorModel.CustomBrushes>
                writer.WriteStartElement("SfChart:ChartColorModel.CustomBrushes");

                foreach (var color in colorStrings)
                {
                    // Write <SolidColorBrush>
                    writer.WriteStartElement("SolidColorBrush");

                    writer.WriteAttributeString("Color", color.Trim());

                    // Write </SolidColorBrush>
                    writer.WriteEndElement();
                }

                // Write </SfChart:ChartColorModel.CustomBrushes>
                writer.WriteEndElement();

                // Write </SfChart:ChartColorModel>
                writer.WriteEndElement();

                // Write </controls:Obdenix{}.ColorModel>
                writer.WriteEndElement();
            }
        }

        #endregion
    }

    protected virtual string GetSeriesName()
    {
        // This removes every occurrence of "SfChart" and "Info", not just the prefix and suffix.
        // For example, SfChartLineSeriesInfo gives "LineSeries".
        return GetType().Name.Replace("SfChart", string.Empty).Replace("Info", string.Empty);
    }

    protected virtual string GetDisplayName()
    {
        // The order is a non-blank Title first, then the type's DisplayNameAttribute, and last the
        // series name split on capital letters.
        if (Title.IsNotNullOrWhiteSpace())
        {
            return Title;
        }

        var displayNameAttribute = GetType().GetCustomAttribute<DisplayNameAttribute>();
        return displayNameAttribute?.DisplayName ?? GetSeriesName().SplitOnCapitalLetters();
    }

    protected virtual string GetIconName()
    {
        // Icon define by "AssociatedChartIconAttribute"
        var designerIcon = GetType().GetCustomAttribute<AssociatedChartIconAttribute>();
        // Types without AssociatedChartIconAttribute fall back to the "pb_chart_area" icon.
        return designerIcon?.IconName ?? "pb_chart_area";
    }

    protected virtual string GetIconColor()
    {
        // A Custom palette with empty colours goes straight to "White" and does not look at the
        // palette colours. Otherwise the first parsed custom colour or the first palette colour is
        // used.
        if (Palette == SfChartSeriesInfoColorPaletteTypes.Custom && !CustomColors.IsNullOrEmpty())
        {
            var colorStrings = SfChartHelper.ParseAndConvertCustomColorsToColorStringMap(CustomColors);
            if (colorStrings.Count > 0)
            {
                return colorStrings[0];
            }
        }
        else
        {
            var arrayColorString = SfChartHelper.GetPaletteColorsAsStringValues(Palette);
            if (arrayColorString is { Length: > 0 })
            {
                return arrayColorString[0];
            }
        }

        return "White";
    }
}
