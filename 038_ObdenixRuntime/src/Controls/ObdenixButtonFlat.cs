/*
 * Wraps a plain WPF Button as a tappable control with Text, Executing and Font dependency
 * properties; after the template is applied, the inner button's Click is turned into a Tapped
 * event and the Font name is applied through UpdateStyleForControl.
 */
namespace Obdenix.Runtime.Controls
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Flat button without an icon. Executing is exposed, but unlike ObdenixButton it does not
	/// block taps.
	/// </summary>
	public class ObdenixButtonFlat : ObdenixFontBasedControl<Button>, IScriptCallProgressControl
	{
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(ObdenixButtonFlat),
				new PropertyMetadata(string.Empty));

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public static readonly DependencyProperty ExecutingProperty =
			DependencyProperty.Register("Executing", typeof(Visibility), typeof(ObdenixButtonFlat),
				new PropertyMetadata(Visibility.Collapsed));

		public Visibility Executing
		{
			get { return (Visibility)GetValue(ExecutingProperty); }
			set { SetValue(ExecutingProperty, value); }
		}
		public static readonly DependencyProperty FontProperty =
			DependencyProperty.Register("Font", typeof(string), typeof(ObdenixButtonFlat),
				new PropertyMetadata("default", OnFontPropertyChanged));

		public string Font
		{
			get { return (string)GetValue(FontProperty); }
			set { SetValue(FontProperty, value); }
		}

		private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var _this = ((ObdenixButtonFlat)d);
			_this.OnFontChanged((string)e.OldValue, (string)e.NewValue);
		}

		/// <summary>
		/// Changes made before the template is applied are skipped; UpdateVisual reapplies the
		/// current Font, so a skipped change is picked up there.
		/// </summary>
		protected virtual void OnFontChanged(string oldValue, string newValue)
		{
			if (TemplateApplied)
			{
				UpdateFont(newValue);
			}
		}

		public ObdenixButtonFlat()
		{
			DefaultStyleKey = typeof(ObdenixButtonFlat);
		}

		protected override void InitializeTemplate()
		{
			base.InitializeTemplate();
			// Click is handled on BaseControl, the inner Button, rather than on this control.
			BaseControl.Click += OnBaseControlTapped;
		}

		protected override void UpdateVisual()
		{
			base.UpdateVisual();
			UpdateFont(Font);
		}

		/// <summary>
		/// No TemplateApplied check here; OnFontChanged does that check before calling.
		/// </summary>
		protected virtual void UpdateFont(string font)
		{
			this.UpdateStyleForControl(BaseControl, font);
		}

		/// <summary>
		/// Gated by IsTapEnabled alone; each Click of the inner button raises one Tapped event.
		/// </summary>
		protected virtual void OnBaseControlTapped(object sender, RoutedEventArgs e)
		{
			if (IsTapEnabled)
			{
				RaiseTapped();
			}
		}
	}
}
