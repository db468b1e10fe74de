/*
 * Marks a threshold variant of the column series with no extra settings. The constructor calls
 * SetUnchanged, and CloneOverride returns a new instance of this type, so copies keep the
 * threshold kind.
 */
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
	[DisplayName("Threshold Column Series")]
	[AssociatedChartIcon("pb_chart_column_threshold")]
	internal class SfChartThresholdColumnSeriesInfo : SfChartColumnSeriesInfo
	{
		#region Constructor

		/// <summary>
		/// Constructor for SfChartThresholdColumnSeriesInfo.
		/// </summary>
		public SfChartThresholdColumnSeriesInfo()
		{
			SetUnchanged();
		}

		#endregion

		#region Overrides

		protected override object CloneOverride()
		{
			return new SfChartThresholdColumnSeriesInfo();
		}
		#endregion
	}
}
