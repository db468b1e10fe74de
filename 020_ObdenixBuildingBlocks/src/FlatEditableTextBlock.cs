using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// A label that swaps its display border for an inline text box on click; typing writes
    /// straight through to Text, and Enter, Escape or losing focus swaps back. Nothing restores the
    /// earlier text, so Escape keeps the edits too.
    /// </summary>
    public class FlatEditableTextBlock : TemplatedControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(FlatEditableTextBlock),
                new FrameworkPropertyMetadata(String.Empty));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(FlatEditableTextBlock),
                new PropertyMetadata(new CornerRadius(6)));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static readonly DependencyProperty ShowModeForegroundProperty =
            DependencyProperty.Register(nameof(ShowModeForeground), typeof(Brush), typeof(FlatEditableTextBlock),
                new FrameworkPropertyMetadata(Brushes.Black));

        public Brush ShowModeForeground
        {
            get => (Brush)GetValue(ShowModeForegroundProperty);
            set => SetValue(ShowModeForegroundProperty, value);
        }

        public static readonly DependencyProperty ShowModeBackgroundProperty =
            DependencyProperty.Register(nameof(ShowModeBackground), typeof(Brush), typeof(FlatEditableTextBlock),
                new FrameworkPropertyMetadata(Brushes.DarkGoldenrod));

        public Brush ShowModeBackground
        {
            get => (Brush)GetValue(ShowModeBackgroundProperty);
            set => SetValue(ShowModeBackgroundProperty, value);
        }

        /// <summary>
        /// Multiline turns on tab and return input and automatic scroll bars; single-line hides
        /// both scroll bars.
        /// </summary>
        public static readonly DependencyProperty IsMultilineTextInputProperty =
            DependencyProperty.Register(nameof(IsMultilineTextInput), typeof(bool), typeof(FlatEditableTextBlock),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, OnIsMultilineTextInputPropertyChanged));

        public bool IsMultilineTextInput
        {
            get => (bool)GetValue(IsMultilineTextInputProperty);
            set => SetValue(IsMultilineTextInputProperty, value);
        }

        private static void OnIsMultilineTextInputPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FlatEditableTextBlock)d).OnIsMultilineTextInputChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Before the template is applied InputBox is still null, so changes made then are picked
        /// up by UpdateVisual instead.
        /// </summary>
        protected virtual void OnIsMultilineTextInputChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                UpdateIsMultilineTextInput(newValue);
            }
        }

        #endregion

        #region Routed Events

        /// <summary>
        /// Carries the text box's own undo action and change list, so handlers see the same details
        /// as a TextBox event.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(TextChanged), RoutingStrategy.Bubble, typeof(TextChangedEventHandler),
                typeof(FlatEditableTextBlock));

        public event TextChangedEventHandler TextChanged
        {
            add => AddHandler(TextChangedEvent, value);
            remove => RemoveHandler(TextChangedEvent, value);
        }

        protected void RaiseTextChanged(UndoAction action, ICollection<TextChange> changes)
        {
            OnTextChanged(new TextChangedEventArgs(TextChangedEvent, action, changes));
        }

        protected virtual void OnTextChanged(TextChangedEventArgs e)
        {
            RaiseEvent(e);
        }

        // EditModeStarted

        public static readonly RoutedEvent EditModeStartedEvent =
            EventManager.RegisterRoutedEvent(nameof(EditModeStarted), RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(FlatEditableTextBlock));

        public event RoutedEventHandler EditModeStarted
        {
            add => AddHandler(EditModeStartedEvent, value);
            remove => RemoveHandler(EditModeStartedEvent, value);
        }

        protected void RaiseEditModeStarted()
        {
            OnEditModeStarted(new RoutedEventArgs(EditModeStartedEvent));
        }

        protected virtual void OnEditModeStarted(RoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        // EditModeFinished

        public static readonly RoutedEvent EditModeFinishedEvent =
            EventManager.RegisterRoutedEvent(nameof(EditModeFinished), RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(FlatEditableTextBlock));

        public event RoutedEventHandler EditModeFinished
        {
            add => AddHandler(EditModeFinishedEvent, value);
            remove => RemoveHandler(EditModeFinishedEvent, value);
        }

        protected void RaiseEditModeFinished()
        {
            OnEditModeFinished(new RoutedEventArgs(EditModeFinishedEvent));
        }

        protected virtual void OnEditModeFinished(RoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        #endregion

        #region Template Parts

        protected Border ShowBlock { get; set; }
        protected Border EditBlock { get; set; }
        protected Border Highlight { get; set; }
        protected TextBox InputBox { get; set; }
        /// <summary>
        /// Edit mode is read from EditBlock's visibility rather than kept in a field, so both must
        /// be switched together.
        /// </summary>
        protected bool IsEditActive => EditBlock.Visibility == Visibility.Visible;

        #endregion

        #region Constructors

        public FlatEditableTextBlock()
        {
            DefaultStyleKey = typeof(FlatEditableTextBlock);

            MinHeight = 18;

            Foreground = Brushes.Black;
            Background = Brushes.White;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Every template part is required: a template lacking ShowBlock, EditBlock, Highlight or
        /// InputBox fails here with a null reference.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            ShowBlock = GetTemplateChild(nameof(ShowBlock)) as Border;
            EditBlock = GetTemplateChild(nameof(EditBlock)) as Border;
            Highlight = GetTemplateChild(nameof(Highlight)) as Border;
            InputBox = GetTemplateChild(nameof(InputBox)) as TextBox;

            InputBox.TextChanged += OnEditTextBoxTextChanged;
            InputBox.KeyDown += OnEditTextBoxKeyDown;
            InputBox.LostFocus += OnEditTextBoxLostFocus;
            // Both focus events end editing; the IsEditActive guard keeps DeactivateEditMode from
            // running, and EditModeFinished from being raised, twice when both fire.
            InputBox.LostKeyboardFocus += OnEditTextBoxLostKeyboardFocus;

            ShowBlock.MouseEnter += OnShowBlockMouseEnter;
            ShowBlock.MouseLeave += OnShowBlockMouseLeave;
            ShowBlock.MouseLeftButtonDown += OnShowBlockMouseLeftButtonDown;
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            UpdateIsMultilineTextInput(IsMultilineTextInput);
        }

        protected virtual void UpdateIsMultilineTextInput(bool value)
        {
            InputBox.AcceptsTab = value;
            InputBox.AcceptsReturn = value;
            InputBox.VerticalScrollBarVisibility = value ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden;
            InputBox.HorizontalScrollBarVisibility = value ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden;
        }

        #endregion

        #region Logic

        /// <summary>
        /// InputBox.Text is set after the swap, so its TextChanged handler writes the same value
        /// back into Text and raises TextChanged once with no real edit.
        /// </summary>
        protected virtual void ActivateEditMode()
        {
            EditBlock.Visibility = Visibility.Visible;
            ShowBlock.Visibility = Visibility.Collapsed;

            InputBox.Text = Text;

            // Focus is deferred to Render priority because the text box is not yet visible to
            // focus in this pass; EditModeStarted is raised only once focus and selection are in
            // place.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
            {
                InputBox.Focus();
                InputBox.SelectAll();

                RaiseEditModeStarted();
            }));
        }

        protected virtual void DeactivateEditMode()
        {
            ShowBlock.Visibility = Visibility.Visible;
            EditBlock.Visibility = Visibility.Collapsed;

            RaiseEditModeFinished();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Every keystroke updates Text, so bindings see partial edits, not only the final value.
        /// </summary>
        protected virtual void OnEditTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            Text = (sender as TextBox).Text;

            RaiseTextChanged(e.UndoAction, e.Changes);
        }

        protected virtual void OnEditTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (IsEditActive)
            {
                if (e.Key == Key.Escape || e.Key == Key.Enter)
                {
                    DeactivateEditMode();
                }
            }
        }

        protected virtual void OnEditTextBoxLostFocus(object sender, EventArgs e)
        {
            if (IsEditActive)
            {
                DeactivateEditMode();
            }
        }

        protected virtual void OnEditTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsEditActive)
            {
                DeactivateEditMode();
            }
        }

        protected virtual void OnShowBlockMouseEnter(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.IBeam;
            Highlight.Visibility = Visibility.Visible;
        }

        protected virtual void OnShowBlockMouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = null;
            Highlight.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A click while editing simply ends editing; it does not reopen the editor.
        /// </summary>
        protected virtual void OnShowBlockMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsEditActive)
            {
                ActivateEditMode();
            }
            else
            {
                DeactivateEditMode();
            }
        }

        #endregion
    }
}
