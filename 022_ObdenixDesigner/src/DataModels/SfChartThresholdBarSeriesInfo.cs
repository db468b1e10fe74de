/*
 * Marks a threshold variant of the bar series with nothing added. The constructor calls
 * SetUnchanged, and CloneOverride returns a new instance of this type, so copies keep the
 * threshold kind.
 */
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
	[DisplayName("Threshold Bar Series")]
	[AssociatedChartIcon("pb_chart_bar_threshold")]
	internal class SfChartThresholdBarSeriesInfo : SfChartBarSeriesInfo, ISfChartBarSeriesType
	{
		#region Constructor

		/// <summary>
		/// Constructor for SfChartThresholdBarSeriesInfo.
		/// </summary>
		public SfChartThresholdBarSeriesInfo()
		{
			SetUnchanged();
		}
		#endregion

		#region Overrides

		protected override object CloneOverride()
		{
			return new SfChartThresholdBarSeriesInfo();
		}
		#endregion
	}
}
