/*
 * Models a chart control for the designer: it holds the font, two axes with their type selectors,
 * a legend and a collection of series, and turns them into XAML. Style and data-element queries
 * and renames are passed down to the axes, the legend and every series, and their results are
 * combined here. Cloning starts from a new default instance and then copies each value, giving the
 * copy its own cloned axes, legend and series. ToXaml sets several ObjectContext values before the
 * nested parts write themselves, so those parts can read the chart model, which axis slot is being
 * written and resource flags.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Json;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Localization;
using CategoryOrderAttribute = Xceed.Wpf.Toolkit.PropertyGrid.Attributes.CategoryOrderAttribute;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("Advanced Chart")]
    [LocalizedDisplayName("_General_Chart")]
    [DisplayIcon("pb_control_chart")]
    [AssociatedVisual(typeof(SfChartItem))]
    [AssociatedMock(typeof(SfChartMock))]
    [CategoryOrder("Chart",1)]
    [PbControlEditor(typeof(SfChartInfoEditor), typeof(MultipleSfChartInfoEditor))]
    internal class SfChartInfo: ControlInfo
    {   
        private string _font;
        /// <summary>
        /// The axis type is stored apart from the axis object; the constructor pairs
        /// DateTimeCategory with a date-time category axis and Numerical with a numerical axis.
        /// </summary>
        private SfChartAxisInfoTypes _primaryAxisType;
        private SfChartAxisInfo _primaryAxis;
        private SfChartAxisInfoTypes _secondaryAxisType;
        private SfChartAxisInfo _secondaryAxis;
        private bool _clipToBounds;
        private bool _previewBackgroundToggle;
        private SfChartLegendInfo _legend;
        private SfChartSeriesInfoCollection _series;
        #region Properties

        /// <summary>
        /// Gets or sets the series.
        /// </summary>
        /// <value>
        /// The series.
        /// </value>
        [Display(Name = "SfChartInfo_Data_Series", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(SfChartSeriesPropertyEditor), typeof(SfChartSeriesPropertyEditor))]
        [ShowInGrid(false)]
        public virtual SfChartSeriesInfoCollection Series
        {
            get { return _series; }
            // Only the setters of nested objects (Series, both axes and Legend) pass the extra
            // true argument to SetProperty.
            set { SetProperty(value, ref _series, nameof(Series), true); }
        }
        /// <summary>
        /// Determines whether the designer presentation shows a dark background.
        /// </summary>
        [Browsable(false)]
        [ShowInGrid(false)]
        [Display(Name = "_General_SimulateDarkBackground", GroupName = "_General_Appearance", ResourceType = typeof(Resources))]
        [Category("App")]
        public bool PreviewBackgroundToggle
        {
            get { return _previewBackgroundToggle; }
            // Hidden from the property grid; ToXaml reads it and sets a context flag only when it
            // is true.
            set { SetProperty(value, ref _previewBackgroundToggle, nameof(PreviewBackgroundToggle)); }
        }

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        /// <value>
        /// The font.
        /// </value>
        [Display(Name = "_General_Font", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor), null)]
        public string Font
        {
            get { return _font; }
            set { SetProperty(value, ref _font, nameof(Font)); }
        }

        /// <summary>
        /// Gets or sets the type of the primary axis.
        /// </summary>
        /// <value>
        /// The type of the primary axis.
        /// </value>
        [Display(Name = "SfChartInfo_PrimaryAxisType", GroupName = "_General_General", Order = 6, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(SfChartPrimaryAxisPropertyEditor), typeof(SfChartPrimaryAxisPropertyEditor))]
        public SfChartAxisInfoTypes PrimaryAxisType
        {
            get { return _primaryAxisType; }
            set { SetProperty(value, ref _primaryAxisType, nameof(PrimaryAxisType)); }
        }
        
        /// <summary>
        /// Gets or sets the primary axis information.
        /// </summary>
        /// <value>
        /// The primary axis information.
        /// </value>
        [Browsable(false)]
        [JsonConverter(typeof(SfChartAxisInfoConverter))]
        [Display(Name = "_General_PrimaryAxis", GroupName = "_General_PrimaryAxis", Order = 2,ResourceType = typeof(Resources))]
        [Category("PrimAxis")]
        [AssociatedChartIcon("pb_chart_column")]
        public SfChartAxisInfo? PrimaryAxis
        {
            get { return _primaryAxis; }
            set { SetProperty(value, ref _primaryAxis, nameof(PrimaryAxis), true); }
        }

        /// <summary>
        /// Gets or sets the secondary axis.
        /// </summary>
        /// <value>
        /// The secondary axis.
        /// </value>
        [Display(Name = "SfChartInfo_SecondaryAxisType", GroupName = "_General_General", Order = 7, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(SfChartSecondaryAxisPropertyEditor), typeof(SfChartSecondaryAxisPropertyEditor))]
        public SfChartAxisInfoTypes SecondaryAxisType
        {
            get { return _secondaryAxisType; }
            set { SetProperty(value, ref _secondaryAxisType, nameof(SecondaryAxisType)); }
        }
        
        /// <summary>
        /// Gets or sets the secondary axis.
        /// </summary>
        /// <value>
        /// The secondary axis.
        /// </value>
        [Browsable(false)]
        [JsonConverter(typeof(SfChartAxisInfoConverter))]
        [Display(Name = "_General_SecondaryAxis", GroupName = "_General_SecondaryAxis", Order = 3, ResourceType = typeof(Resources))]
        [Category("SecAxis")]
        [AssociatedChartIcon("pb_chart_bar")]
        public SfChartAxisInfo? SecondaryAxis
        {
            get { return _secondaryAxis; }
            set { SetProperty(value, ref _secondaryAxis, nameof(SecondaryAxis), true); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [clip to bounds].
        /// </summary>
        /// <value>
        /// <c>true</c> if [clip to bounds]; otherwise, <c>false</c>.
        /// </value>
        [Display(Name = "SfChartInfo_ClipToBounds", GroupName = "_General_Layout", Order = 4, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [ShowInGrid(false)]
        public bool ClipToBounds
        {
            get { return _clipToBounds; }
            set { SetProperty(value, ref _clipToBounds, nameof(ClipToBounds)); }
        }

        /// <summary>
        /// Gets or sets the legend.
        /// </summary>
        /// <value>
        /// The legend.
        /// </value>
        [Browsable(false)]
        [Display(Name = "_General_Legend", GroupName = "_General_Appearance", Order = 1, ResourceType = typeof(Resources))]
        [Category("App")]
        [AssociatedChartIcon("pb_icon_function")]
        public SfChartLegendInfo Legend
        {
            get { return _legend; }
            set { SetProperty(value, ref _legend, nameof(Legend), true); }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SfChartInfo" /> class.
        /// </summary>
        public SfChartInfo()
        {
            // Defaults are a 700 by 500 chart with a 10,10 margin, the small default font, no grid
            // lines on the primary axis, clipping on and an empty legend and series collection.
            this.Width = 700;
            this.Height = 500;
            this.Margin = new ThicknessInfo(10, 10);
            this.Font = DefaultFonts.Small;
            this.PrimaryAxisType = SfChartAxisInfoTypes.DateTimeCategory;
            this.PrimaryAxis = new SfChartDateTimeCategoryAxisInfo();
            // Has to follow the PrimaryAxis assignment, because it changes the axis object created
            // on the line before.
            this.PrimaryAxis.ShowGridLines = false;
            this.SecondaryAxisType = SfChartAxisInfoTypes.Numerical;
            this.SecondaryAxis = new SfChartNumericalAxisInfo();
            
            
            this.ClipToBounds = true;
            this.Legend = new SfChartLegendInfo();
            this.Series = new SfChartSeriesInfoCollection();
            this.Padding = new PaddingInfo(); //Override Default PaddingInfo

            // Runs last, after every default has been assigned, including the nested axis, legend
            // and series objects.
            SetUnchanged();
        }
        
        /// <summary>
        /// Clears the two axes the constructor created before the stored data is read in, so the
        /// axes come only from the data, through SfChartAxisInfoConverter. An axis missing from the
        /// data stays null, which is why the style methods reach the axes with null-conditional
        /// calls.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            PrimaryAxis = null;   
            SecondaryAxis = null;   
        }
        
        /// <summary>
        /// Creates a clear and new copy of this class.
        /// </summary>
        /// <returns>The new object.</returns>
        protected override object CloneOverride()
        {
            // Returns a chart with constructor defaults; CloneProperties then overwrites them with
            // this instance's values.
            return new SfChartInfo();
        }

        /// <summary>
        /// Clones the properties.
        /// </summary>
        /// <param name="clone">The clone.</param>
        /// <returns></returns>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfChartInfo>(c =>
            {
                c.Font = this.Font;
                c.PrimaryAxisType = this.PrimaryAxisType;
                // The axes, legend and series get their own Clone() results rather than this
                // instance's references, so later edits to the copy act on separate objects.
                c.PrimaryAxis = this.PrimaryAxis.Clone() as SfChartAxisInfo;
                c.SecondaryAxisType = this.SecondaryAxisType;
                c.SecondaryAxis = this.SecondaryAxis.Clone() as SfChartAxisInfo;
                c.ClipToBounds = this.ClipToBounds;
                c.PreviewBackgroundToggle = this.PreviewBackgroundToggle;
                c.Legend = this.Legend.Clone() as SfChartLegendInfo;
                c.Series = this.Series.Clone() as SfChartSeriesInfoCollection;

            }));
        }
        
        #region Validation

        /// <summary>
        /// Validates the specified messages.
        /// </summary>
        /// <param name="messages">The messages.</param>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
        }
        
        #endregion
        
        #region Method Overrides
        
        public override System.Collections.IList GetPropertiesForGrid(bool isDragging = false)
        {
            // Adds six property names after whatever the base list already holds, in the order
            // shown.
            System.Collections.IList properties = base.GetPropertiesForGrid(isDragging);
            
            properties.Add(nameof(Series));
            properties.Add(nameof(Title));
            properties.Add(nameof(Subtitle));
            properties.Add(nameof(ShadowDepth));
            properties.Add(nameof(Background));
            properties.Add(nameof(Padding));
            return properties;
        }

        /// <inheritdoc />
        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // Stops at the first series that uses the element, so this chart is added to the usage
            // list at most once per call.
            foreach (SfChartSeriesInfo series in Series)
            {
                if (series.IsDataElementUsed(element))
                {
                    List<ControlInfo>? usages = ObjectContext.Get<List<ControlInfo>>(ObjectContextID.Controls);
                    // The chart is recorded only while usage collection is switched on, and only
                    // if the Controls list is present in the context. Either way, the method still
                    // returns true.
                    var usageCollecting = ObjectContext.Get<bool>(ObjectContextID.ControlsActive);
                    if (usageCollecting)
                        usages?.Add(this);

                    return true;
                }
            }

            return false;
        }

        public override bool IsStyleElementUsed(StyleInfo style)
        {
            // A null font matches no style.
            if (string.Equals(Font, style.Name))
                return true;

            // Checks run in order: the chart font, both axes, the legend, conditional formatting
            // and then each series. A null axis or legend counts as not using the style, because
            // the comparison with true fails.
            if (PrimaryAxis?.IsStyleElementUsed(style) == true ||
                SecondaryAxis?.IsStyleElementUsed(style) == true ||
                Legend?.IsStyleElementUsed(style) == true ||
                BindingHelper.ContainsStyleInConditionalFormatting(style, this.ConditionalFormatting))
            {
                return true;
            }

            foreach (var series in Series)
            {
                if (series.IsStyleElementUsed(style))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Updates all style name references.
        /// </summary>
        /// <param name="oldName">The old style name.</param>
        /// <param name="newName">The new style name.</param>
        public override void UpdateStyleReferences(string oldName, string newName)
        {
            // The base reference update runs first; then the chart font, both axes, the legend and
            // every series are renamed, and null axes or a null legend are skipped.
            base.UpdateStyleReferences(oldName, newName);
            Font = BindingHelper.UpdateStyleName(Font, oldName, newName);
            PrimaryAxis?.UpdateStyleReferences(oldName, newName);
            SecondaryAxis?.UpdateStyleReferences(oldName, newName);
            Legend?.UpdateStyleReferences(oldName, newName);
            foreach (var series in Series)
            {
                series.UpdateStyleReferences(oldName, newName);
            }
        }

        /// <inheritdoc />
        public override IList<string> GetDataElementReferences()
        {
            // Builds the union of every series' references in first-seen order. For example,
            // series A returning [x, y] and series B returning [y, z] gives [x, y, z]. An empty
            // Series collection yields an empty list.
            List<string> dataElementList = new();
            foreach (var series in Series)
            {
                var seriesDataElementList = series.GetDataElementReferences();
                foreach (string dataElementName in seriesDataElementList)
                {
                    if (!dataElementList.Contains(dataElementName))
                        dataElementList.Add(dataElementName);
                }
            }

            return dataElementList;
        }
        
        /// <summary>
        /// Updates all data element name references.
        /// </summary>
        /// <param name="oldName">The old data element name.</param>
        /// <param name="newName">The new data element name.</param>
        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            foreach (var series in Series)
            {
                series.UpdateDataElementReferences(oldName, newName);
            }
        }
        
        /// <summary>
        /// Creates the xaml code.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void ToXaml(XmlTextWriter writer)
        {
            const string chartPrefix = "SfChart";
            
            // When this context value is false (the default), a Grid with the SfChart namespace
            // mapping is placed between the shadow frame and the chart.
            var isUwp = ObjectContext.Get("XAMLCodeGen4WPF", false);
            
            writer.WriteStartElement("controls:ObdenixShadowFrame");
            // Padding, the inherited control attributes and the conditional-formatting attribute
            // are written straight after the frame's start tag, because an XmlTextWriter accepts
            // attributes only before an element's content.
            Padding?.ToShadowFrameAttributesXaml(writer);
            ToXaml(writer, false, true);
            WriteConditionalFormattingAttribute(writer);
            
            if (!isUwp)
            { 
                writer.WriteStartElement("Grid");
                writer.WriteAttributeString("xmlns:SfChart", "using:Syncfusion.UI.Xaml.Charts");
            }

            writer.WriteStartElement("controls:ObdenixChart");
            
            // Both values go into the left and right slots of the Left,Top,Right,Bottom margin;
            // top and bottom stay 0. For example, Background "#FF0000" gives "10,0,10,0", while a
            // null, empty or "transparent" background gives "0,0,0,0".
            int topBottomMargin = 0;
            int leftRightMargin = 0;
            if (!string.IsNullOrEmpty(Background) && 
                !Background.Equals("Transparent", StringComparison.InvariantCultureIgnoreCase))
            {
                topBottomMargin = 10;
                leftRightMargin = 10;
            }
            writer.WriteAttributeString("Margin", $"{topBottomMargin},0,{leftRightMargin},0");

            writer.WriteAttributeString("AreaBorderThickness", "0");
            if (!Font.IsNullOrWhiteSpace())
            {
                // Looks the font up by name in the package styles. When the lookup yields null, no
                // font attributes are written and the chart keeps its own font.
                var style = ObjectContext.Get<PackageInfo>().Styles[Font];
                style?.ToXamlAttributes(writer, "Foreground", "FontFamily", "FontSize", "FontStyle", "FontWeight");
            }

            if (PreviewBackgroundToggle)
                ObjectContext.Set("PreviewBackgroundToggle", true);

            // Stored before any resource, axis or series writing, so code running inside those
            // calls can reach this chart through the context.
            ObjectContext.Set(ObjectContextID.ChartModel, this);
            // A Resources section is written only when at least one series reports a custom
            // template. The list placed in the context and the Resources flag are set before the
            // series write their resource elements; neither is reset in this method.
            if (Series.Any(s => s.ContainsCustomTemplate()))
            {
                List<string> seriesTypesUsingCustomTemplates = new();
                ObjectContext.Set("SeriesTypesUsingCustomTemplates", seriesTypesUsingCustomTemplates);
                
                writer.WriteStartElement($"{chartPrefix}:{chartPrefix}.Resources");
                ObjectContext.Set("Resources", true);
                foreach (var series in Series)
                {
                    series.WriteXmlElementsForChartResources(writer);
                }
                writer.WriteEndElement();
            }
            writer.WriteStartElement($"{chartPrefix}:{chartPrefix}.PrimaryAxis");
            // Set just before each axis writes itself, so that code reading this value during the
            // axis ToXaml sees true for the primary slot and false for the secondary slot.
            ObjectContext.Set(ObjectContextID.ChartAxisPrimary, true);
            PrimaryAxis.ToXaml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement($"{chartPrefix}:{chartPrefix}.SecondaryAxis");
            ObjectContext.Set(ObjectContextID.ChartAxisPrimary, false);
            SecondaryAxis.ToXaml(writer);
            writer.WriteEndElement();

            // When ShowLegend is false, nothing is written for the legend. The legend writes its
            // own SfChart.Legend wrapper element.
            if (Legend.ShowLegend)
            {
                Legend.ToXaml(writer);
            }
            
            // Series are written directly inside the chart element, after the axes and legend, in
            // collection order.
            foreach (var series in Series)
            {
                series.ToXaml(writer);
            }

            // Closes the chart element; the Grid is closed next only if it was opened above, and
            // the last call closes the shadow frame, so the start and end calls stay balanced on
            // both paths.
            writer.WriteEndElement();
            if (!isUwp)
                writer.WriteEndElement();


            writer.WriteEndElement();
        }

        #endregion
    }
}
