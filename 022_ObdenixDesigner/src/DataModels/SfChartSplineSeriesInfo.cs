/*
 * Holds the settings of a spline series. A new series gets a stroke thickness of 5 and the line
 * color from SfChartHelper, the color is applied again after deserialization, and the Stroke entry
 * is left out of the property grid.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System.Collections;
using System.Runtime.Serialization;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Spline Series")]
    [AssociatedChartIcon("pb_chart_spline")]
    [PbChartEditor(typeof(SfChartSplineSeriesEditor))]
    class SfChartSplineSeriesInfo : SfChartXyDataSeriesInfo
    {
        #region Constructor

        public SfChartSplineSeriesInfo()
        {
            StrokeThickness = 5;
            SfChartHelper.SetLineColor(this);
            SetUnchanged();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Runs once deserialization has filled the object, so loaded series also get the helper's
        /// line color.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            SfChartHelper.SetLineColor(this);
        }

        #endregion

        #region Public APIs

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList properties = base.GetPropertiesForGrid(isDragging);

            properties.Remove("Stroke");

            return properties;
        }

        #endregion

        #region Clone

        protected override object CloneOverride()
        {
            return new SfChartSplineSeriesInfo();
        }

        #endregion
    }
}
