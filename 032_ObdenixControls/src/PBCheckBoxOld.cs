/*
 * Implements a templated check box: the IsChecked and Text dependency properties drive the
 * template parts found in InitializeTemplate, and changes to IsChecked raise the bubbling Checked,
 * Unchecked and Toggled events. Mouse clicks on the main grid and the arrow, plus, minus and Enter
 * keys all set IsChecked, and each real change flows through the property-changed callback into
 * UpdateIsChecked. Property changes reach the template parts only after the template is applied;
 * UpdateVisual replays both current values.
 */
using Obdenix.Controls.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Obdenix.Controls;

/// <summary>
/// Represents a custom check box control.
/// </summary>
public class PBCheckBoxOld : TemplateControl, IIsTabable
{
	#region Dependency properties

	/// <summary>
	/// WPF calls OnIsCheckedPropertyChanged only when the effective value changes, so assigning the
	/// current value raises none of the three events.
	/// </summary>
	public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(PBCheckBoxOld), new PropertyMetadata(false, OnIsCheckedPropertyChanged));
	/// <summary>
	/// The empty default keeps the text block collapsed (see UpdateText).
	/// </summary>
	public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PBCheckBoxOld), new PropertyMetadata(string.Empty, OnTextPropertyChanged));

	public static readonly DependencyProperty SquareColorProperty = DependencyProperty.Register("SquareColor", typeof(Brush), typeof(PBCheckBoxOld), new PropertyMetadata(Brushes.White));
	public static readonly DependencyProperty SquareColorCheckedProperty = DependencyProperty.Register("SquareColorChecked", typeof(Brush), typeof(PBCheckBoxOld), new PropertyMetadata(Constants.SystemAccentColorBrush));
	public static readonly DependencyProperty CheckmarkColorProperty = DependencyProperty.Register("CheckmarkColor", typeof(Brush), typeof(PBCheckBoxOld), new PropertyMetadata(Brushes.White));
	public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(PBCheckBoxOld), new PropertyMetadata(Brushes.Black));

	/// <summary>
	/// All three events bubble, so an ancestor can handle them for several check boxes at once.
	/// </summary>
	public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PBCheckBoxOld));
	public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent("Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PBCheckBoxOld));
	public static readonly RoutedEvent ToggledEvent = EventManager.RegisterRoutedEvent("Toggled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PBCheckBoxOld));

	#endregion Dependency properties

	#region Properties

	/// <summary>
	/// Starts true so that the first UpdateIsChecked call raises Checked or Unchecked but not
	/// Toggled. That call clears the flag, and every later call raises Toggled as well.
	/// </summary>
	private bool _avoidToggleEvent = true;

	public bool IsChecked
	{
		get => (bool) GetValue(IsCheckedProperty);
		set => SetValue(IsCheckedProperty, value);
	}

	public string Text
	{
		get => (string) GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}

	public Brush SquareColor
	{
		get => (Brush) GetValue(SquareColorProperty);
		set => SetValue(SquareColorProperty, value);
	}

	public Brush SquareColorChecked
	{
		get => (Brush) GetValue(SquareColorCheckedProperty);
		set => SetValue(SquareColorCheckedProperty, value);
	}

	public Brush CheckmarkColor
	{
		get => (Brush) GetValue(CheckmarkColorProperty);
		set => SetValue(CheckmarkColorProperty, value);
	}

	public Brush BorderBrush
	{
		get => (Brush) GetValue(BorderBrushProperty);
		set => SetValue(BorderBrushProperty, value);
	}

	protected Grid? MainGrid { get; set; }
	protected Path? MainGlyphSign { get; set; }
	protected Rectangle? MainRectangle { get; set; }
	protected TextBlock? MainTextBlock { get; set; }

	#endregion Properties

	#region Events

	public event RoutedEventHandler Checked
	{
		add => AddHandler(CheckedEvent, value);
		remove => RemoveHandler(CheckedEvent, value);
	}

	protected void RaiseChecked()
	{
		RaiseEvent(new RoutedEventArgs(CheckedEvent, this));
	}

	public event RoutedEventHandler Unchecked
	{
		add => AddHandler(UncheckedEvent, value);
		remove => RemoveHandler(UncheckedEvent, value);
	}

	protected void RaiseUnchecked()
	{
		RaiseEvent(new RoutedEventArgs(UncheckedEvent, this));
	}

	public event RoutedEventHandler Toggled
	{
		add => AddHandler(ToggledEvent, value);
		remove => RemoveHandler(ToggledEvent, value);
	}

	protected void RaiseToggled()
	{
		RaiseEvent(new RoutedEventArgs(ToggledEvent, this));
	}

	#endregion Events

	#region Constructors

	public PBCheckBoxOld()
		: base()
	{
		// Selects the default style keyed by this type, which supplies the template holding the
		// named parts.
		DefaultStyleKey = typeof(PBCheckBoxOld);
		BorderThickness = new Thickness(2);
	}

	#endregion Constructors

	#region Methods

	#region Core

	protected override void InitializeTemplate()
	{
		base.InitializeTemplate();

		// Each lookup yields null if the part is missing or is of another type. MainGrid must be a
		// Grid, because the subscriptions below dereference it unconditionally.
		MainGrid = GetTemplateChild("MainGrid") as Grid;
		MainGlyphSign = GetTemplateChild("MainGlyphSign") as Path;
		MainRectangle = GetTemplateChild("MainRectangle") as Rectangle;
		MainTextBlock = GetTemplateChild("MainTextBlock") as TextBlock;

		// A click is split across both handlers: the press captures the mouse, and the release
		// decides whether to toggle.
		MainGrid!.MouseDown += OnMainGridMouseDown;
		MainGrid!.MouseUp += OnMainGridMouseUp;

		// The tunneling preview event lets this handler see keys before child elements can mark
		// them handled.
		PreviewKeyDown += PBCheckBoxOld_PreviewKeyDown;
	}

	protected override void UpdateVisual()
	{
		base.UpdateVisual();

		UpdateIsChecked(IsChecked);
		UpdateText(Text);
	}

	#endregion Core

	#region Dependency property callbacks

	private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((PBCheckBoxOld) d).OnIsCheckedChanged((bool) e.OldValue, (bool) e.NewValue);
	}

	protected virtual void OnIsCheckedChanged(bool oldValue, bool newValue)
	{
		// Before the template is applied, a change is only stored; UpdateVisual replays the value
		// when it runs.
		if (TemplateApplied)
		{
			UpdateIsChecked(newValue);
		}
	}

	protected void UpdateIsChecked(bool value)
	{
		// Checked or Unchecked is raised for the new value regardless of the old one.
		if (value)
		{
			RaiseChecked();
		}
		else
		{
			RaiseUnchecked();
		}

		//Toggled is only raised if we toggle, not at initialization
		if (!_avoidToggleEvent)
		{
			RaiseToggled();
		}
		else
		{
			_avoidToggleEvent = false;
		}
	}

	private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((PBCheckBoxOld) d).OnTextChanged((string) e.OldValue, (string) e.NewValue);
	}

	protected virtual void OnTextChanged(string oldValue, string newValue)
	{
		if (TemplateApplied)
		{
			UpdateText(newValue);
		}
	}

	protected void UpdateText(string value)
	{
		// A null or empty value collapses the text block so it takes no layout space.
		// MainTextBlock must exist in the template, or these lines throw.
		if (string.IsNullOrEmpty(value))
		{
			MainTextBlock!.Text = string.Empty;
			MainTextBlock!.Visibility = Visibility.Collapsed;
		}
		else
		{
			MainTextBlock!.Text = value;
			MainTextBlock!.Visibility = Visibility.Visible;
		}
	}

	#endregion Dependency property callbacks

	#region Event handlers

	private void OnMainGridMouseDown(object sender, MouseButtonEventArgs e)
	{
		// Marking the press handled stops it from bubbling to ancestors.
		e.Handled = true;

		if (e.ButtonState == MouseButtonState.Pressed)
		{
			// Capture routes the matching MouseUp to the grid even if the pointer has left it, so
			// the release handler can detect a drag off the control.
			MainGrid!.CaptureMouse();
			if (MainGrid!.IsMouseCaptured && e.ButtonState != MouseButtonState.Pressed)
			{
				MainGrid.ReleaseMouseCapture();
			}
		}
	}

	private void OnMainGridMouseUp(object sender, MouseButtonEventArgs e)
	{
		e.Handled = true;

		// Capture is read before it is released, because releasing clears IsMouseCaptured.
		var wasCaptured = MainGrid!.IsMouseCaptured;
		if (wasCaptured)
		{
			MainGrid!.ReleaseMouseCapture();
		}

		// Toggles only when a press on the grid is released over it.
		if (!wasCaptured || !new Rect(MainGrid.RenderSize).Contains(e.GetPosition(MainGrid)))
		{
			return;
		}

		// Example: on a 100 by 20 grid, releasing at (50, 10) flips IsChecked, while releasing at
		// (120, 10) returns above without a change.
		IsChecked = (IsChecked == false);
	}

	private void PBCheckBoxOld_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		// Left, Down and minus force unchecked, and Right, Up and plus force checked, so repeated
		// presses keep the state; only Enter flips it. Other keys stay unhandled and keep routing.
		if (e.Key == Key.Left || e.Key == Key.Down || e.Key == Key.Subtract)
		{
			IsChecked = false;
			e.Handled = true;
			return;
		}
		else if (e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Add)
		{
			IsChecked = true;
			e.Handled = true;
			return;
		}
		else if (e.Key == Key.Enter)
		{
			IsChecked = !IsChecked;
			e.Handled = true;
		}
	}

	#endregion Event handlers

	#region Interface implementations

	#region IIsTabable

	public Control? GetTabControl()
	{
		// Returns the control whose template hosts this check box, or null when the check box is
		// used directly rather than inside a template.
		return TemplatedParent as Control;
	}

	#endregion IIsTabable

	#endregion Interface implementations

	#endregion Methods
}
