using Obdenix.Runtime.Helpers;
using System.Windows;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Implementation of an Obdenix flat switch button
    /// </summary>
    public class ObdenixButtonFlatToggle : ObdenixFontBasedControl<System.Windows.Controls.Primitives.ToggleButton>
    {
        /// <summary>
        /// The dependency property for the IsChecked property
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ObdenixButtonFlatToggle),
            new PropertyMetadata(false, OnIsCheckedPropertyChanged));

        /// <summary>
        /// The dependency property that defines the content of the Label
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ObdenixButtonFlatToggle), new PropertyMetadata("Toogle"));

        /// <summary>
        /// The dependency property for the Font property
        /// </summary>
        public static readonly DependencyProperty FontProperty = DependencyProperty.Register("Font", typeof(string), typeof(ObdenixButtonFlatToggle),
            new PropertyMetadata("default", OnFontPropertyChanged));

        /// <summary>
        /// The routed event for the Checked event
        /// </summary>
        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixButtonFlatToggle));

        /// <summary>
        /// The routed event for the Unchecked event
        /// </summary>
        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent("Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixButtonFlatToggle));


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
            ((ObdenixButtonFlatToggle)d).OnIsCheckedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Called when [is checked changed].
        /// </summary>
        /// <param name="oldValue">if set to <c>true</c> [old value].</param>
        /// <param name="newValue">if set to <c>true</c> [new value].</param>
        protected virtual void OnIsCheckedChanged(bool oldValue, bool newValue)
        {
            // Before the template is applied there is no inner toggle to update; UpdateVisual
            // later pushes the current IsChecked value, so a change made earlier is not lost.
            if (TemplateApplied)
            {
                // This path also raises Checked or Unchecked, so any change of IsChecked from code
                // or a binding fires the routed events, not only a click.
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
            ((ObdenixButtonFlatToggle)d).OnFontChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Called when the Font property was changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnFontChanged(string oldValue, string newValue)
        {
            // Same rule as IsChecked: font changes made before the template exists are applied by
            // UpdateVisual through UpdateFont(Font).
            if (TemplateApplied)
            {
                UpdateFont(newValue);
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

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixButtonFlatToggle"/> class.
        /// </summary>
        public ObdenixButtonFlatToggle()
        {
            // Points WPF at the style keyed by this type, so the template with the inner
            // ToggleButton is looked up for this class rather than for the base class.
            DefaultStyleKey = typeof(ObdenixButtonFlatToggle);
        }
        #endregion

        /// <summary>
        /// Call to initialize the actual control.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            // The base initialization must run first so that BaseControl is available before
            // handlers are attached to it.
            BaseControl.Checked += OnBaseControlChecked;
            BaseControl.Unchecked += OnBaseControlUnchecked;
        }

        /// <summary>
        /// Updates the visual.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            // Replays the current state onto the inner toggle; this raises Checked or Unchecked
            // once per visual update, even when the value did not change.
            UpdateIsChecked(IsChecked);
            UpdateFont(Font);
        }

        /// <summary>
        /// Updates the visual for the checked state, for the specific control.
        /// </summary>
        /// <param name="value">The new value.</param>
        protected virtual void UpdateIsChecked(bool value)
        {
            if (value)
            {
                // Setting the inner toggle raises its own Checked event, which leads back to
                // SetValueForIsCheckedProperty with the same value; a dependency property set to
                // an equal value raises no change callback, so the loop ends there.
                BaseControl.IsChecked = true;
                RaiseChecked();
            }
            else
            {
                BaseControl.IsChecked = false;
                RaiseUnchecked();
            }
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
        protected virtual void OnBaseControlChecked(object sender, RoutedEventArgs e)
        {
            // A click on the inner toggle flows outward to the binding source or to IsChecked, and
            // the resulting property change then raises this control's Checked event.
            SetValueForIsCheckedProperty(true);
        }

        /// <summary>
        /// Handles the BaseControl.Unchecked event. Sets the IsChecked property to <value>False</value>
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Additional event arguments</param>
        protected virtual void OnBaseControlUnchecked(object sender, RoutedEventArgs e)
        {
            SetValueForIsCheckedProperty(false);
        }

        /// <summary>
        /// Directly, or pushes the given value into the IsChecked property
        /// </summary>
        /// <param name="value">Value to set</param>
        private void SetValueForIsCheckedProperty(bool value)
        {
            //Try update the binding first if defined
            if (!BindingHelper.TryUpdateBindingSourceForBoolean(this, IsCheckedProperty, value))
            {
                // Used only when no binding source accepted the value, so a bound IsChecked is
                // updated through its source rather than overwritten locally.
                IsChecked = value;
            }
        }
    }
}
