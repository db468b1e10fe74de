/*
 * Holds the settings of a stacking area series. It adds no properties to the XY data series
 * settings, and cloning creates a fresh instance of this class.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Stacking Area Series")]
    [AssociatedChartIcon("pb_chart_stacking_area")]
    [PbChartEditor(typeof(SfChartStackingAreaSeriesEditor))]
    class SfChartStackingAreaSeriesInfo : SfChartXyDataSeriesInfo
    {
        #region Constructor

        public SfChartStackingAreaSeriesInfo()
        {
            SetUnchanged();
        }

        #endregion

        #region Clone

        protected override object CloneOverride()
        {
            return new SfChartStackingAreaSeriesInfo();
        }
        #endregion
    }
}
