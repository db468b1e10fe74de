using Obdenix.Controls;
using Obdenix.Runtime.Helpers;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Implementation of an Obdenix checkbox
    /// </summary>
    public class ObdenixCheckBox : ObdenixFontBasedControl<PBCheckBox>
    {
        /// <summary>
        /// Gets or sets a value indicating if this control is a new control.
        /// </summary>
        public bool IsNewControl { get; set; }
    

        /// <summary>
        /// The dependency property for the IsChecked property
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ObdenixCheckBox),
            new PropertyMetadata(true, OnIsCheckedPropertyChanged));

        /// <summary>
        /// The dependency property that defines the content of the Label
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ObdenixCheckBox), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The dependency property for the Font property
        /// </summary>
        public static readonly DependencyProperty FontProperty = DependencyProperty.Register("Font", typeof(string), typeof(ObdenixCheckBox),
            new PropertyMetadata("default", OnFontPropertyChanged));

        /// <summary>
        /// The dependency property for the SquareColor property
        /// </summary>
        public static readonly DependencyProperty SquareColorProperty = DependencyProperty.Register("SquareColor", typeof(Brush), typeof(ObdenixCheckBox), new PropertyMetadata(Brushes.White));

        /// <summary>
        /// The dependency property for the SquareColorChecked property
        /// </summary>
        public static readonly DependencyProperty SquareColorCheckedProperty = DependencyProperty.Register("SquareColorChecked", typeof(Brush), typeof(ObdenixCheckBox), new PropertyMetadata(Constants.SystemAccentColorBrush));

        /// <summary>
        /// The dependency property for the CheckmarkColor property
        /// </summary>
        public static readonly DependencyProperty CheckmarkColorProperty = DependencyProperty.Register("CheckmarkColor", typeof(Brush), typeof(ObdenixCheckBox), new PropertyMetadata(Brushes.White));

        /// <summary>
        /// The dependency property for the BorderBrush property
        /// </summary>
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(ObdenixCheckBox), new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// The dependency property for the LabelPadding property
        /// </summary>
        public static readonly DependencyProperty LabelPaddingProperty = DependencyProperty.Register("LabelPadding", typeof(Thickness), typeof(ObdenixCheckBox), new PropertyMetadata(new Thickness(10, 0, 0, 0)));

        /// <summary>
        /// The dependency property for the LabelPosition property
        /// </summary>
        public static readonly DependencyProperty LabelPositionProperty = DependencyProperty.Register("LabelPosition", typeof(ControlLabelPlacement), typeof(ObdenixCheckBox), new PropertyMetadata(ControlLabelPlacement.Right));

        /// <summary>
        /// The dependency property for the <see cref="CornerRadius"/> property
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ObdenixCheckBox), new PropertyMetadata(new CornerRadius(0.0)));

        /// <summary>
        /// The routed event for the Checked event
        /// </summary>
        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixCheckBox));

        /// <summary>
        /// The routed event for the Unchecked event
        /// </summary>
        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent("Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixCheckBox));

        /// <summary>
        /// The routed event for the Toggled event
        /// </summary>
        public static readonly RoutedEvent ToggledEvent = EventManager.RegisterRoutedEvent("Toggled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixCheckBox));

        /// <summary>
        /// Gets or sets the value which determines if the switch button is in state 'in use' or not
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Called when the value for the IsChecked property was changed.
        /// </summary>
        /// <param name="d">The sender of the change.</param>
        /// <param name="e">The actual value.</param>
        private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixCheckBox)d).OnIsCheckedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Called when [is checked changed].
        /// </summary>
        /// <param name="oldValue">if set to <c>true</c> [old value].</param>
        /// <param name="newValue">if set to <c>true</c> [new value].</param>
        protected virtual void OnIsCheckedChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                UpdateIsChecked(newValue);
            }
        }

        /// <summary>
        /// Gets or sets the Text of the label.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets and sets the control font (syntax: &lt;family name&gt;-&lt;style&gt;)
        /// </summary>
        public string Font
        {
            get { return (string)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        /// <summary>
        /// Called when the value for the font property was changed.
        /// </summary>
        /// <param name="d">The sender of the change.</param>
        /// <param name="e">The actual value.</param>
        private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixCheckBox)d).OnFontChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Called when the Font property was changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnFontChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateFont(newValue);
            }
        }

        /// <summary>
        /// Gets or sets the square color for unchecked controls
        /// </summary>
        public Brush SquareColor
        {
            get { return (Brush)GetValue(SquareColorProperty); }
            set { SetValue(SquareColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the square color for checked controls
        /// </summary>
        public Brush SquareColorChecked
        {
            get { return (Brush)GetValue(SquareColorCheckedProperty); }
            set { SetValue(SquareColorCheckedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the actual checkmark color
        /// </summary>
        public Brush CheckmarkColor
        {
            get { return (Brush)GetValue(CheckmarkColorProperty); }
            set { SetValue(CheckmarkColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the border brush, which is used for the border
        /// </summary>
        /// <value>The border brush.</value>
        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        /// <inheritdoc />
        public Thickness LabelPadding
        {
            get { return (Thickness)GetValue(LabelPaddingProperty); }
            set { SetValue(LabelPaddingProperty, value); }
        }

        /// <inheritdoc />
        public ControlLabelPlacement LabelPosition
        {
            get { return (ControlLabelPlacement)GetValue(LabelPositionProperty); }
            set { SetValue(LabelPositionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the actual corner radius of the checkbox
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the primary color of the checkbox, this property is mapped to the <see cref="SquareColorChecked" /> property.
        /// </summary>
        public Brush PrimaryColor
        {
            // The getter returns only SquareColorChecked, while the setter also writes
            // BorderBrush, so reading back does not show the border color.
            get { return SquareColorChecked; }
            set
            {
                SquareColorChecked = value;
                BorderBrush = value;
            }
        }

        /// <summary>
        /// Gets or sets the secondary color of the checkbox, this property is mapped to the <see cref="SquareColor" /> property.
        /// </summary>
        public Brush SecondaryColor
        {
            // The getter returns only SquareColor, while the setter also sets CheckmarkColor to
            // the same brush.
            get { return SquareColor; }
            set
            {
                SquareColor = value;
                CheckmarkColor = value;
            }
        }

        /// <summary>
        /// Occurs when this instance is checked
        /// </summary>
        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        /// <summary>
        /// Raises the Checked event on this instance.
        /// </summary>
        protected void RaiseChecked()
        {
            RaiseEvent(new RoutedEventArgs(CheckedEvent, this));
        }

        /// <summary>
        /// Occurs when this instance is unchecked
        /// </summary>
        public event RoutedEventHandler Unchecked
        {
            add { AddHandler(UncheckedEvent, value); }
            remove { RemoveHandler(UncheckedEvent, value); }
        }

        /// <summary>
        /// Raises the Unchecked event on this instance.
        /// </summary>
        protected void RaiseUnchecked()
        {
            RaiseEvent(new RoutedEventArgs(UncheckedEvent, this));
        }

        /// <summary>
        /// Occurs when this instance is toggled
        /// </summary>
        public event RoutedEventHandler Toggled
        {
            add { AddHandler(ToggledEvent, value); }
            remove { RemoveHandler(ToggledEvent, value); }
        }

        /// <summary>
        /// Raises the Toggled event on this instance.
        /// </summary>
        protected void RaiseToggled()
        {
            RaiseEvent(new RoutedEventArgs(ToggledEvent, this));
        }
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixCheckBox"/> class.
        /// </summary>
        public ObdenixCheckBox()
        {
            DefaultStyleKey = typeof(ObdenixCheckBox);
            // Taps are turned off on the outer control; clicks are handled by the inner
            // PBCheckBox.
            IsTapEnabled = false;
        }
        #endregion

        /// <summary>
        /// Call to initialize the actual control.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            BaseControl.Checked += OnBaseControlChecked;
            BaseControl.Unchecked += OnBaseControlUnchecked;
            // Toggled is passed through as its own event, separate from Checked and Unchecked, for
            // listeners that only need to know that a change happened.
            BaseControl.Toggled += OnBaseControlToggled;
        }

        /// <summary>
        /// Updates the visual.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            // Unlike the flat toggle, pushing state here raises no events of its own; Checked and
            // Unchecked come only from the inner checkbox.
            UpdateIsChecked(IsChecked);
            UpdateFont(Font);
            BaseControl.CornerRadius = CornerRadius;
        }

        /// <summary>
        /// Updates the visual for the checked state, for the specific control.
        /// </summary>
        /// <param name="value">The new value.</param>
        protected void UpdateIsChecked(bool value)
        {
            // If this changes the inner state, its Checked or Unchecked event runs
            // UpdateBindingIfDefined, which finds both values equal and writes nothing back.
            BaseControl.IsChecked = value;
        }

        /// <summary>
        /// Updates the font.
        /// </summary>
        /// <param name="font">The font.</param>
        protected virtual void UpdateFont(string font)
        {
            UpdateStyleForControl(BaseControl, font);
        }

        /// <summary>
        /// Handles the BaseControl.Checked event. Sets the IsChecked property to <value>True</value>
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Additional event arguments</param>
        private void OnBaseControlChecked(object sender, RoutedEventArgs e)
        {
            // The binding is updated before the event is raised, so handlers of Checked already
            // see the new value in the source.
            UpdateBindingIfDefined();
            RaiseChecked();
        }

        /// <summary>
        /// Handles the BaseControl.Unchecked event. Sets the IsChecked property to <value>False</value>
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Additional event arguments</param>
        private void OnBaseControlUnchecked(object sender, RoutedEventArgs e)
        {
            UpdateBindingIfDefined();
            RaiseUnchecked();
        }

        /// <summary>
        /// Handles the BaseControl.Toggled event
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Additional event arguments</param>
        private void OnBaseControlToggled(object sender, RoutedEventArgs e)
        {
            RaiseToggled();
        }

        /// <summary>
        /// Gets the current value of the <see cref="BaseControl"/> and pushes it to the source
        /// </summary>
        private void UpdateBindingIfDefined()
        {
            // The equality check stops a change that came from IsChecked itself from being written
            // back to the binding source a second time.
            if (IsChecked != BaseControl.IsChecked)
            {
                if (!BindingHelper.TryUpdateBindingSourceForBoolean(this, IsCheckedProperty, BaseControl.IsChecked))
                {
                    // Used only when no binding source took the value, so a bound IsChecked is
                    // updated through its source and not overwritten locally.
                    IsChecked = BaseControl.IsChecked;
                }
            }
        }
    }
}
