/*
 * Holds the settings of a spline area series. It adds no properties to the XY data series
 * settings, and its clone starts as a new instance of this class.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Spline Area Series")]
    [AssociatedChartIcon("pb_chart_spline_area")]
    [PbChartEditor(typeof(SfChartSplineAreaSeriesEditor))]
    class SfChartSplineAreaSeriesInfo : SfChartXyDataSeriesInfo, ISfChartSeriesGradientSupport
    {
        #region Constructor

        public SfChartSplineAreaSeriesInfo()
        {
            SetUnchanged();
        }

        #endregion

        #region Clone

        protected override object CloneOverride()
        {
            return new SfChartSplineAreaSeriesInfo();
        }

        #endregion
    }
}
