/*
 * Holds the settings of a 100 percent stacking area series. It adds no properties to the XY data
 * series settings, and its clone starts as a new instance of this class.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Stacking Area 100 Series")]
    [AssociatedChartIcon("pb_chart_stacking_area_100")]
    [PbChartEditor(typeof(SfChartStackingArea100SeriesEditor))]
    class SfChartStackingArea100SeriesInfo : SfChartXyDataSeriesInfo
    {
        #region Constructor

        public SfChartStackingArea100SeriesInfo()
        {
            SetUnchanged();
        }

        #endregion

        #region Clone

        protected override object CloneOverride()
        {
            return new SfChartStackingArea100SeriesInfo();
        }

        #endregion
    }
}
