/*
 * Wraps an inner PBComboBox whose items come from an ObjectElementCollection given as Source. The
 * selection is kept as a string, SelectedValue, compared with the text of each item's Column
 * entry. Setting Source or SelectedValue selects the matching item, and a user selection writes
 * that item's Column text back, through a binding when one exists. DisplayColumnName, when set,
 * chooses the member the inner control displays. UpdateVisual reapplies source, font, padding and
 * shadow depth, and the _updatingSourceOnLoading flag keeps selections made during that reload
 * from raising SelectionChanged.
 */
using Obdenix.Controls;
using Obdenix.Runtime.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixComboBox : ObdenixFontBasedControl<PBComboBox>
    {
		#region Source

		public object Source
		{
			get => GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		/// <summary>
		/// Typed as object, but only an ObjectElementCollection is used. Any other value gives the
		/// inner control a null ItemsSource and disables selection matching.
		/// </summary>
		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(nameof(Source), typeof(object), typeof(ObdenixComboBox), new PropertyMetadata(null, OnSourcePropertyChanged));

		private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ObdenixComboBox)d).OnSourceChanged(e.OldValue, e.NewValue);
		
		protected virtual void OnSourceChanged(object oldValue, object newValue)
		{ 
			if(TemplateApplied)
			{
				UpdateSource(newValue);
			}
		}

		#endregion

		#region Column

		public string Column
		{
			get => (string)GetValue(ColumnProperty);
			set => SetValue(ColumnProperty, value);
		}

		/// <summary>
		/// Has no default or callback; it is read each time a value is matched or a selection is
		/// written back.
		/// </summary>
		public static readonly DependencyProperty ColumnProperty = DependencyProperty.Register(nameof(Column), typeof(string), typeof(ObdenixComboBox));

		#endregion

		#region DisplayColumnName

		public string DisplayColumnName
		{
			get => (string)GetValue(DisplayColumnNameProperty);
			set => SetValue(DisplayColumnNameProperty, value);
		}

		public static readonly DependencyProperty DisplayColumnNameProperty = DependencyProperty.Register(nameof(DisplayColumnName), typeof(string), typeof(ObdenixComboBox));

		#endregion

		#region SelectedValue

		public string SelectedValue
		{
			get => (string)GetValue(SelectedValueProperty);
			set => SetValue(SelectedValueProperty, value);
		}

		/// <summary>
		/// The empty default matches no item, so the inner control starts with index -1.
		/// </summary>
		public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(nameof(SelectedValue), typeof(string), typeof(ObdenixComboBox), new PropertyMetadata(string.Empty, OnSelectedValuePropertyChanged));

		private static void OnSelectedValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ObdenixComboBox)d).OnSelectedValueChanged((string)e.OldValue, (string)e.NewValue);
		
		protected virtual void OnSelectedValueChanged(string oldValue, string newValue)
		{ 
			if(TemplateApplied)
			{
				UpdateSelectedValue(newValue);
			}
		}

		#endregion

		#region Font

		public string Font
		{
			get => (string)GetValue(FontProperty);
			set => SetValue(FontProperty, value);
		}

		public static readonly DependencyProperty FontProperty = DependencyProperty.Register(nameof(Font), typeof(string), typeof(ObdenixComboBox), new PropertyMetadata("default", OnFontPropertyChanged));

		private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ObdenixComboBox)d).OnFontChanged((string)e.OldValue, (string)e.NewValue);
		
		protected virtual void OnFontChanged(string oldValue, string newValue)
		{ 
			if(TemplateApplied)
			{
				UpdateFont(newValue);
			}
		}

        #endregion

        #region CornerRadius

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(ObdenixComboBox), new PropertyMetadata(new CornerRadius(2.0)));

        #endregion

        #region Events

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(nameof(SelectionChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixComboBox));
        public event RoutedEventHandler SelectionChanged
        {
            add => AddHandler(SelectionChangedEvent, value);
            remove => RemoveHandler(SelectionChangedEvent, value);
        }
        protected void RaiseSelectionChanged()
        {
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
        }

        #endregion

        public ObdenixComboBox()
        {
            DefaultStyleKey = typeof(ObdenixComboBox);
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            BaseControl.SelectionChanged += OnBaseControlSelectionChanged;
		}
		
		protected override void UpdateVisual()
		{
			base.UpdateVisual();

			// Any SelectionChanged the inner control raises while this flag is true still updates
			// SelectedValue but is not re-raised.
			_updatingSourceOnLoading = true;
			UpdateSource(Source);
			_updatingSourceOnLoading = false;
			UpdateFont(Font);
			UpdatePadding(PaddingValue);
			UpdateShadowDepth(ShadowDepth);
		}

		protected virtual void UpdateSource(object source)
		{
			// A null source leaves the previous items and selection in place.
			if (source == null)
				return;

			// If assigning ItemsSource raises SelectionChanged, the handler may overwrite
			// SelectedValue. The value is captured first so the earlier selection can be restored
			// afterwards.
			string selectedValue = string.Copy(SelectedValue ?? string.Empty);

			if (DisplayColumnName.IsNotNullOrWhiteSpace())
				BaseControl.DisplayMemberPath = DisplayColumnName;

			BaseControl.ItemsSource = source as ObjectElementCollection;
			UpdateSelectedValue(selectedValue);
		}

		protected virtual void UpdateSelectedValue(string selectedValue)
		{
			var typedSource = Source as ObjectElementCollection;

			if (typedSource == null)
				return;

			// Example: items whose Column values are "A" and "B" with a selectedValue of "B" give
			// index 1. An empty or null selectedValue gives -1, which clears the selection, so it
			// never matches items whose entry is missing.
			var newIndex = selectedValue.IsNotNullOrEmpty() ? typedSource.IndexOf(i => (i[Column]?.Value?.ToString() ?? string.Empty).Equals(selectedValue)) : -1;

			// Assigning only on a real change avoids an extra SelectionChanged round trip through
			// the handler.
			if (BaseControl.SelectedIndex != newIndex)
				BaseControl.SelectedIndex = newIndex;
		}

		protected virtual void UpdateFont(string font)
		{
			UpdateStyleForControl(BaseControl, font);
		}

		protected virtual void UpdatePadding(Thickness padding)
		{
			if (TemplateApplied)
				BaseControl.Padding = padding;
		}

		protected virtual void UpdateShadowDepth(double shadowDepth)
		{
			if (TemplateApplied)
				BaseControl.ShadowDepth = shadowDepth;
		}

		/// <summary>
		/// Reads the selected item's Column entry. With no selection, or no such entry, dataElement
		/// stays null and the switch below writes nothing, so SelectedValue keeps its old value.
		/// </summary>
		protected virtual void OnBaseControlSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var newSelectedValue = string.Empty;
			DataElement dataElement = null;

			var selected = BaseControl.SelectedValue as ObjectElement;
			if (selected != null)
			{
				var data = selected[Column];
				if (data != null)
				{
					newSelectedValue = data.Value?.ToString() ?? string.Empty;
					dataElement = data;
				}
			}

			switch (dataElement)
			{
				case StringElement _:
					// Tries the binding source first and falls back to setting the property
					// locally.
					if (!BindingHelper.TryUpdateBindingSourceForString(this, ObdenixComboBox.SelectedValueProperty, newSelectedValue)) SelectedValue = newSelectedValue;
					break;
				case BooleanElement _:
					// If the text does not parse as a bool, neither the binding nor SelectedValue
					// is updated. Column types other than string, boolean and number are not
					// written back at all.
					if (bool.TryParse(newSelectedValue, out bool boolValue) && !BindingHelper.TryUpdateBindingSourceForBoolean(this, ObdenixComboBox.SelectedValueProperty, boolValue)) SelectedValue = newSelectedValue;
					break;
				case NumberElement _:
					// Same pattern as the boolean case: the parsed double goes to the binding, and
					// on failure the text is stored locally.
					if (double.TryParse(newSelectedValue, out double doubleValue) && !BindingHelper.TryUpdateBindingSourceForNumber(this, ObdenixComboBox.SelectedValueProperty, doubleValue)) SelectedValue = newSelectedValue;
					break;
			}

            // Raised whatever the element type, including when nothing was written back; it is
            // suppressed only during the reload in UpdateVisual.
            if (!_updatingSourceOnLoading) RaiseSelectionChanged();
        }


        /// <summary>
        /// Set to true only around the UpdateSource call in UpdateVisual.
        /// </summary>
        private bool _updatingSourceOnLoading = false;
    }
}
