/*
 * Wraps a RepeatButton as a tappable control with Text, Font, Delay and Interval properties; every
 * Click the inner button raises while IsTapEnabled is true becomes a Tapped event, so holding it
 * down yields a series of taps rather than one.
 */
namespace Obdenix.Runtime.Controls
{
	using System.Windows;
	using System.Windows.Controls;

	public class ObdenixButtonFlatRepeat : ObdenixFontBasedControl<System.Windows.Controls.Primitives.RepeatButton>
	{
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(ObdenixButtonFlatRepeat),
				new PropertyMetadata(string.Empty));

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		public static readonly DependencyProperty FontProperty =
			DependencyProperty.Register("Font", typeof(string), typeof(ObdenixButtonFlatRepeat),
				new PropertyMetadata("default", OnFontPropertyChanged));

		public string Font
		{
			get { return (string)GetValue(FontProperty); }
			set { SetValue(FontProperty, value); }
		}

		private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var _this = ((ObdenixButtonFlatRepeat)d);
			_this.OnFontChanged((string)e.OldValue, (string)e.NewValue);
		}

		/// <summary>
		/// Changes made before the template is applied are skipped; UpdateVisual reapplies the
		/// current Font, so they are picked up there.
		/// </summary>
		protected virtual void OnFontChanged(string oldValue, string newValue)
		{
			if (TemplateApplied)
			{
				UpdateFont(newValue);
			}
		}

		/// <summary>
		/// Delay defaults to 300 and Interval to 100; neither has a change callback, so this class
		/// runs no update when they change.
		/// </summary>
		public static readonly DependencyProperty DelayProperty =
			DependencyProperty.Register("Delay", typeof(int), typeof(ObdenixButtonFlatRepeat),
				new PropertyMetadata(300));

		public int Delay
		{
			get { return (int)GetValue(DelayProperty); }
			set { SetValue(DelayProperty, value); }
		}

		public static readonly DependencyProperty IntervalProperty =
			DependencyProperty.Register("Interval", typeof(int), typeof(ObdenixButtonFlatRepeat),
				new PropertyMetadata(100));

		public int Interval
		{
			get { return (int)GetValue(IntervalProperty); }
			set { SetValue(IntervalProperty, value); }
		}

		public ObdenixButtonFlatRepeat()
		{
			DefaultStyleKey = typeof(ObdenixButtonFlatRepeat);
		}

		protected override void InitializeTemplate()
		{
			base.InitializeTemplate();
			BaseControl.Click += OnBaseControlClick;
		}

		protected override void UpdateVisual()
		{
			base.UpdateVisual();
			UpdateFont(Font);
		}

		protected virtual void UpdateFont(string font)
		{
			this.UpdateStyleForControl(BaseControl, font);
		}

		/// <summary>
		/// Called for the press and again for each repeat while the button is held; every call
		/// checks IsTapEnabled anew, so disabling taps mid-hold stops further Tapped events.
		/// </summary>
		protected virtual void OnBaseControlClick(object sender, RoutedEventArgs e)
		{
			if (IsTapEnabled)
			{
				RaiseTapped();
			}
		}
	}
}
