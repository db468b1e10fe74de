/*
 * Abstract base for the designer's chart axis settings: header and label fonts given as style
 * names, label text and layout, grid line and axis line styling, strip lines and visibility, each
 * with theme or fixed defaults and copied when cloning. ToXaml writes one axis element, putting
 * simple settings into attributes first and grid line, label template, strip line and axis line
 * styles into property elements after them. The label template can also be built as a standalone
 * string through CreateLabelTemplate. Writing reads the package model, the chart model and the
 * primary-axis flag from ObjectContext, and the label template throws an InvalidOperationException
 * when no chart model is registered there.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Resources = Obdenix.Resources;
using Obdenix.Designer.UI.DesignerTemplates;

namespace Obdenix.Designer.DataModels;

internal abstract class SfChartAxisInfo : InfoObject
{
    #region properties

    /// <summary>
    /// Holds a style name, not a font description; the writer looks it up in the package styles to
    /// get foreground and font attributes.
    /// </summary>
    private string _font;

    [Display(GroupName = nameof(Resources.SfChartAxisInfo_CategoryAxisSettings), Name = nameof(Resources._General_HeaderFont), ResourceType = typeof(Resources))]
    [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
    [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
    public string Font
    {
        get { return _font; }
        set { SetProperty(value, ref _font); }
    }

    private string _header;

    [Display(Name = nameof(Resources.SfChartAxisInfo_Header), ResourceType = typeof(Resources))]
    public string Header
    {
        get { return _header; }
        set { SetProperty(value, ref _header); }
    }

    /// <summary>
    /// Also a style name, used for the label TextBlock; its lookup adds TextDecorations to the
    /// attributes that the header font writes.
    /// </summary>
    private string _labelFont;

    [Display(Name = nameof(Resources._General_LabelFont), ResourceType = typeof(Resources))]
    [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
    [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
    public string LabelFont
    {
        get { return _labelFont; }
        set { SetProperty(value, ref _labelFont); }
    }

    private string _labelFormat;

    [Display(Name = nameof(Resources._General_LabelFormat), ResourceType = typeof(Resources))]
    [Editor(typeof(FormatPropertyEditor), typeof(FormatPropertyEditor))]
    public string LabelFormat
    {
        get { return _labelFormat; }
        set { SetProperty(value, ref _labelFormat); }
    }

    /// <summary>
    /// Null means no LabelRotationAngle attribute is written.
    /// </summary>
    private double? _labelRotationAngle;

    [Display(Name = nameof(Resources._General_LabelRotationAngle), ResourceType = typeof(Resources))]
    public double? LabelRotationAngle
    {
        get { return _labelRotationAngle; }
        set { SetProperty(value, ref _labelRotationAngle); }
    }

    /// <summary>
    /// LabelMargin and LabelExtend become two sides of the label Grid margin, and null counts as 0.
    /// </summary>
    private double? _labelMargin;

    [Display(Name = nameof(Resources.SfChartAxisInfo_LabelMargin), ResourceType = typeof(Resources))]
    public double? LabelMargin
    {
        get => _labelMargin;
        set => SetProperty(value, ref _labelMargin);
    }

    private double? _labelExtend;

    [Display(Name = nameof(Resources.SfChartAxisInfo_LabelExtend), ResourceType = typeof(Resources))]
    public double? LabelExtend
    {
        get => _labelExtend;
        set => SetProperty(value, ref _labelExtend);
    }

    private bool _labelWrapping;

    [Display(Name = nameof(Resources.SfChartAxisInfo_LabelWrapping), ResourceType = typeof(Resources))]
    public bool LabelWrapping
    {
        get => _labelWrapping;
        set => SetProperty(value, ref _labelWrapping);
    }

    /// <summary>
    /// A null or non-positive width falls back to the secondary axis's LabelWidth when the label
    /// template is written.
    /// </summary>
    private double? _labelWidth;

    [Display(Name = nameof(Resources.SfChartAxisInfo_LabelWidth), ResourceType = typeof(Resources))]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    public double? LabelWidth
    {
        get => _labelWidth;
        set => SetProperty(value, ref _labelWidth);
    }

    private SfChartAxisInfoLabelPositions _labelPosition;

    [Display(Name = nameof(Resources._General_LabelPosition), ResourceType = typeof(Resources))]
    [ItemsSource(typeof(ControlInfoEnumItemsSource<SfChartAxisInfoLabelPositions>))]
    public SfChartAxisInfoLabelPositions LabelPosition
    {
        get { return _labelPosition; }
        set { SetProperty(value, ref _labelPosition); }
    }

    private SfChartAxisInfoLabelIntersectActions _labelIntersectAction;

    [Display(Name = nameof(Resources.SfChartAxisInfo_LabelIntersectAction), ResourceType = typeof(Resources))]
    public SfChartAxisInfoLabelIntersectActions LabelIntersectAction
    {
        get => _labelIntersectAction;
        set => SetProperty(value, ref _labelIntersectAction);
    }

    private bool _opposedPosition;

    [Display(Name = nameof(Resources.SfChartAxisInfo_OpposedPosition), ResourceType = typeof(Resources))]
    public bool OpposedPosition
    {
        get { return _opposedPosition; }
        set { SetProperty(value, ref _opposedPosition); }
    }

    /// <summary>
    /// Written as PlotOffset only when it has a value.
    /// </summary>
    private double? _plotOffset;

    [Display(Name = nameof(Resources.SfChartAxisInfo_PlotOffset), ResourceType = typeof(Resources))]
    public double? PlotOffset
    {
        get { return _plotOffset; }
        set { SetProperty(value, ref _plotOffset); }
    }

    private SfChartStripLineInfoCollection _stripLines;

    [Display(Name = nameof(Resources._General_Striplines), ResourceType = typeof(Resources))]
    [Editor(typeof(SfChartStripLinesPropertyEditor), typeof(SfChartStripLinesPropertyEditor))]
    public SfChartStripLineInfoCollection StripLines
    {
        get { return _stripLines; }
        set { SetProperty(value, ref _stripLines, true); }
    }

    /// <summary>
    /// When false, grid lines are still written, as a style with StrokeThickness 0.
    /// </summary>
    private bool _showGridLines;

    [Display(Order = 0, Name = nameof(Resources.SfChartAxisInfo_ShowGridlines), ResourceType = typeof(Resources))]
    public bool ShowGridLines
    {
        get { return _showGridLines; }
        set { SetProperty(value, ref _showGridLines); }
    }

    private string _gridlinesStroke;

    [Display(Order = 1, Name = nameof(Resources.SfChartAxisInfo_GridlinesStroke), ResourceType = typeof(Resources))]
    [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
    [ProjectColor()]
    public string GridlinesStroke
    {
        get { return _gridlinesStroke; }
        set { SetProperty(value, ref _gridlinesStroke); }
    }

    private double _gridlinesStrokeThickness;

    [Display(Order = 2, Name = nameof(Resources.SfChartAxisInfo_GridlinesStrokeThickness), ResourceType = typeof(Resources))]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    public double GridlinesStrokeThickness
    {
        get { return _gridlinesStrokeThickness; }
        set { SetProperty(value, ref _gridlinesStrokeThickness); }
    }

    /// <summary>
    /// Axis line and tick styles are written only when this stroke differs from the theme default
    /// or the thickness is not 1.
    /// </summary>
    private string _lineStroke;

    [Display(Order = 1, Name = nameof(Resources.SfChartAxisInfo_AxisLineStroke), ResourceType = typeof(Resources))]
    [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
    [ProjectColor()]
    public string LineStroke
    {
        get { return _lineStroke; }
        set { SetProperty(value, ref _lineStroke); }
    }

    private double _lineStrokeThickness;

    [Display(Order = 2, Name = nameof(Resources.SfChartAxisInfo_AxisLineStrokeThickness), ResourceType = typeof(Resources))]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    public double LineStrokeThickness
    {
        get { return _lineStrokeThickness; }
        set { SetProperty(value, ref _lineStrokeThickness); }
    }

    /// <summary>
    /// Only false changes the output, adding Visibility="Collapsed"; true writes no attribute.
    /// </summary>
    private bool _visibility;

    [Display(Order = 9, Name = nameof(Resources._General_IsVisible), ResourceType = typeof(Resources))]
    [Editor(typeof(VisibilityPropertyEditor), typeof(VisibilityPropertyEditor))]
    public bool Visibility
    {
        get { return _visibility; }
        set { SetProperty(value, ref _visibility); }
    }

    /// <summary>
    /// The full runtime class name, unlike GetAxisTypeName, which strips SfChart and Info: for a
    /// subclass named SfChartCategoryAxisInfo this gives SfChartCategoryAxisInfo and that method
    /// gives CategoryAxis.
    /// </summary>
    [Browsable(false)]
    public string AxisTypeName => GetType().Name;

    #endregion

    #region construction

    /// <summary>
    /// Sets defaults; Header, LabelFormat, LabelMargin, LabelExtend, LabelWrapping, LabelWidth and
    /// PlotOffset keep their type defaults of null or false.
    /// </summary>
    public SfChartAxisInfo()
    {
        Font = DefaultFonts.Small;
        LabelFont = DefaultFonts.Small;
        LabelRotationAngle = null;
        LabelPosition = SfChartAxisInfoLabelPositions.Outside;
        LabelIntersectAction = SfChartAxisInfoLabelIntersectActions.Hide;
        OpposedPosition = false;

        StripLines = new SfChartStripLineInfoCollection();

        ShowGridLines = true;
        GridlinesStroke = PackageThemeService.SfChartAxis.GridlinesStroke;
        GridlinesStrokeThickness = PackageThemeService.SfChartAxis.GridlinesStrokeThickness;
        LineStroke = PackageThemeService.SfChartAxis.LineStroke;
        LineStrokeThickness = PackageThemeService.SfChartAxis.LineStrokeThickness;

        Visibility = true;
    }

    #endregion

    #region overrides

    protected override object CloneProperties(object clone) =>
        base.CloneProperties(clone.As<SfChartAxisInfo>(c =>
        {
            c.Font = Font;
            c.Header = Header;
            c.LabelFont = LabelFont;
            c.LabelFormat = LabelFormat;
            c.LabelRotationAngle = LabelRotationAngle;
            c.LabelMargin = LabelMargin;
            c.LabelExtend = LabelExtend;
            c.LabelWrapping = LabelWrapping;
            c.LabelPosition = LabelPosition;
            c.LabelIntersectAction = LabelIntersectAction;
            c.LabelWidth = LabelWidth;
            c.OpposedPosition = OpposedPosition;
            c.PlotOffset = PlotOffset;
            // Strip lines go through Clone() instead of being assigned directly; a result that is
            // not a SfChartStripLineInfoCollection becomes null.
            c.StripLines = StripLines.Clone() as SfChartStripLineInfoCollection;
            c.ShowGridLines = ShowGridLines;
            c.GridlinesStroke = GridlinesStroke;
            c.GridlinesStrokeThickness = GridlinesStrokeThickness;
            c.LineStroke = LineStroke;
            c.LineStrokeThickness = LineStrokeThickness;
            c.Visibility = Visibility;
        }));

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        // Strip line messages are added to the same collection after the base checks.
        StripLines.Validate(messages);
    }

    /// <summary>
    /// Compares both font style names with the style's name using case-sensitive ordinal equality;
    /// subclasses can add further references.
    /// </summary>
    public virtual bool IsStyleElementUsed(StyleInfo style)
    {
        // A cleared Font or LabelFont matches no style.
        if (string.Equals(Font, style.Name) ||
            string.Equals(LabelFont, style.Name))
        {
            return true;
        }

        return false;
    }

    public virtual void UpdateStyleReferences(string oldName, string newName)
    {
        // Both font references go through the same rename and match the two properties checked in
        // IsStyleElementUsed, so the two methods cover the same references.
        Font = BindingHelper.UpdateStyleName(Font, oldName, newName);
        LabelFont = BindingHelper.UpdateStyleName(LabelFont, oldName, newName);
    }

    #endregion

    #region xaml serialization

    public virtual void ToXaml(XmlTextWriter writer)
    {
        // Attributes are written before child elements because an XmlWriter accepts attributes
        // only while the start tag is still open.
        writer.WriteStartElement(GetAxisElementName());

        WriteXmlAttributesForStartElement(writer);
        WriteXmlElements(writer);

        writer.WriteEndElement();
    }

    protected virtual void WriteXmlAttributesForStartElement(XmlTextWriter writer)
    {
        if (Font.IsNotNullOrWhiteSpace())
        {
            // The style's foreground and font values become attributes on the axis element itself;
            // when the lookup gives null, none are written.
            StyleInfo styleInfo = ObjectContext.Get<PackageInfo>().Styles[Font];
            if (styleInfo != null)
            {
                styleInfo.ToXamlAttributes(writer, "Foreground", "FontFamily", "FontSize", "FontStyle", "FontWeight");
            }
        }

        if (Header.IsNotNullOrWhiteSpace())
        {
            writer.WriteAttributeString("Header", Header);
        }

        if (LabelRotationAngle.HasValue)
        {
            // Invariant culture keeps a period as the decimal separator whatever the machine
            // locale, e.g. 45.5 rather than 45,5.
            writer.WriteAttributeString("LabelRotationAngle",
                                        LabelRotationAngle.Value.ToString(CultureInfo.InvariantCulture));
        }

        // Enum and bool values are written by name, for example Outside, Hide and False; the
        // attribute names here use Labels in the plural.
        writer.WriteAttributeString("LabelsPosition", LabelPosition.ToString());

        writer.WriteAttributeString("LabelsIntersectAction", LabelIntersectAction.ToString());

        writer.WriteAttributeString("OpposedPosition", OpposedPosition.ToString());

        if (PlotOffset.HasValue)
        {
            writer.WriteAttributeString("PlotOffset", PlotOffset.Value.ToString(CultureInfo.InvariantCulture));
        }

        if (Visibility == false)
        {
            writer.WriteAttributeString("Visibility", "Collapsed");
        }
    }

    protected virtual void WriteXmlElements(XmlTextWriter writer)
    {
        string axisTypeName = GetAxisTypeName();

        if (ShowGridLines)
        {
            // Grid line style: an optional Stroke setter, then a StrokeThickness setter that is
            // always present.
            writer.WriteStartElement(GetAxisElementName() + ".MajorGridLineStyle");
            writer.WriteStartElement("Style");
            writer.WriteAttributeString("TargetType", "Line");

            if (GridlinesStroke.IsNotNullOrEmpty())
            {
                writer.WriteStartElement("Setter");
                writer.WriteAttributeString("Property", "Stroke");
                writer.WriteAttributeString("Value", GridlinesStroke);
                writer.WriteEndElement();
            }

            writer.WriteStartElement("Setter");
            writer.WriteAttributeString("Property", "StrokeThickness");
            // A negative thickness is written as 1. This value and the axis line thickness use
            // the invariant culture, like the numbers elsewhere.
            writer.WriteAttributeString("Value", (GridlinesStrokeThickness < 0 ? 1 : GridlinesStrokeThickness).ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        else
        {
            // Hidden grid lines are expressed as a style with StrokeThickness 0 rather than by
            // omitting the element.
            writer.WriteStartElement(GetAxisElementName() + ".MajorGridLineStyle");
            writer.WriteStartElement("Style");
            writer.WriteAttributeString("TargetType", "Line");
            writer.WriteStartElement("Setter");
            writer.WriteAttributeString("Property", "StrokeThickness");
            writer.WriteAttributeString("Value", "0");
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        // The label template is written for every axis, whether or not a format or width applies.
        writer.WriteStartElement(GetAxisElementName() + ".LabelTemplate");
        WriteXmlElementsForLabelTemplate(writer);
        writer.WriteEndElement();

        // An empty strip line collection writes no StripLines element.
        if (StripLines.Count > 0)
        {
            writer.WriteStartElement(GetAxisElementName() + ".StripLines");
            StripLines.ToXaml(writer);
            writer.WriteEndElement();
        }

        // Example: the theme stroke with thickness 1 writes neither style, while thickness 2
        // writes both, each with the theme stroke and thickness 2. The string comparison is by
        // value.
        if (LineStroke != PackageThemeService.SfChartAxis.LineStroke || LineStrokeThickness != 1d)
        {
            writer.WriteStartElement(GetAxisElementName() + ".AxisLineStyle");
            writer.WriteStartElement("Style");
            writer.WriteAttributeString("TargetType", "Line");

            if (LineStroke.IsNotNullOrEmpty())
            {
                writer.WriteStartElement("Setter");
                writer.WriteAttributeString("Property", "Stroke");
                writer.WriteAttributeString("Value", LineStroke);
                writer.WriteEndElement();
            }

            // A thickness of 0 or below omits this setter, so only the stroke, if any, is written.
            if (LineStrokeThickness > 0)
            {
                writer.WriteStartElement("Setter");
                writer.WriteAttributeString("Property", "StrokeThickness");
                writer.WriteAttributeString("Value", LineStrokeThickness.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();

            // Tick lines get the same stroke and thickness as the axis line, under the same
            // conditions.
            writer.WriteStartElement(GetAxisElementName() + ".MajorTickLineStyle");
            writer.WriteStartElement("Style");
            writer.WriteAttributeString("TargetType", "Line");

            if (LineStroke.IsNotNullOrEmpty())
            {
                writer.WriteStartElement("Setter");
                writer.WriteAttributeString("Property", "Stroke");
                writer.WriteAttributeString("Value", LineStroke);
                writer.WriteEndElement();
            }

            if (LineStrokeThickness > 0)
            {
                writer.WriteStartElement("Setter");
                writer.WriteAttributeString("Property", "StrokeThickness");
                writer.WriteAttributeString("Value", LineStrokeThickness.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Writes a DataTemplate with a Grid holding one TextBlock bound to LabelContent; the Grid
    /// margin, optional format converter, width and font all come from this axis and from
    /// ObjectContext.
    /// </summary>
    protected virtual void WriteXmlElementsForLabelTemplate(XmlTextWriter writer, bool addXamlNamespace = false)
    {
        var packageInfo = ObjectContext.Get<PackageInfo>();
        // Whether this is the primary axis comes from ObjectContext, not from the axis; it picks
        // the margin order and the label width rule below.
        bool primaryAxis = ObjectContext.Get(ObjectContextID.ChartAxisPrimary, true);
        bool hasFormat = LabelFormat.IsNotNullOrWhiteSpace();

        writer.WriteStartElement("DataTemplate");

        // A standalone template needs its own namespace declarations; x and controls are declared
        // only when a format is set, because only then do x:Key and the controls: prefix appear.
        if (addXamlNamespace)
        {
            writer.WriteAttributeString("xmlns", @"http://schemas.microsoft.com/winfx/2006/xaml/presentation");

            if (hasFormat)
            {
                // Takes the part of the full assembly name before the first comma, which is its
                // simple name.
                string controlsAssemblyShortName = typeof(Obdenix.Runtime.Controls.StringToFormattedStringConverter).Assembly.FullName.Split(',')[0].Trim();
                writer.WriteAttributeString("xmlns:x", @"http://schemas.microsoft.com/winfx/2006/xaml");
                writer.WriteAttributeString("xmlns:controls", $"clr-namespace:Obdenix.Runtime.Controls;assembly={controlsAssemblyShortName}");
            }
        }

        writer.WriteStartElement("Grid");
        double labelMargin = LabelMargin ?? 0;
        double labelExtend = LabelExtend ?? 0;
        // Example with LabelMargin 4 and LabelExtend 2, not opposed, labels Outside: a primary
        // axis gets 0,4,0,2 (top 4, bottom 2) and a secondary axis gets 2,0,4,0. Opposed with
        // Inside gives the same, and the other two combinations swap margin and extend.
        if ((OpposedPosition && LabelPosition == SfChartAxisInfoLabelPositions.Inside) || (!OpposedPosition && LabelPosition == SfChartAxisInfoLabelPositions.Outside))
        {
            if (primaryAxis)
            {
                // labelExtend and labelMargin are both formatted with the invariant culture.
                writer.WriteAttributeString("Margin", $"0,{labelMargin.ToString(CultureInfo.InvariantCulture)},0,{labelExtend.ToString(CultureInfo.InvariantCulture)}");
            }
            else
            {
                writer.WriteAttributeString("Margin", $"{labelExtend.ToString(CultureInfo.InvariantCulture)},0,{labelMargin.ToString(CultureInfo.InvariantCulture)},0");
            }
        }
        else
        {
            if (primaryAxis)
            {
                writer.WriteAttributeString("Margin", $"0,{labelExtend.ToString(CultureInfo.InvariantCulture)},0,{labelMargin.ToString(CultureInfo.InvariantCulture)}");
            }
            else
            {
                writer.WriteAttributeString("Margin", $"{labelMargin.ToString(CultureInfo.InvariantCulture)},0,{labelExtend.ToString(CultureInfo.InvariantCulture)},0");
            }
        }

        if (hasFormat)
        {
            // The converter is declared as a Grid resource under the key formatConv, which the
            // TextBlock binding refers to.
            writer.WriteStartElement("Grid.Resources");
            writer.WriteStartElement("controls:StringToFormattedStringConverter");
            writer.WriteAttributeString("x:Key", "formatConv");
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        writer.WriteStartElement("TextBlock");

        if (hasFormat)
        {
            // The format sits inside single quotes in the binding markup, so its own quotes are
            // escaped: 0 'pcs' becomes 0 \'pcs\'. The doubled braces below write literal braces.
            var escapedLabelFormat = LabelFormat?.Replace("'", @"\'") ?? string.Empty;
            writer.WriteAttributeString("Text", $"{{Binding LabelContent, Converter={{StaticResource formatConv}}, ConverterParameter='{escapedLabelFormat}'}}");
        }
        else
        {
            writer.WriteAttributeString("Text", "{Binding LabelContent}");
        }

        if (LabelWrapping)
        {
            writer.WriteAttributeString("TextWrapping", "Wrap");
        }

        // Unlike a missing package model, which only skips the font attributes, a missing chart
        // model stops the write with an exception.
        SfChartInfo chartInfo = ObjectContext.Get<SfChartInfo>(ObjectContextID.ChartModel);
        if (chartInfo == null)
        {
            throw new InvalidOperationException("ChartModel not available in ObjectContext (SfChartAxisInfo)");
        }

        // This is null when the chart has no series list, and comparing with true treats that as
        // no bar series.
        var hasBarSeries = chartInfo.Series?.Any(s => s is ISfChartBarSeriesType);
        var useLabelWidthOfBarSeries = hasBarSeries == true;

        var labelWidth = LabelWidth;
        // The axis's own width is used when positive; otherwise the chart's secondary axis width
        // is taken, which may itself be null or 0.
        if (labelWidth is null or <= 0)
        {
            labelWidth = chartInfo.SecondaryAxis.LabelWidth;
        }
        
        //we need to align the labels of y axes to the factors needed for proper chart rendering on the right side:
        //value axis w/ bar charts need custom label width. Primary axis is y.
        //category (non value) axis w/o bar charts need custom label width: secondary axis is y
        if ((primaryAxis && useLabelWidthOfBarSeries) || (!primaryAxis && !useLabelWidthOfBarSeries))
        {
            // Example: a resolved width of 40 writes Width 40 with right-aligned text, while null
            // or 0 writes neither attribute.
            if (labelWidth is > 0)
            {
                writer.WriteAttributeString("Width", labelWidth.Value.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("TextAlignment", "Right"); //needed for right alignment of labels to the profile.
            }
        }

        if (packageInfo != null)
        {
            // LabelFont is looked up as a style name; unlike the header font, its lookup includes
            // TextDecorations.
            StyleInfo styleInfo = packageInfo.Styles[LabelFont];

            if (styleInfo != null)
            {
                styleInfo.ToXamlAttributes(writer, "Foreground", "FontFamily", "FontSize", "FontStyle", "FontWeight", "TextDecorations");
            }
        }

        // Closes TextBlock, Grid and DataTemplate in that order.
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
    }

    /// <summary>
    /// Returns the label template as XAML text with its namespaces declared; it depends on the same
    /// ObjectContext entries as ToXaml, including the chart model.
    /// </summary>
    public virtual string CreateLabelTemplate()
    {
        var labelTemplate = new StringBuilder();

        // The writers are disposed before ToString so that buffered output is flushed into the
        // StringBuilder.
        using (var stringWriter = new StringWriter(labelTemplate))
        using (var xmlWriter = new XmlTextWriter(stringWriter))
        {
            WriteXmlElementsForLabelTemplate(xmlWriter, true);
        }

        return labelTemplate.ToString();
    }

    /// <summary>
    /// Adds the SfChart XML namespace alias, e.g. SfChart:CategoryAxis for a subclass named
    /// SfChartCategoryAxisInfo.
    /// </summary>
    protected virtual string GetAxisElementName() => "SfChart:" + GetAxisTypeName();

    /// <summary>
    /// Removes every occurrence of SfChart and Info from the class name, not only those at the
    /// ends.
    /// </summary>
    protected virtual string GetAxisTypeName() => GetType().Name.Replace("SfChart", string.Empty).Replace("Info", string.Empty);

    #endregion
}
