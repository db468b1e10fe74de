/*
 * Area series whose segments are ObdenixAreaSegment instances and which carries an IsGradient flag
 * down to them. CreateSegments copies the current IsGradient value onto each new segment. Later
 * changes of the flag, once the template has been applied, ask the owning ObdenixChart to rebuild
 * segments. ItemsSource values that the extension methods treat as a special source are kept away
 * from the base series handling. UpdateFromSpecialSource turns such a source into data points and
 * assigns them as ItemsSource.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer.Controls.Runtime
{
	public class ObdenixAreaSeries : AreaSeries, IObdenixChartSeries, IObdenixSegmentHandling, IObdenixGradientHandling
	{
		public static readonly DependencyProperty IsGradientProperty = DependencyProperty.Register(
			"IsGradient", typeof(bool), typeof(ObdenixAreaSeries), new PropertyMetadata(false, new PropertyChangedCallback(OnIsGradientPropertyChanged)));

		public bool IsGradient
		{
			get { return (bool)GetValue(IsGradientProperty); }
			set { SetValue(IsGradientProperty, value); }
		}

		private static void OnIsGradientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ObdenixAreaSeries)d).OnIsGradientChanged((bool)e.OldValue, (bool)e.NewValue);
		}

		protected virtual void OnIsGradientChanged(bool oldValue, bool newValue)
		{
			// Before OnApplyTemplate has run, the change is not forwarded; the flag is picked up
			// when CreateSegments runs instead.
			if (this.TemplateApplied)
			{
				this.UpdateSegments();
			}
		}

		public ObservableCollection<Syncfusion.UI.Xaml.Charts.ChartSegment> ChartSegments
		{
			get { return this.Segments; }
		}

		/// <summary>
		/// Becomes true after the first CreateSegments call and is never reset in this class.
		/// </summary>
		public bool ChartSegmentsCreated { get; protected set; }

		protected bool TemplateApplied { get; set; }

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			this.TemplateApplied = true;
		}

		protected virtual void UpdateSegments()
		{
			ObdenixChart area = this.Area as ObdenixChart;
			if (area != null)
			{
				// If Area is not an ObdenixChart, or is null, the IsGradient change stays on the
				// series and is not shown until segments are next created.
				area.UpdateSegments();
			}
		}

		protected override ChartSegment CreateSegment()
		{
			return new ObdenixAreaSegment();
		}

		public override void CreateSegments()
		{
			base.CreateSegments();
			// Runs after the base has built the segments, so the flag reaches every segment in the
			// new collection.
			this.SetSegmentIsGradient(this.IsGradient);
			this.ChartSegmentsCreated = true;
		}

		protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			// When the ItemsSource binding is redirected, the base handler is skipped for this
			// source.
			if (this.MayRedirectBindingForSpecialSource(newValue))
			{
				return;
			}

			base.OnDataSourceChanged(oldValue, newValue);
		}

		/// <summary>
		/// The empty override stops the base series mouse-move handling from running.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			
		}

		public void UpdateFromSpecialSource(IEnumerable newValue)
		{
			IEnumerable convertedNewValue;
			if (this.TryConvertSpecialSource(newValue, out convertedNewValue))
			{
				// If conversion fails, ItemsSource is left unchanged.
				this.ItemsSource = convertedNewValue;
			}
		}
	}
}
