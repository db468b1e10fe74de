using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks
{
	/// <summary>
	/// A text link that raises Click on a left press, not on release, and marks hover by underline
	/// or bold.
	/// </summary>
	public class FlatLinkButton : TemplatedControl
	{
		#region Dependency Properties

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register(nameof(Text), typeof(string), typeof(FlatLinkButton),
				new FrameworkPropertyMetadata("MY LINK"));

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		/// <summary>
		/// When false, hover bolds the text instead of underlining it.
		/// </summary>
		public static readonly DependencyProperty UnderlineOnHoverProperty =
			DependencyProperty.Register(nameof(UnderlineOnHover), typeof(bool), typeof(FlatLinkButton), new FrameworkPropertyMetadata(true));

		public bool UnderlineOnHover
		{
			get => (bool)GetValue(UnderlineOnHoverProperty);
			set => SetValue(UnderlineOnHoverProperty, value);
		}

		#endregion

		#region Routed Events

		public static readonly RoutedEvent ClickEvent =
			EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler),
				typeof(FlatLinkButton));

		public event RoutedEventHandler Click
		{
			add => AddHandler(ClickEvent, value);
			remove => RemoveHandler(ClickEvent, value);
		}

		protected void RaiseClick()
		{
			OnClick(new RoutedEventArgs(ClickEvent, this));
		}

		protected virtual void OnClick(RoutedEventArgs e)
		{
			RaiseEvent(e);
		}

		#endregion

		#region Template Parts

		protected Grid LayoutRoot { get; set; }
		protected TextBlock LinkBox { get; set; }

		#endregion

		#region Constructors

		public FlatLinkButton()
		{
			DefaultStyleKey = typeof(FlatLinkButton);
		}

		#endregion

		#region Methods

		/// <summary>
		/// LayoutRoot and LinkBox must exist in the template, or wiring the handlers throws.
		/// </summary>
		protected override void InitializeTemplate()
		{
			base.InitializeTemplate();

			LayoutRoot = GetTemplateChild(nameof(LayoutRoot)) as Grid;
			LinkBox = GetTemplateChild(nameof(LinkBox)) as TextBlock;

			LayoutRoot.MouseEnter += OnLayoutRootMouseEnter;
			LayoutRoot.MouseLeave += OnLayoutRootMouseLeave;
			LayoutRoot.MouseLeftButtonDown += OnLayoutMouseLeftButtonDown;
		}

		#endregion

		#region Event Handlers

		protected virtual void OnLayoutRootMouseEnter(object sender, MouseEventArgs e)
		{
			Cursor = Cursors.Hand;

			if (UnderlineOnHover)
			{
				LinkBox.TextDecorations = TextDecorations.Underline;
			}
			else
			{
				LinkBox.FontWeight = FontWeights.Bold;
			}
		}

		/// <summary>
		/// The branch is read again on leave, so changing UnderlineOnHover while hovered leaves the
		/// earlier hover style in place.
		/// </summary>
		protected virtual void OnLayoutRootMouseLeave(object sender, MouseEventArgs e)
		{
			Cursor = null;

			if (UnderlineOnHover)
			{
				LinkBox.TextDecorations = null;
			}
			else
			{
				LinkBox.FontWeight = FontWeights.Normal;
			}
		}

		protected virtual void OnLayoutMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			RaiseClick();
		}

		#endregion
	}
}
