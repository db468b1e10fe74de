/*
 * Implements a checkbox on top of TemplateControl rather than the WPF CheckBox. IsChecked drives
 * everything: once the template is applied, its change callback raises Checked or Unchecked and
 * then Toggled. Mouse clicks on the template's MainGrid and the arrow, plus, minus and Enter keys
 * only set IsChecked. The base class calls InitializeTemplate to fetch the named parts and hook
 * the input handlers, then UpdateVisual to push the current IsChecked and Text into the template.
 * That first push raises Checked or Unchecked for the initial state, but not Toggled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.Controls
{
    public class PBCheckBox : TemplateControl, IIsTabable
    {
        /// <summary>
        /// Changes made before the template is applied raise no events; the state surfaces once,
        /// through UpdateVisual.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", 
            typeof(bool), 
            typeof(PBCheckBox),
            new PropertyMetadata(false, OnIsCheckedPropertyChanged));
        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PBCheckBox)d).OnIsCheckedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnIsCheckedChanged(bool oldValue, bool newValue)
        {
            if (this.TemplateApplied)
            {
                this.UpdateIsChecked(newValue);
            }
        }

        /// <summary>
        /// Square corners by default; like the brush and padding properties below, it is only
        /// stored for the template to bind.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", 
            typeof(CornerRadius), 
            typeof(PBCheckBox), 
            new PropertyMetadata(new CornerRadius(0d)));
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Defaults to an empty string; both OnTextChanged and UpdateVisual route through
        /// UpdateText.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", 
            typeof(string), 
            typeof(PBCheckBox),
            new PropertyMetadata(string.Empty, OnTextPropertyChanged));
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PBCheckBox)d).OnTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
            if (this.TemplateApplied)
            {
                this.UpdateText(newValue);
            }
        }

        public static readonly DependencyProperty SquareColorProperty = DependencyProperty.Register("SquareColor", 
            typeof(Brush), 
            typeof(PBCheckBox),
            new PropertyMetadata(Brushes.White));
        public Brush SquareColor
        {
            get => (Brush)GetValue(SquareColorProperty); 
            set => SetValue(SquareColorProperty, value);
        }

        /// <summary>
        /// The default is the brush instance from Constants, so every checkbox left at the default
        /// shares that one brush object.
        /// </summary>
        public static readonly DependencyProperty SquareColorCheckedProperty = DependencyProperty.Register("SquareColorChecked",
            typeof(Brush), 
            typeof(PBCheckBox), 
            new PropertyMetadata(Constants.SystemAccentColorBrush));
        public Brush SquareColorChecked
        {
        get => (Brush)GetValue(SquareColorCheckedProperty); 
        set => SetValue(SquareColorCheckedProperty, value);
        }

        public static readonly DependencyProperty CheckmarkColorProperty = DependencyProperty.Register("CheckmarkColor",
            typeof(Brush), typeof(PBCheckBox),
            new PropertyMetadata(Brushes.White));
        public Brush CheckmarkColor
        {
        get => (Brush)GetValue(CheckmarkColorProperty); 
        set => SetValue(CheckmarkColorProperty, value);
        }

        /// <summary>
        /// Declares a BorderBrush owned by PBCheckBox that hides the inherited Control.BorderBrush
        /// member; code reaching it through a Control reference gets the inherited property
        /// instead.
        /// </summary>
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush",
            typeof(Brush), typeof(PBCheckBox), 
            new PropertyMetadata(Brushes.Black));
        public Brush BorderBrush
        {
            get => (Brush)GetValue(BorderBrushProperty);
            set => SetValue(BorderBrushProperty, value);
        }

        public static readonly DependencyProperty LabelPaddingProperty = DependencyProperty.Register("LabelPadding",
            typeof(Thickness), typeof(PBCheckBox),
            new PropertyMetadata(new Thickness(10,0, 0, 0)));
        public Thickness LabelPadding
        {
        get => (Thickness)GetValue(LabelPaddingProperty); 
        set => SetValue(LabelPaddingProperty, value);
        }

        public static readonly DependencyProperty LabelPositionProperty = DependencyProperty.Register("LabelPosition", 
            typeof(ControlLabelPlacement), 
            typeof(PBCheckBox),
            new PropertyMetadata(ControlLabelPlacement.Right));
        public ControlLabelPlacement LabelPosition
        {
            get => (ControlLabelPlacement)GetValue(LabelPositionProperty); 
            set => SetValue(LabelPositionProperty, value);
        }

        /// <summary>
        /// All three events bubble, so one handler on a parent can serve several checkboxes.
        /// </summary>
        public static readonly RoutedEvent CheckedEvent =
            EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(PBCheckBox));
        public event RoutedEventHandler Checked
        {
            add => this.AddHandler(CheckedEvent, value);
            remove => this.RemoveHandler(CheckedEvent, value);
        }

        protected void RaiseChecked()
        {
            this.RaiseEvent(new RoutedEventArgs(CheckedEvent, this));
        }

        public static readonly RoutedEvent UncheckedEvent =
            EventManager.RegisterRoutedEvent("Unchecked", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(PBCheckBox));
        public event RoutedEventHandler Unchecked
        {
            add => this.AddHandler(UncheckedEvent, value);
            remove => this.RemoveHandler(UncheckedEvent, value);
        }

        protected void RaiseUnchecked()
        {
            this.RaiseEvent(new RoutedEventArgs(UncheckedEvent, this));
        }

        public static readonly RoutedEvent ToggledEvent =
            EventManager.RegisterRoutedEvent("Toggled", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(PBCheckBox));
        public event RoutedEventHandler Toggled
        {
            add => this.AddHandler(ToggledEvent, value);
            remove => this.RemoveHandler(ToggledEvent, value);
        }

        protected void RaiseToggled()
        {
            this.RaiseEvent(new RoutedEventArgs(ToggledEvent, this));
        }

        protected Grid MainGrid { get; set; }
        protected TextBlock MainTextBlock { get; set; }

        public PBCheckBox()
        {
            this.DefaultStyleKey = typeof(PBCheckBox);
            // Sets a local value for the inherited BorderThickness, and a local value takes
            // precedence over any thickness the style sets.
            this.BorderThickness = new Thickness(2);
        }

        /// <summary>
        /// Runs once, before TemplateApplied becomes true, so the handlers are not attached a
        /// second time if the template is reapplied.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            this.MainGrid = this.GetTemplateChild("MainGrid") as Grid;
            this.MainTextBlock = this.GetTemplateChild("MainTextBlock") as TextBlock;

            MainGrid.MouseDown += this.OnMainGridMouseDown;
            MainGrid.MouseUp += this.OnMainGridMouseUp;

            // PreviewKeyDown tunnels, so the checkbox sees these keys before any element inside it
            // does.
            PreviewKeyDown += this.PBCheckBox_PreviewKeyDown;
        }

        /// <summary>
        /// Called by the base class right after InitializeTemplate; this is the first time the
        /// current IsChecked reaches the event logic.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            this.UpdateIsChecked(this.IsChecked);
            this.UpdateText(this.Text);
        }

        /// <summary>
        /// Raises Checked or Unchecked for the new state, then Toggled on every call after the
        /// first. Example: IsChecked set to true in markup gives only Checked when the template is
        /// applied; a later click then gives Unchecked followed by Toggled.
        /// </summary>
        protected void UpdateIsChecked(bool value)
        {
            if (value)
            {
                RaiseChecked();
            }
            else
            {
                RaiseUnchecked();
            }

            if (!this._avoidToggleEvent)
            {
                RaiseToggled();
            }
            else
            {
                this._avoidToggleEvent = false;
            }
        }

        /// <summary>
        /// Starts true so that the initial call from UpdateVisual skips Toggled; UpdateIsChecked
        /// clears it on that call.
        /// </summary>
        private bool _avoidToggleEvent = true;

        /// <summary>
        /// An empty or null value collapses the text block so it takes no layout space; otherwise
        /// the block is shown with the text.
        /// </summary>
        protected void UpdateText(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                this.MainTextBlock.Text = string.Empty;
                this.MainTextBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.MainTextBlock.Text = value;
                this.MainTextBlock.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Capturing the mouse on MainGrid records that the press began there, and the release
        /// still comes to the grid even if the pointer has left it.
        /// </summary>
        private void OnMainGridMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the press does not bubble up to parents.
            e.Handled = true;

            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.MainGrid.CaptureMouse();
                if (MainGrid.IsMouseCaptured && e.ButtonState != MouseButtonState.Pressed)
                {
                    this.MainGrid.ReleaseMouseCapture();
                }
            }
        }

        private void OnMainGridMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            bool wasCaptured = this.MainGrid.IsMouseCaptured;
            if (wasCaptured)
            {
                this.MainGrid.ReleaseMouseCapture();
            }

            // The rectangle starts at the grid's own origin and GetPosition is relative to the
            // grid, so this tests the grid's bounds. Example: a 100 by 20 grid released at (120,
            // 5) lies outside, so nothing toggles.
            if (!wasCaptured || !new Rect(this.MainGrid.RenderSize).Contains(e.GetPosition(this.MainGrid)))
            {
                return;
            }

            // The checkbox toggles when a press on the grid is released over it, whichever button
            // was used.
            this.IsChecked = !this.IsChecked;
        }

        /// <summary>
        /// Left, Down and minus always uncheck, and Right, Up and plus always check. Repeating one
        /// of them once the state matches does nothing, because setting the same value fires no
        /// change callback. Enter flips the state, and all other keys pass through unhandled.
        /// </summary>
        private void PBCheckBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Down || e.Key == Key.Subtract)
            {
                this.IsChecked = false;
                // Handling the key stops it from reaching later KeyDown handlers.
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Add)
            {
                this.IsChecked = true;
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Enter)
            {
                this.IsChecked = !this.IsChecked;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns the templated parent when it is a Control, otherwise null.
        /// </summary>
        public Control GetTabControl()
        {
            return this.TemplatedParent as Control;
        }
    }
}
