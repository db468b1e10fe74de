/*
 * Describes a chart trend line, with its label, stroke, fit type and legend settings. The property
 * grid edits it, and ToXaml writes it as an SfChart:Trendline element. As with the other info
 * objects, the setters go through SetProperty. Cloning makes a blank instance and copies all six
 * properties onto it. GetPropertiesForGrid lists the same properties by name. A new property must
 * be added to the clone copy, to the grid list and to ToXaml to take effect in each.
 */
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml;
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Represents a trend line.
    /// </summary>
    [DisplayName("Trendline")]
    [PbChartEditor(typeof(TrendlinesInfoEditor))]
    public class SfChartTrendLineInfo : InfoObject, IPropertyGridBrowsable
    {
        private string _label;
        private string _stroke;
        /// <summary>
        /// Nullable: when null, no StrokeThickness attribute is written.
        /// </summary>
        private double? _strokeThickness;
        private SfChartSeriesInfoTrendLineTypes _type;
        /// <summary>
        /// Written as the VisibilityOnLegend attribute, as "Visible" or "Collapsed", rather than as
        /// a boolean.
        /// </summary>
        private bool _showOnLegend;
        private SfChartSeriesInfoLegendIconTypes _legendIcon;

        /// <summary>
        /// Label of the trend line.
        /// </summary>
        [Display(Name = "_General_Label", ResourceType = typeof(Resources))]
        public string Label
        {
            get { return _label; }
            set { SetProperty(value, ref _label); }
        }

        /// <summary>
        /// Stroke colour of the trend line.
        /// </summary>
        [Display(Name = "SfChartTrendLineInfo_Stroke", ResourceType = typeof(Resources))]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ProjectColor]
        public string Stroke
        {
            get { return _stroke; }
            set { SetProperty(value, ref _stroke); }
        }

        /// <summary>
        /// Stroke thickness of the trend line.
        /// </summary>
        [Display(Name = "_General_StrokeThickness", ResourceType = typeof(Resources))]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        public double? StrokeThickness
        {
            get { return _strokeThickness; }
            set { SetProperty(value, ref _strokeThickness); }
        }

        /// <summary>
        /// Type of the trend line.
        /// </summary>
        [Display(Name = "_General_Type", ResourceType = typeof(Resources))]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<SfChartSeriesInfoTrendLineTypes>))]
        public SfChartSeriesInfoTrendLineTypes Type
        {
            get { return _type; }
            set { SetProperty(value, ref _type); }
        }

        /// <summary>
        /// Determines if the trend line shows up on the Legend.
        /// </summary>
        [Display(Name = "SfChartTrendLineInfo_ShowOnLegend", Order = 11, ResourceType = typeof(Resources))]
        public bool ShowOnLegend
        {
            get { return _showOnLegend; }
            set { SetProperty(value, ref _showOnLegend); }
        }

        /// <summary>
        /// LegendIcon of the trend line.
        /// </summary>
        [Display(Name = "_General_LegendIcon", Order = 12, ResourceType = typeof(Resources))]
        public SfChartSeriesInfoLegendIconTypes LegendIcon
        {
            get { return _legendIcon; }
            set { SetProperty(value, ref _legendIcon); }
        }

        /// <summary>
        /// The name shown for the trend line.
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            // The same fixed text is returned for every trend line.
            get { return "Definition"; }
        }

        /// <summary>
        /// Initializes a new instance of the SfChartTrendLineInfo class.
        /// </summary>
        public SfChartTrendLineInfo()
        {
            // A new trend line is a linear SteelBlue line of thickness 4 that does not appear on
            // the legend. SetUnchanged runs last, after these defaults are in place.
            Stroke = "SteelBlue";
            StrokeThickness = 4.0;
            Type = SfChartSeriesInfoTrendLineTypes.Linear;
            ShowOnLegend = false;
            LegendIcon = SfChartSeriesInfoLegendIconTypes.SeriesType;
            SetUnchanged();
        }

        /// <summary>
        /// Performs the actual cloning.
        /// </summary>
        /// <returns>A clone of the instance.</returns>
        protected override object CloneOverride()
        {
            // This instance gets the constructor defaults, which CloneProperties then overwrites
            // with the source's values.
            return new SfChartTrendLineInfo();
        }

        /// <summary>
        /// Performs the property cloning.
        /// </summary>
        /// <param name="clone">The clone.</param>
        protected override object CloneProperties(object clone)
        {
            // All six properties are copied through their setters before the result goes to
            // base.CloneProperties.
            return base.CloneProperties(clone.As<SfChartTrendLineInfo>(c =>
            {
                c.Label = Label;
                c.Stroke = Stroke;
                c.StrokeThickness = StrokeThickness;
                c.Type = Type;
                c.ShowOnLegend = ShowOnLegend;
                c.LegendIcon = LegendIcon;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            // No trend-line rule is added beyond the base validation.
            base.Validate(messages);
        }

        public virtual System.Collections.IList GetPropertiesForGrid(bool isDragging = false)
        {
            // The names must equal the property names. Renaming a property without changing this
            // list removes it from the grid.
            return new List<string>() { "Label", "Stroke", "StrokeThickness", "Type", "ShowOnLegend",
            "LegendIcon"};
        }

        public virtual System.Collections.IList GetPropertiesForGridInMultipleSelection()
        {
            // A new empty list is returned on each call.
            return new List<string>();
        }

        public virtual void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("SfChart:Trendline");
            // Label and Stroke are written only when non-empty. StrokeThickness is written only
            // when it has a value, using the invariant culture, so 4.0 becomes "4".
            if (!Label.IsNullOrEmpty())
            {
                writer.WriteAttributeString("Label", Label);
            }
            if (!Stroke.IsNullOrEmpty())
            {
                writer.WriteAttributeString("Stroke", Stroke);
            }
            if (StrokeThickness.HasValue)
            {
                writer.WriteAttributeString("StrokeThickness", StrokeThickness.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            // Type, legend visibility and LegendIcon are always written. Type and LegendIcon
            // appear as enum member names.
            writer.WriteAttributeString("Type", Type.ToString());
            // The boolean is mapped to visibility names: true gives "Visible" and false gives
            // "Collapsed".
            writer.WriteAttributeString("VisibilityOnLegend", ShowOnLegend ? "Visible" : "Collapsed");
            writer.WriteAttributeString("LegendIcon", LegendIcon.ToString());

            writer.WriteEndElement();

        }
    }
}
