/*
 * Wraps the PBButton template part as a tappable button whose text, font, corner radius, progress
 * indicator and icon are set through dependency properties. Once the template is applied,
 * InitializeTemplate hooks the inner button's Click, and UpdateVisual pushes font, padding and
 * shadow depth onto it. Clicks become Tapped events only while taps are enabled and Executing is
 * Collapsed, so a button shown as executing ignores further clicks. The icon is decoded from a
 * resource stream into a frozen bitmap and set on the inner button.
 */
namespace Obdenix.Runtime.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Threading.Tasks;

	public class ObdenixButton : ObdenixFontBasedResourceControl<Obdenix.Controls.PBButton>, IScriptCallProgressControl
	{
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(ObdenixButton),
				new PropertyMetadata(string.Empty));

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// Kept as a Visibility rather than a bool; OnBaseControlTapped treats any value other than
		/// Collapsed, including Hidden, as executing and drops the click.
		/// </summary>
		public static readonly DependencyProperty ExecutingProperty =
			DependencyProperty.Register("Executing", typeof(Visibility), typeof(ObdenixButton),
				new PropertyMetadata(Visibility.Collapsed));

		public Visibility Executing
		{
			get { return (Visibility)GetValue(ExecutingProperty); }
			set { SetValue(ExecutingProperty, value); }
		}
		/// <summary>
		/// The default is the string "default"; the name is passed unchanged to
		/// UpdateStyleForControl together with BaseControl.
		/// </summary>
		public static readonly DependencyProperty FontProperty =
			DependencyProperty.Register("Font", typeof(string), typeof(ObdenixButton),
				new PropertyMetadata("default", OnFontPropertyChanged));

		public string Font
		{
			get { return (string)GetValue(FontProperty); }
			set { SetValue(FontProperty, value); }
		}

		private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var _this = ((ObdenixButton)d);
			_this.OnFontChanged((string)e.OldValue, (string)e.NewValue);
		}

		/// <summary>
		/// Changes made before the template is applied are skipped here; UpdateVisual reapplies the
		/// current Font, so a skipped change is picked up there.
		/// </summary>
		protected virtual void OnFontChanged(string oldValue, string newValue)
		{
			if (TemplateApplied)
			{
				UpdateFont(newValue);
			}
		}
		public static readonly DependencyProperty CornerRadiusProperty =
			DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ObdenixButton),
				new PropertyMetadata(new CornerRadius(2)));

		public CornerRadius CornerRadius
		{
			get { return (CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		public static readonly DependencyProperty IndicatorHeightProperty =
			DependencyProperty.Register("IndicatorHeight", typeof(double), typeof(ObdenixButton),
				new PropertyMetadata(6.0));

		public double IndicatorHeight
		{
			get { return (double)GetValue(IndicatorHeightProperty); }
			set { SetValue(IndicatorHeightProperty, value); }
		}

		public static readonly DependencyProperty IndicatorOpacityProperty =
			DependencyProperty.Register("IndicatorOpacity", typeof(double), typeof(ObdenixButton),
				new PropertyMetadata(0.3));

		public double IndicatorOpacity
		{
			get { return (double)GetValue(IndicatorOpacityProperty); }
			set { SetValue(IndicatorOpacityProperty, value); }
		}

		public static readonly DependencyProperty IndicatorBrushProperty =
			DependencyProperty.Register("IndicatorBrush", typeof(Brush), typeof(ObdenixButton),
				new PropertyMetadata(Brushes.BurlyWood));

		public Brush IndicatorBrush
		{
			get { return (Brush)GetValue(IndicatorBrushProperty); }
			set { SetValue(IndicatorBrushProperty, value); }
		}

		public static readonly DependencyProperty IndicatorBackgroundBrushProperty =
			DependencyProperty.Register("IndicatorBackgroundBrush", typeof(Brush), typeof(ObdenixButton),
				new PropertyMetadata(Brushes.LightGray));

		public Brush IndicatorBackgroundBrush
		{
			get { return (Brush)GetValue(IndicatorBackgroundBrushProperty); }
			set { SetValue(IndicatorBackgroundBrushProperty, value); }
		}

		public static readonly DependencyProperty IconPositionProperty =
			DependencyProperty.Register("IconPosition", typeof(Obdenix.Controls.IconPosition), typeof(ObdenixButton),
				new PropertyMetadata(Obdenix.Controls.IconPosition.Left));

		public Obdenix.Controls.IconPosition IconPosition
		{
			get { return (Obdenix.Controls.IconPosition)GetValue(IconPositionProperty); }
			set { SetValue(IconPositionProperty, value); }
		}

		public static readonly DependencyProperty IconXamlProperty =
			DependencyProperty.Register("IconXaml", typeof(string), typeof(ObdenixButton),
				new PropertyMetadata(null));

		public string IconXaml
		{
			get { return (string)GetValue(IconXamlProperty); }
			set { SetValue(IconXamlProperty, value); }
		}

		public static readonly DependencyProperty IconSizeProperty =
			DependencyProperty.Register("IconSize", typeof(double), typeof(ObdenixButton),
				new PropertyMetadata(45.0));

		public double IconSize
		{
			get { return (double)GetValue(IconSizeProperty); }
			set { SetValue(IconSizeProperty, value); }
		}

		public static readonly DependencyProperty IconPaddingProperty =
			DependencyProperty.Register("IconPadding", typeof(Thickness), typeof(ObdenixButton),
				new PropertyMetadata(new Thickness(0, 0, 0, 0)));

		public Thickness IconPadding
		{
			get { return (Thickness)GetValue(IconPaddingProperty); }
			set { SetValue(IconPaddingProperty, value); }
		}

		public static readonly DependencyProperty AlignProperty =
			DependencyProperty.Register("Align", typeof(TextAlignment), typeof(ObdenixButton),
				new PropertyMetadata(TextAlignment.Center));

		public TextAlignment Align
		{
			get { return (TextAlignment)GetValue(AlignProperty); }
			set { SetValue(AlignProperty, value); }
		}

		public ObdenixButton()
		{
			DefaultStyleKey = typeof(ObdenixButton);
		}

		protected override void InitializeTemplate()
		{
			base.InitializeTemplate();
			BaseControl.Click += OnBaseControlTapped;
		}

		/// <summary>
		/// Reapplies font, padding and shadow depth together; PaddingValue and ShadowDepth come
		/// from the base class, and UpdatePadding and UpdateShadowDepth each check TemplateApplied
		/// themselves.
		/// </summary>
		protected override void UpdateVisual()
		{
			base.UpdateVisual();
			UpdateFont(Font);
			UpdatePadding(PaddingValue);
			UpdateShadowDepth(ShadowDepth);
		}

		/// <summary>
		/// Has no TemplateApplied check of its own, unlike UpdatePadding and UpdateShadowDepth, so
		/// callers such as OnFontChanged must check before calling it.
		/// </summary>
		protected virtual void UpdateFont(string font)
		{
			this.UpdateStyleForControl(BaseControl, font);
		}

		protected virtual void UpdatePadding(Thickness padding)
		{
			if (TemplateApplied)
			{
				BaseControl.Padding = padding;
			}
		}

		protected virtual void UpdateShadowDepth(double shadowDepth)
		{
			if (TemplateApplied)
			{
				BaseControl.ShadowDepth = shadowDepth;
			}
		}

		protected override bool CreateResourceIfNeeded()
		{
			return false;
		}

		/// <summary>
		/// BeginInit and EndInit bracket the setup so the stream and cache option are applied
		/// together; with BitmapCacheOption.OnLoad the whole image is decoded at EndInit, so the
		/// bitmap no longer needs the stream afterwards.
		/// </summary>
		protected override async Task UpdateResourceOverrideAsync(Resource resource)
		{
			var icon = new BitmapImage();
			icon.BeginInit();
			icon.StreamSource = await resource.GetStreamAsync();
			icon.CacheOption = BitmapCacheOption.OnLoad;
			icon.EndInit();

			// Freezing makes the bitmap read-only so it can be shared across threads; CanFreeze is
			// checked first because Freeze throws on an object that cannot be frozen.
			if (icon.CanFreeze)
			{
				icon.Freeze();
			}

			BaseControl.Icon = icon;
		}

		/// <summary>
		/// Both checks must pass: with IsTapEnabled true but Executing set to Visible or Hidden,
		/// the click is dropped and no Tapped event is raised.
		/// </summary>
		protected virtual void OnBaseControlTapped(object sender, RoutedEventArgs e)
		{
			if (IsTapEnabled && this.Executing == Visibility.Collapsed)
			{
				RaiseTapped();
			}
		}
	}
}
