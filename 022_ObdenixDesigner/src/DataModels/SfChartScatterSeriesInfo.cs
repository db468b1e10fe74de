/*
 * Holds the settings of a scatter series. It adds a scatter width and height, both 30 on a new
 * series, shows them in the property grid, copies them on clone, and writes both as attributes of
 * the series' start element on every save. Validate requires each size to be strictly positive.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Scatter Series")]
    [AssociatedChartIcon("pb_chart_scatter")]
    [PbChartEditor(typeof(SfChartScatterSeriesEditor))]
    class SfChartScatterSeriesInfo : SfChartXyDataSeriesInfo
    {
        #region Fields

        private double _scatterWidth;
        private double _scatterHeight;

        #endregion

        #region Public Properties

        [Display(
           Name = "SfChartScatterSeriesInfo_ScatterWidth",
           GroupName = "_General_General",
           ResourceType = typeof(Resources)
           )]
        [Category("Gen")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        public double ScatterWidth
        {
            get => _scatterWidth;
            set => SetProperty(value, ref _scatterWidth, "ScatterWidth");
        }

        [Display(
           Name = "SfChartScatterSeriesInfo_ScatterHeight",
           GroupName = "_General_General",
           ResourceType = typeof(Resources)
           )]
        [Category("Gen")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        public double ScatterHeight
        {
            get => _scatterHeight;
            set => SetProperty(value, ref _scatterHeight, "ScatterHeight");
        }

        #endregion

        #region Constructor

        public SfChartScatterSeriesInfo()
        {
            // Both sizes start at 30, which passes the strictly positive check in Validate.
            ScatterWidth = 30;
            ScatterHeight = 30;
            SetUnchanged();
        }

        #endregion

        #region Clone

        protected override object CloneOverride()
        {
            return new SfChartScatterSeriesInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Both sizes are set on the clone, and then the base copies the inherited XY series
            // values.
            return base.CloneProperties(clone.As<SfChartScatterSeriesInfo>
                (
                    c =>
                    {
                        c.ScatterWidth = ScatterWidth;
                        c.ScatterHeight = ScatterHeight;
                    }
                ));
        }

        #endregion

        #region Public APIs

        /// <summary>
        /// Zero fails here even though the grid editor for these properties is a non-negative one.
        /// Each size is checked on its own, so a 0 by 0 series adds two errors.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            if (ScatterWidth <= 0)
            {
                messages.AddError(ResourcesHelper.GetValue("SfChartScatterSeriesInfo_ScatterWidthPropertyIsNotValid_"));
            }

            if (ScatterHeight <= 0)
            {
                messages.AddError(ResourcesHelper.GetValue("SfChartScatterSeriesInfo_ScatterHeightPropertyIsNotValid_"));
            }
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList properties = base.GetPropertiesForGrid(isDragging);

            // Appended after the inherited entries, width before height.
            properties.Add("ScatterWidth");
            properties.Add("ScatterHeight");

            return properties;
        }

        #endregion

        #region Internal Methods

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);

            // Both sizes are written unconditionally, in the invariant culture, so a 30 by 30
            // series writes ScatterWidth="30" and ScatterHeight="30".
            writer.WriteAttributeString("ScatterWidth", ScatterWidth.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ScatterHeight", ScatterHeight.ToString(CultureInfo.InvariantCulture));
        }

        #endregion
    }
}
