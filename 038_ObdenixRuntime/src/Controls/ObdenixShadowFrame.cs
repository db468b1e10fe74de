/*
 * Renders a frame around content with a title, an optional subtitle, a drop shadow and rounded
 * corners. InitializeTemplate first locates the named template parts, then UpdateVisual applies
 * title, subtitle, shadow, fonts and CornerRadius to them. After that, changes to Title, Subtitle
 * and ShadowDepth reach the parts through their change callbacks, but only while TemplateApplied
 * is true. The subtitle shows only when both it and the title are non-empty. The Animate overloads
 * are exposed to MoonSharp scripts and forward to FrameworkElement extensions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using Obdenix.Controls;
using Obdenix.Controls.Helpers;

namespace Obdenix.Runtime.Controls
{
	public class ObdenixShadowFrame : TemplateContentControl
	{
		#region DependencyProperties

		public static readonly DependencyProperty IDProperty =
			DependencyProperty.Register(
				"ID",
				typeof(string),
				typeof(ObdenixShadowFrame),
				new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register(
				"Title",
				typeof(string),
				typeof(ObdenixShadowFrame),
				new PropertyMetadata(string.Empty, OnTitlePropertyChanged));

		public static readonly DependencyProperty SubtitleProperty =
			DependencyProperty.Register(
				"Subtitle",
				typeof(string),
				typeof(ObdenixShadowFrame),
				new PropertyMetadata(string.Empty, OnSubtitlePropertyChanged));

		public static readonly DependencyProperty ShadowDepthProperty =
			DependencyProperty.Register(
				"ShadowDepth",
				typeof(int),
				typeof(ObdenixShadowFrame),
				new PropertyMetadata(0, OnShadowDepthPropertyChanged));

		public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
			nameof(CornerRadius), typeof(CornerRadius), typeof(ObdenixShadowFrame),
			new PropertyMetadata(default(CornerRadius)));

		#endregion

		#region Properties
		
		private ScreenView _screenView;

		/// <summary>
		/// Caches the nearest ScreenView ancestor after the first successful lookup; a null result
		/// is not cached, so the search repeats until an ancestor is found.
		/// </summary>
		internal ScreenView ContainingScreenView => _screenView ??= this.GetParent<ScreenView>();

		internal const int MarginLeft = 16;
		
		/// <summary>
		/// Left and Top position the frame through its Margin, and setting either rebuilds it with
		/// zero right and bottom. Example: Margin (5,10,3,4) with Left = 20 becomes (20,10,0,0).
		/// </summary>
		public double Left
		{
			get => Margin.Left;
			set
			{
				Margin = new Thickness(value, Margin.Top, 0, 0);
			}
		}

		public double Top
		{
			get => Margin.Top;
			set
			{
				Margin = new Thickness(Margin.Left, value, 0, 0);
			}
		}		

		public string ID
		{
			get => (string)GetValue(IDProperty);
			set => SetValue(IDProperty, value);
		}

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		private static void OnTitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ObdenixShadowFrame)d).OnTitleChanged((string)e.OldValue, (string)e.NewValue);
		}

		/// <summary>
		/// Besides updating the title, this re-evaluates subtitle visibility, because the subtitle
		/// may show only when the title is non-empty.
		/// </summary>
		protected virtual void OnTitleChanged(string oldValue, string newValue)
		{
			if(TemplateApplied)
			{
				this.UpdateTitle(newValue);

				if (string.IsNullOrEmpty(newValue) || string.IsNullOrEmpty(Subtitle))
				{
					SubtitleTextBlock.Visibility = Visibility.Collapsed;
				}
				else
				{
					SubtitleTextBlock.Visibility = Visibility.Visible;
					SubtitleTextBlock.Text = Subtitle;
				}
			}
		}

		/// <summary>
		/// The getter reports empty whenever Title is empty, even if a subtitle is stored; bindings
		/// and GetValue still see the stored value.
		/// </summary>
		public string Subtitle
		{
			get
			{
				if (!string.IsNullOrEmpty((string)GetValue(TitleProperty)))
				{
					return (string)GetValue(SubtitleProperty);
				}

				return string.Empty;
			}
			set => SetValue(SubtitleProperty, value);
		}

		private static void OnSubtitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ObdenixShadowFrame)d).OnSubtitleChanged((string)e.OldValue, (string)e.NewValue);
		}

		protected virtual void OnSubtitleChanged(string oldValue, string newValue)
		{
			if(TemplateApplied)
			{
				this.UpdateSubtitle(newValue);
			}
		}

		/// <summary>
		/// Depth of the drop shadow; zero or a negative number removes it.
		/// </summary>
		public int ShadowDepth
		{
			get => (int)GetValue(ShadowDepthProperty);
			set => SetValue(ShadowDepthProperty, value);
		}

		private static void OnShadowDepthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ObdenixShadowFrame)d).OnShadowDepthChanged((int)e.OldValue, (int)e.NewValue);
		}

		protected virtual void OnShadowDepthChanged(int oldValue, int newValue)
		{
			if (this.TemplateApplied)
			{
				this.UpdateShadow(newValue);
			}
		}

		/// <summary>
		/// No change callback is registered, so a new value reaches FrameBorder only when
		/// UpdateVisual runs.
		/// </summary>
		public CornerRadius CornerRadius
		{
			get => (CornerRadius)GetValue(CornerRadiusProperty);
			set => SetValue(CornerRadiusProperty, value);
		}

		#endregion

		#region Template elements

		public TextBlock TitleTextBlock { get; set; }

		protected TextBlock SubtitleTextBlock { get; set; }

		protected Grid ShadowPanel { get; set; }
		protected Border FrameBorder { get; set; }
		#endregion

		#region Initialization

		public ObdenixShadowFrame()
		{
			this.DefaultStyleKey = typeof(ObdenixShadowFrame);

			// Keeps the frame itself out of the keyboard tab order.
			this.IsTabStop = false;
		}

		/// <summary>
		/// Looks up template parts by name; the as cast leaves a property null when a part is
		/// missing or of another type.
		/// </summary>
		protected override void InitializeTemplate()
		{
			base.InitializeTemplate();
			
			this.TitleTextBlock = this.GetTemplateChild("___pb_1872__TitleTextBlock") as TextBlock;
			this.SubtitleTextBlock = this.GetTemplateChild("___pb_1872__SubtitleTextBlock") as TextBlock;
			this.ShadowPanel = this.GetTemplateChild("___pb_1872__ShadowPanel") as Grid;
			this.FrameBorder = this.GetTemplateChild("FrameBorder") as Border;
		}

		protected override void UpdateVisual()
		{
			base.UpdateVisual();

			this.UpdateTitle(this.Title);
			// Passes the Subtitle getter's result, which is already empty when Title is empty.
			this.UpdateSubtitle(this.Subtitle);
			this.UpdateShadow(this.ShadowDepth);

			// Fonts come from styles named title and subtitle, resolved by StyleHelper relative to
			// this control.
			this.UpdateFont("title", this.TitleTextBlock);
			this.UpdateFont("subtitle", this.SubtitleTextBlock);

			this.UpdateCornerRadius(CornerRadius);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Any exception from the style lookup or assignment is logged rather than thrown, so a
		/// failed style does not stop the rest of UpdateVisual.
		/// </summary>
		protected virtual void UpdateFont(string fontName, TextBlock textBlock)
		{
			try
			{
				StyleHelper.TryUpdateStyle(this, fontName, style => textBlock.Style = style);
			}
			catch (Exception exception)
			{
				Log.Error(exception);
			}
		}

		protected virtual void UpdateTitle(string title)
		{
			if (this.TitleTextBlock == null)
			{
				return;
			}
			if (title.IsNullOrEmpty())
			{
				this.TitleTextBlock.Text = string.Empty;
				this.TitleTextBlock.Visibility = Visibility.Collapsed;				
			}
			else
			{
				this.TitleTextBlock.Text = title;
				this.TitleTextBlock.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Also sets the title's bottom margin: 14 when the subtitle is hidden and 0 when it is
		/// shown, so the spacing below the title appears only when it stands alone.
		/// </summary>
		protected virtual void UpdateSubtitle(string subtitle)
		{
			if (this.SubtitleTextBlock == null)
			{
				return;
			}
			if (subtitle.IsNullOrEmpty() || this.Title.IsNullOrEmpty())
			{
				this.SubtitleTextBlock.Text = string.Empty;
				this.SubtitleTextBlock.Visibility = Visibility.Collapsed;
				this.TitleTextBlock.Margin = new Thickness(this.TitleTextBlock.Margin.Left, this.TitleTextBlock.Margin.Top,
					this.TitleTextBlock.Margin.Right, 14);
			}
			else
			{
				this.SubtitleTextBlock.Text = subtitle;
				this.SubtitleTextBlock.Visibility = Visibility.Visible;
				this.TitleTextBlock.Margin = new Thickness(this.TitleTextBlock.Margin.Left, this.TitleTextBlock.Margin.Top,
					this.TitleTextBlock.Margin.Right, 0);
			}
		}

		/// <summary>
		/// Example: depth 0 or -2 clears the effect, while depth 3 gets a new effect from
		/// DropShadowEffectHelper on each call.
		/// </summary>
		protected virtual void UpdateShadow(int shadowDepth)
		{
			if (shadowDepth <= 0)
			{
				this.ShadowPanel.Effect = null;
			}
			else
			{
				this.ShadowPanel.Effect = DropShadowEffectHelper.CreateDropShadowEffect(shadowDepth);
			}
		}

		protected virtual void UpdateCornerRadius(CornerRadius cornerRadius)
		{
			this.FrameBorder.CornerRadius = cornerRadius;
		}

		#endregion

		#region Feature methods

		/// <summary>
		/// Casting to FrameworkElement makes the call bind to the extension method instead of this
		/// instance method, which would otherwise call itself.
		/// </summary>
		[MoonSharpVisible(true)]
		public void Animate()
		{
			(this as FrameworkElement)?.Animate();
		}

		[MoonSharpVisible(true)]
		public void Animate(int repeat)
		{
			(this as FrameworkElement)?.Animate(repeat);
		}

		/// <summary>
		/// Plays the given animation once by delegating with repeat set to 1.
		/// </summary>
		[MoonSharpVisible(true)]
		public void Animate(string animationStringDefinition)
		{
			this.Animate(animationStringDefinition, 1);
		}

		[MoonSharpVisible(true)]
		public void Animate(string animationStringDefinition, int repeat)
		{
			(this as FrameworkElement)?.Animate(animationStringDefinition, repeat);
		}

		#endregion
	}
}
