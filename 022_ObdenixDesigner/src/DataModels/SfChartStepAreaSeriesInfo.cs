/*
 * Marks a step area series with gradient support that adds no properties of its own. The
 * constructor only calls SetUnchanged, and CloneOverride returns a new instance of this type, so
 * clones stay step area series.
 */
using System.ComponentModel;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer.DataModels
{
	[DisplayName("Step Area Series")]
	[AssociatedChartIcon("pb_chart_step_area")]
	[PbChartEditor(typeof(SfChartStepAreaSeriesEditor))]
	internal class SfChartStepAreaSeriesInfo 
		: SfChartXyDataSeriesInfo, 
		ISfChartSeriesGradientSupport
	{
		#region Constructor

		/// <summary>
		/// Constructor for SfChartStepAreaSeriesInfo
		/// </summary>
		public SfChartStepAreaSeriesInfo()
		{
			SetUnchanged();
		}

		#endregion

		#region Overrides

		protected override object CloneOverride()
		{
			return new SfChartStepAreaSeriesInfo();
		}

        #endregion
    }
}
