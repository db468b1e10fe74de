/*
 * Hosts a CircularGauge as a designer item bound to a CircularGaugeInfo model, and maps the
 * model's ShowValue flag onto the gauge after each base refresh.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
	[DisplayName("Circular Gauge")]
	internal class CircularGaugeItem : GaugeItem<CircularGauge, CircularGaugeInfo>
	{
		public override bool UseDefaultActionOnDrag => false;
		static CircularGaugeItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularGaugeItem), new FrameworkPropertyMetadata(typeof(CircularGaugeItem)));
		}

		public CircularGaugeItem() : this(new CircularGaugeInfo())
		{
		}

		public CircularGaugeItem(CircularGaugeInfo model) : base(model)
		{
		}

		protected override void UpdateVisual()
		{
			base.UpdateVisual();
			BaseControl.ShowValue = Model.ShowValue ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Hides the base static factory, so calls through this type create a CircularGaugeInfo.
		/// </summary>
		public static new ControlInfo CreateModel()
		{
			return new CircularGaugeInfo();
		}
	}
}
