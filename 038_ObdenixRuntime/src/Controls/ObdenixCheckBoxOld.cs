/*
 * Wraps an inner PBCheckBoxOld (BaseControl) and exposes its checked state, text, font and colours
 * as dependency properties. Changes to IsChecked and Font are pushed into the inner control only
 * once the template is applied; otherwise UpdateVisual copies their current values across. In the
 * other direction, the inner control's Checked, Unchecked and Toggled events are re-raised as this
 * control's own bubbling routed events. Checked and Unchecked first write the inner state back to
 * IsChecked, through a binding when one exists.
 */
using Obdenix.Common.Logging;
using Obdenix.Controls;
using Obdenix.Runtime.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixCheckBoxOld : ObdenixFontBasedControl<PBCheckBoxOld>
    {
		#region IsChecked

		public bool IsChecked
		{
			get => (bool)GetValue(IsCheckedProperty);
			set => SetValue(IsCheckedProperty, value);
		}

		/// <summary>
		/// Defaults to true, so a new instance reports checked until something sets it otherwise.
		/// </summary>
		public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(ObdenixCheckBoxOld), new PropertyMetadata(true, OnIsCheckedPropertyChanged));

		private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ObdenixCheckBoxOld)d).OnIsCheckedChanged((bool)e.OldValue, (bool)e.NewValue);
		
		protected virtual void OnIsCheckedChanged(bool oldValue, bool newValue)
		{ 
			// Changes made before the template is applied are not pushed here; UpdateVisual copies
			// the current value into the inner control instead.
			if(TemplateApplied)
			{
				UpdateIsChecked(newValue);
			}
		}

		#endregion

		#region Text

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

        /// <summary>
        /// Has no change callback, so nothing in this class pushes Text into the inner control.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ObdenixCheckBoxOld), new PropertyMetadata(string.Empty));
		#endregion

		#region Font

		public string Font
		{
			get => (string)GetValue(FontProperty);
			set => SetValue(FontProperty, value);
		}

		/// <summary>
		/// The "default" name is passed unchanged to UpdateStyleForControl, which resolves it.
		/// </summary>
		public static readonly DependencyProperty FontProperty = DependencyProperty.Register(nameof(Font), typeof(string), typeof(ObdenixCheckBoxOld), new PropertyMetadata("default", OnFontPropertyChanged));

		private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ObdenixCheckBoxOld)d).OnFontChanged((string)e.OldValue, (string)e.NewValue);
		
		protected virtual void OnFontChanged(string oldValue, string newValue)
		{ 
			if(TemplateApplied)
			{
				UpdateFont(newValue);
			}
		}

		#endregion

		#region SquareColor

		public Brush SquareColor
		{
			get => (Brush)GetValue(SquareColorProperty);
			set => SetValue(SquareColorProperty, value);
		}

		public static readonly DependencyProperty SquareColorProperty = DependencyProperty.Register(nameof(SquareColor), typeof(Brush), typeof(ObdenixCheckBoxOld), new PropertyMetadata(Brushes.White));

		#endregion

		#region SquareColorChecked

		public Brush SquareColorChecked
		{
			get => (Brush)GetValue(SquareColorCheckedProperty);
			set => SetValue(SquareColorCheckedProperty, value);
		}

		public static readonly DependencyProperty SquareColorCheckedProperty = DependencyProperty.Register(nameof(SquareColorChecked), typeof(Brush), typeof(ObdenixCheckBoxOld), new PropertyMetadata(Constants.SystemAccentColorBrush));

		#endregion

		#region CheckmarkColor

		public Brush CheckmarkColor
		{
			get => (Brush)GetValue(CheckmarkColorProperty);
			set => SetValue(CheckmarkColorProperty, value);
		}

		public static readonly DependencyProperty CheckmarkColorProperty = DependencyProperty.Register(nameof(CheckmarkColor), typeof(Brush), typeof(ObdenixCheckBoxOld), new PropertyMetadata(Brushes.White));

		#endregion

		#region BorderBrush

		public Brush BorderBrush
		{
			get => (Brush)GetValue(BorderBrushProperty);
			set => SetValue(BorderBrushProperty, value);
		}

		public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register(nameof(BorderBrush), typeof(Brush), typeof(ObdenixCheckBoxOld), new PropertyMetadata(Brushes.Black));

        #endregion

        #region PrimaryColor (wrapper for SquareColorChecked and BorderBrush)

        /// <summary>
        /// The getter reads only SquareColorChecked. If BorderBrush was later set on its own, the
        /// value read here no longer describes the border.
        /// </summary>
        public Brush PrimaryColor
		{
			get => SquareColorChecked;
			set 
			{
				SquareColorChecked = value;
				BorderBrush = value;
			}
		}

		#endregion

		#region SecondaryColor (wrapper for SquareColor and CheckmarkColor)

		/// <summary>
		/// The setter assigns one brush to both SquareColor and CheckmarkColor, but the getter
		/// returns only SquareColor.
		/// </summary>
		public Brush SecondaryColor
		{
			get => SquareColor;
			set 
			{
				SquareColor = value;
				CheckmarkColor = value;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Checked, Unchecked and Toggled all bubble, so ancestors can handle them without
		/// subscribing to this control directly.
		/// </summary>
		public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent(nameof(Checked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixCheckBoxOld));
        public event RoutedEventHandler Checked
        {
            add => AddHandler(CheckedEvent, value);
            remove => RemoveHandler(CheckedEvent, value);
        }
        protected void RaiseChecked()
        {
            RaiseEvent(new RoutedEventArgs(CheckedEvent, this));
        }

        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent(nameof(Unchecked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixCheckBoxOld));
        public event RoutedEventHandler Unchecked
        {
            add => AddHandler(UncheckedEvent, value);
            remove => RemoveHandler(UncheckedEvent, value);
        }
        protected void RaiseUnchecked()
        {
            RaiseEvent(new RoutedEventArgs(UncheckedEvent, this));
        }

        public static readonly RoutedEvent ToggledEvent = EventManager.RegisterRoutedEvent(nameof(Toggled), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixCheckBoxOld));
        public event RoutedEventHandler Toggled
        {
            add => AddHandler(ToggledEvent, value);
            remove => RemoveHandler(ToggledEvent, value);
        }
        protected void RaiseToggled()
        {
            RaiseEvent(new RoutedEventArgs(ToggledEvent, this));
        }

		#endregion

		public ObdenixCheckBoxOld()
        {
            DefaultStyleKey = typeof(ObdenixCheckBoxOld);
            IsTapEnabled = false;
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // These subscriptions are the only path by which state changes in the inner control
            // reach IsChecked and this control's events.
            BaseControl.Checked += OnBaseControlChecked;
            BaseControl.Unchecked += OnBaseControlUnchecked;
            BaseControl.Toggled += OnBaseControlToggled;
		}

		protected override void UpdateVisual()
		{
			base.UpdateVisual();

			UpdateIsChecked(IsChecked);
			UpdateFont(Font);
		}

		/// <summary>
		/// If the inner control raises Checked or Unchecked in response, UpdateBindingIfDefined
		/// finds both values equal and returns, so the change does not loop.
		/// </summary>
		protected void UpdateIsChecked(bool value)
		{
			BaseControl.IsChecked = value;
		}

		protected virtual void UpdateFont(string font)
		{
			UpdateStyleForControl(BaseControl, font);
		}

		private void OnBaseControlChecked(object sender, RoutedEventArgs e)
		{
			// The value is synced before the event is raised, so Checked handlers already read the
			// new IsChecked.
			UpdateBindingIfDefined();
			RaiseChecked();
		}

		private void OnBaseControlUnchecked(object sender, RoutedEventArgs e)
		{
			UpdateBindingIfDefined();
			RaiseUnchecked();
		}

		private void OnBaseControlToggled(object sender, RoutedEventArgs e)
		{
			// Toggled only forwards the event; syncing IsChecked is left to the Checked and
			// Unchecked handlers.
			RaiseToggled();
		}

		private void UpdateBindingIfDefined()
		{
			// The values already match when the change came from IsChecked itself through
			// UpdateIsChecked.
			if(IsChecked == BaseControl.IsChecked)
				return;

            // A binding source is updated when one is attached; otherwise the value is set
            // locally. Example: the inner control turns true while IsChecked is false and nothing
            // is bound, so IsChecked becomes true. OnIsCheckedChanged then writes the same true
            // back to the inner control.
            if (!BindingHelper.TryUpdateBindingSourceForBoolean(this, ObdenixCheckBoxOld.IsCheckedProperty, BaseControl.IsChecked)) IsChecked = BaseControl.IsChecked;
		}
    }
}
