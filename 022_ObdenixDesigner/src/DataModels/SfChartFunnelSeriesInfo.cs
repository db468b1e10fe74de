/*
 * Describes a funnel chart series in the designer. It adds a mode and an optional minimum width to
 * the triangular series settings, shows both in the property grid, copies them when the series is
 * cloned, and writes them as attributes of the series' start element after the base attributes. A
 * new instance starts in ValueIsWidth mode with no minimum width.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using System.Collections;
using System.Xml;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Globalization;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Funnel Series")]
    [AssociatedChartIcon("pb_chart_funnel")]
    [PbChartEditor(typeof(SfChartFunnelSeriesEditor))]
    class SfChartFunnelSeriesInfo : SfChartTriangularSeriesInfo
    {
        #region Fields

        private SfChartFunnelSeriesInfoModes _mode;
        /// <summary>
        /// Null means no minimum width was chosen, and WriteXmlAttributesForStartElement then
        /// writes no MinWidth attribute at all.
        /// </summary>
        private double? _minWidth;

        #endregion

        #region Public Properties

        [Display(
           Name = "_General_Mode",
           GroupName = "_General_General",
           ResourceType = typeof(Resources)
           )]
        [Category("Gen")]
        public SfChartFunnelSeriesInfoModes Mode
        {
            get => _mode;
            set => SetProperty(value, ref _mode, "Mode");
        }

        [Display(
           Name = "SfChartFunnelSeriesInfo_MinimumWidth",
           GroupName = "_General_General",
           ResourceType = typeof(Resources)
           )]
        [Category("Gen")]
        public double? MinWidth
        {
            get => _minWidth;
            set => SetProperty(value, ref _minWidth, "MinWidth");
        }

        #endregion

        #region Constructor

        public SfChartFunnelSeriesInfo()
        {
            // The default mode is assigned before SetUnchanged, so that call runs only after every
            // constructor default is in place.
            Mode = SfChartFunnelSeriesInfoModes.ValueIsWidth;
            SetUnchanged();
        }

        #endregion

        #region Clone

        protected override object CloneOverride()
        {
            return new SfChartFunnelSeriesInfo();
        }

        /// <summary>
        /// Copies this class's two properties onto the clone made by CloneOverride, then hands the
        /// clone to the base for the inherited values. A property added here needs its own line in
        /// the lambda, or clones will lose it.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfChartFunnelSeriesInfo>
                (
                    c =>
                    {
                        c.Mode = Mode;
                        c.MinWidth = MinWidth;
                    }
                ));
        }

        #endregion

        #region Public APIs

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList properties = base.GetPropertiesForGrid(isDragging);

            // These two are appended after the base entries, so they follow the inherited
            // properties in the grid list.
            properties.Add("Mode");
            properties.Add("MinWidth");

            return properties;
        }

        #endregion

        #region Internal Methods

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);
            // The mode is always written, as its enum name, for example ValueIsWidth.
            writer.WriteAttributeString("FunnelMode", Mode.ToString());
            if (MinWidth.HasValue)
            {
                // The invariant culture uses a period as the decimal separator in every locale, so
                // a MinWidth of 12.5 is written as 12.5, never 12,5.
                writer.WriteAttributeString("MinWidth", MinWidth.Value.ToString(CultureInfo.InvariantCulture));
            }
        }

        #endregion
    }
}
