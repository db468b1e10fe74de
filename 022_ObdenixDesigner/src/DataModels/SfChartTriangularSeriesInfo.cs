/*
 * Adds a gap ratio and an explode offset to accumulation series, on top of what the base class
 * defines. Concrete triangular series derive from this abstract class. Each member extends its
 * base override: cloning also copies the two values, the grid list swaps Label and LegendIcon for
 * the two new properties, and XAML writing appends them after the base attributes when they are
 * set.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Represents the definition of a triangular series.
    /// </summary>
    internal abstract class SfChartTriangularSeriesInfo : SfChartAccumulationSeriesInfo
    {
        /// <summary>
        /// Both values are nullable. When null, the attribute is left out of the start element.
        /// </summary>
        private double? _gapRatio;
        private double? _explodeOffset;

        /// <summary>
        /// The ratio of the gap between the two triangles.
        /// </summary>
        [Display(Name = "SfChartTriangularSeriesInfo_GapRatio", GroupName = "_General_General", ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(ZeroToOneDoubleUpDownEditor), typeof(ZeroToOneDoubleUpDownEditor))]
        public double? GapRatio
        {
            get { return _gapRatio; }
            set { SetProperty(value, ref _gapRatio); }
        }

        /// <summary>
        /// The offset between a segment and its center (explode mode).
        /// </summary>
        [Display(Name = "SfChartTriangularSeriesInfo_ExplodeOffset", GroupName = "_General_General", ResourceType = typeof(Resources))]
        [Category("Gen")]
        public double? ExplodeOffset
        {
            get { return _explodeOffset; }
            set { SetProperty(value, ref _explodeOffset); }
        }

        /// <summary>
        /// Performs the property cloning.
        /// </summary>
        /// <param name="clone">The clone.</param>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfChartTriangularSeriesInfo>(c =>
            {
                // These two are copied in the lambda passed to base.CloneProperties, so the base
                // class handles the inherited properties.
                c.GapRatio = GapRatio;
                c.ExplodeOffset = ExplodeOffset;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
        }

        public override System.Collections.IList GetPropertiesForGrid(bool isDragging = false)
        {
            var list = base.GetPropertiesForGrid(isDragging);
            // Label and LegendIcon are removed from the list the base built, so they do not show
            // in the grid for triangular series. The two new properties are appended at the end.
            list.Remove("Label");
            list.Remove("LegendIcon");
            list.Add("GapRatio");
            list.Add("ExplodeOffset");

            return list;
        }
        protected override void WriteXmlAttributesForStartElement(System.Xml.XmlTextWriter writer)
        {
            // The base attributes are written first, followed by GapRatio and ExplodeOffset only
            // when they have values, using the invariant culture.
            base.WriteXmlAttributesForStartElement(writer);
            if (GapRatio.HasValue)
            {
                writer.WriteAttributeString("GapRatio", GapRatio.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            if (ExplodeOffset.HasValue)
            {
                writer.WriteAttributeString("ExplodeOffset", ExplodeOffset.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
