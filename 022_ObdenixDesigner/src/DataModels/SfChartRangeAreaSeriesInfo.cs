/*
 * Holds the settings of a range area series. It adds nothing to the range series settings, and its
 * clone starts as a fresh instance of this class.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Range Area Series")]
    [AssociatedChartIcon("pb_chart_area_range")]
    [PbChartEditor(typeof(SfChartAreaRangeColumnSeriesEditor))]
    class SfChartRangeAreaSeriesInfo : SfChartRangeSeriesInfo
    {
        #region Constructor

        public SfChartRangeAreaSeriesInfo()
        {
            SetUnchanged();
        }

        #endregion

        #region Clone

        protected override object CloneOverride()
        {
            return new SfChartRangeAreaSeriesInfo();
        }

        #endregion
    }
}
