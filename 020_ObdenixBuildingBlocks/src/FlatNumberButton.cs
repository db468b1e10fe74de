using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Obdenix.BuildingBlocks
{
	/// <summary>
	/// A round numbered button. Hover and selection fill the circle and switch the text to a brush
	/// built from the fill.
	/// </summary>
	public class FlatNumberButton : TemplatedControl
	{
		#region Dependency Properties

		public static readonly DependencyProperty NumberProperty =
			DependencyProperty.Register(nameof(Number), typeof(string), typeof(FlatNumberButton),
				new FrameworkPropertyMetadata("18"));

		public string Number
		{
			get => (string)GetValue(NumberProperty);
			set => SetValue(NumberProperty, value);
		}

		public static readonly DependencyProperty IsSelectedProperty =
			DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(FlatNumberButton),
				new FrameworkPropertyMetadata(false, OnIsSelectedPropertyChanged));

		public bool IsSelected
		{
			get => (bool)GetValue(IsSelectedProperty);
			set => SetValue(IsSelectedProperty, value);
		}

		private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((FlatNumberButton)d).OnIsSelectedChanged((bool)e.OldValue, (bool)e.NewValue);
		}

		protected virtual void OnIsSelectedChanged(bool oldValue, bool newValue)
		{
			if (TemplateApplied)
			{
				UpdateSelection(newValue);
			}
		}

		public static readonly DependencyProperty MouseOverBrushProperty =
			DependencyProperty.Register(nameof(MouseOverBrush), typeof(Brush), typeof(FlatNumberButton),
				new FrameworkPropertyMetadata(Brushes.LightGray));

		public Brush MouseOverBrush
		{
			get => (Brush)GetValue(MouseOverBrushProperty);
			set => SetValue(MouseOverBrushProperty, value);
		}

		public static readonly DependencyProperty SelectedBrushProperty =
			DependencyProperty.Register(nameof(SelectedBrush), typeof(Brush), typeof(FlatNumberButton),
				new FrameworkPropertyMetadata(Brushes.SteelBlue));

		public Brush SelectedBrush
		{
			get => (Brush)GetValue(SelectedBrushProperty);
			set => SetValue(SelectedBrushProperty, value);
		}

		#endregion

		#region Routed Events

		/// <summary>
		/// The owner type given here is FlatDatePicker, not this class.
		/// </summary>
		public static readonly RoutedEvent ClickEvent =
			EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FlatDatePicker));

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
		protected Ellipse Circle { get; set; }
		protected TextBlock NumberBox { get; set; }

		#endregion

		#region Constructors

		public FlatNumberButton()
		{
			DefaultStyleKey = typeof(FlatNumberButton);

			Foreground = Brushes.Black;
		}

		#endregion

		#region Methods

		protected override void InitializeTemplate()
		{
			base.InitializeTemplate();

			LayoutRoot = GetTemplateChild(nameof(LayoutRoot)) as Grid;
			Circle = GetTemplateChild(nameof(Circle)) as Ellipse;
			NumberBox = GetTemplateChild(nameof(NumberBox)) as TextBlock;

			LayoutRoot.MouseEnter += OnLayoutRootMouseEnter;
			LayoutRoot.MouseLeave += OnLayoutRootMouseLeave;
			LayoutRoot.MouseLeftButtonDown += OnLayoutMouseLeftButtonDown;
		}

		protected override void UpdateVisual()
		{
			base.UpdateVisual();

			UpdateSelection(IsSelected);
		}

		#endregion

		#region Logic

		/// <summary>
		/// Reads IsSelected, not the parameter. _oldForeground holds the colour to restore; while
		/// it is still null, deselecting leaves the circle and foreground unchanged.
		/// </summary>
		protected virtual void UpdateSelection(bool isSelected)
		{
            if (IsSelected)
            {
                Circle.Fill = SelectedBrush;
                Circle.Visibility = Visibility.Visible;

                // While hovered, _oldForeground already holds the foreground to restore.
                if (!LayoutRoot.IsMouseOver)
                    _oldForeground = Foreground;
                Foreground = ColorHelper.CreateSecondaryBrush(SelectedBrush);
            }
            else
            {
                if (_oldForeground != null)
                {
                    Circle.Visibility = Visibility.Hidden;
                    Foreground = _oldForeground;
                }
            }
		}

		#endregion

		#region Event Handlers

		protected virtual void OnLayoutRootMouseEnter(object sender, MouseEventArgs e)
		{
			Cursor = Cursors.Hand;

			if (!IsSelected)
			{
				Circle.Fill = MouseOverBrush;
				Circle.Visibility = Visibility.Visible;

				_oldForeground = Foreground;
				Foreground = ColorHelper.CreateSecondaryBrush(MouseOverBrush);
			}
		}

		/// <summary>
		/// Shared by hover and selection to restore Foreground; whichever stored it last wins.
		/// </summary>
		private Brush _oldForeground = null;

		protected virtual void OnLayoutRootMouseLeave(object sender, MouseEventArgs e)
		{
			Cursor = null;

			if (!IsSelected)
			{
				Circle.Visibility = Visibility.Hidden;
				Foreground = _oldForeground;
			}
		}

		/// <summary>
		/// Clicking only ever selects; deselecting has to be done by setting IsSelected from
		/// outside.
		/// </summary>
		protected virtual void OnLayoutMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			IsSelected = true;
			RaiseClick();
		}

		#endregion
	}
}
