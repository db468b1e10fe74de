/*
 * Wraps a templated text box and password box behind one control. OnApplyTemplate looks up the
 * template parts "MainGrid", "txtBox" and "pwdBox", and from then on focus, Multiline and Style
 * values are forwarded to the inner boxes. Values set before the template exists stay on this
 * control's dependency properties only: TemplateApplied gates the forwarding, and OnApplyTemplate
 * replays the current Style and Multiline once the parts are found. Text is copied into InnerText
 * on each change. Edits in the inner text box surface through the TextChanged event, re-raised
 * with this control as sender. InputType decides which inner box receives focus.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Controls
{
    public class PBUniversalTextBox : TemplateControl, IIsTabable
    {
        #region Dependency Properties

        #region CornerRadius

        public static readonly DependencyProperty CornerRadiusProperty =
          DependencyProperty.Register("CornerRadius", typeof(CornerRadius),
          typeof(PBUniversalTextBox), new PropertyMetadata(new CornerRadius(0)));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        #endregion

        #region DataValidation

        public static readonly DependencyProperty DataValidationProperty =
          DependencyProperty.Register("DataValidation", typeof(bool),
          typeof(PBUniversalTextBox), new PropertyMetadata(false));

        public bool DataValidation
        {
            get { return (bool)GetValue(DataValidationProperty); }
            set { SetValue(DataValidationProperty, value); }
        }

        #endregion

        #region RegexPattern

        public static readonly DependencyProperty RegexPatternProperty =
          DependencyProperty.Register("RegexPattern", typeof(string),
          typeof(PBUniversalTextBox), new PropertyMetadata(string.Empty));

        public string RegexPattern
        {
            get { return (string)GetValue(RegexPatternProperty); }
            set { SetValue(RegexPatternProperty, value); }
        }



        #endregion

        #region InvalidColor

        public static readonly DependencyProperty InvalidColorProperty =
          DependencyProperty.Register("InvalidColor", typeof(Brush),
          typeof(PBUniversalTextBox), new PropertyMetadata(Brushes.Red));

        public Brush InvalidColor
        {
            get { return (Brush)GetValue(InvalidColorProperty); }
            set { SetValue(InvalidColorProperty, value); }
        }

        #endregion

        #region InputType

        public static readonly DependencyProperty InputTypeProperty =
          DependencyProperty.Register("InputType", typeof(PBTextBoxInputType),
          typeof(PBUniversalTextBox), new PropertyMetadata(PBTextBoxInputType.Text));

        public PBTextBoxInputType InputType
        {
            get { return (PBTextBoxInputType)GetValue(InputTypeProperty); }
            set { SetValue(InputTypeProperty, value); }
        }

        #endregion

        #region IsValid

        public static readonly DependencyProperty IsValidProperty =
          DependencyProperty.Register("IsValid", typeof(bool),
          typeof(PBUniversalTextBox), new PropertyMetadata(true));

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        #endregion

        #region Text

        /// <summary>
        /// Changing Text runs OnChangeTextProperty, which mirrors the new value into InnerText. The
        /// copy goes one way only: nothing in this class writes InnerText changes back into Text.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(PBUniversalTextBox),
        new PropertyMetadata(string.Empty, OnChangeTextProperty));

        /// <summary>
        /// Text property.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        /// <summary>
        /// The cast holds because this callback is registered only in the metadata of this class's
        /// Text property.
        /// </summary>
        private static void OnChangeTextProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PBUniversalTextBox pbTb = (PBUniversalTextBox)d;
            pbTb.OnTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Called when [Text Changed].
        /// </summary>
        private void OnTextChanged(string oldValue, string newValue)
        {
            // Assigning an equal string raises no change on InnerText, since dependency properties
            // skip notification when the value does not change.
            InnerText = newValue;
        }

        #endregion

        #region InnerText

        /// <summary>
        /// The default of empty string matches Text's default, so both start equal before any
        /// change.
        /// </summary>
        public static readonly DependencyProperty InnerTextProperty =
          DependencyProperty.Register("InnerText", typeof(string),
          typeof(PBUniversalTextBox), new PropertyMetadata(string.Empty));

        public string InnerText
        {
            get { return (string)GetValue(InnerTextProperty); }
            set { SetValue(InnerTextProperty, value); }
        }

        #endregion

        #region Multiline

        public static readonly DependencyProperty MultilineProperty =
        DependencyProperty.Register("Multiline", typeof(bool), typeof(PBUniversalTextBox),
        new PropertyMetadata(false, OnMultilinePropertyChanged));

        public bool Multiline
        {
            get { return (bool)GetValue(MultilineProperty); }
            set { SetValue(MultilineProperty, value); }
        }

        private static void OnMultilinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PBUniversalTextBox pbTb = (PBUniversalTextBox)d;
            pbTb.OnMultilineChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Before the template is applied TxtBox is still null, so the new value is only stored on
        /// the property here.
        /// </summary>
        protected virtual void OnMultilineChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
                UpdateMultiline(newValue);
        }

        #endregion

        #region Style

        /// <summary>
        /// The metadata default is a single Style instance created at registration and shared as
        /// the default by every instance of this control.
        /// </summary>
        public static readonly DependencyProperty StyleProperty =
          DependencyProperty.Register("Style", typeof(Style),
          typeof(PBUniversalTextBox), new PropertyMetadata(new Style(), OnStylePropertyChanged));

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        private static void OnStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PBUniversalTextBox pbTb = (PBUniversalTextBox)d;
            pbTb.OnStyleChanged((Style)e.OldValue, (Style)e.NewValue);
        }

        protected virtual void OnStyleChanged(Style oldValue, Style newValue)
        {
            if (TemplateApplied)
                UpdateStyle(newValue);
        }

        #endregion

        #region ShadowDepth

        public static readonly DependencyProperty ShadowDepthProperty =
          DependencyProperty.Register("ShadowDepth", typeof(double),
          typeof(PBUniversalTextBox), new PropertyMetadata((double)0));

        public double ShadowDepth
        {
            get { return (double)GetValue(ShadowDepthProperty); }
            set { SetValue(ShadowDepthProperty, value); }
        }

        #endregion

        #region VerticalScrollBarVisibility

        public static readonly DependencyProperty
            VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility",
            typeof(ScrollBarVisibility), typeof(PBUniversalTextBox), new PropertyMetadata(ScrollBarVisibility.Hidden));

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        #endregion

        #region HorizontalScrollBarVisibility

        public static readonly DependencyProperty
            HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility",
            typeof(ScrollBarVisibility), typeof(PBUniversalTextBox), new PropertyMetadata(ScrollBarVisibility.Hidden));

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

        #endregion

        #endregion

        /// <summary>
        /// Set once the inner parts have been looked up. The Update methods and the change
        /// callbacks read it to decide whether the parts may be touched.
        /// </summary>
        protected bool TemplateApplied { get; set; }

        protected Grid MainGrid { get; set; }
        protected PBTextBox TxtBox { get; set; }
        protected PBPasswordBox PwdBox { get; set; }
        private Brush _brush;

        public PBUniversalTextBox()
        {
            // Points implicit style lookup at this type, so the theme style keyed for
            // PBUniversalTextBox supplies the template with the named parts.
            this.DefaultStyleKey = typeof(PBUniversalTextBox);
        }

        /// <summary>
        /// Forwards focus into the inner box that matches InputType, and selects all text only for
        /// the plain box. Marking the event handled stops the GotFocus route from reaching further
        /// handlers that do not ask for handled events.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if (InputType == PBTextBoxInputType.Password)
            {
                PwdBox.Focus();
            }
            else
            {
                TxtBox.Focus();
                TxtBox.SelectAll();
            }
            e.Handled = true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            MainGrid = GetTemplateChild("MainGrid") as Grid;
            TxtBox = GetTemplateChild("txtBox") as PBTextBox;
            PwdBox = GetTemplateChild("pwdBox") as PBPasswordBox;
            // Set before UpdateStyle and UpdateMultiline run, because both do nothing while it is
            // false.
            TemplateApplied = true;

            // The style and the Multiline value are reapplied here, so values set before the
            // template is applied reach the inner boxes.
            UpdateStyle(Style);

            // Multiline settings and TextChanged forwarding depend on the text box part and are
            // skipped when the template has none.
            if (TxtBox != null)
            {
                UpdateMultiline(Multiline);
                TxtBox.TextChanged += OnTxtBoxTextChanged;
            }
        }

        /// <summary>
        /// Passes the inner box's original event arguments on with this control as sender, so
        /// subscribers see the wrapper rather than the inner box.
        /// </summary>
        private void OnTxtBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            TextChanged?.Invoke(this, e);
        }

        /// <summary>
        /// True enables Return and Tab entry and turns on wrapping; false turns all three off, so
        /// toggling back restores single-line behaviour.
        /// </summary>
        protected virtual void UpdateMultiline(bool multiline)
        {
            if (TemplateApplied)
            {
                if (multiline)
                {
                    TxtBox.AcceptsReturn = true;
                    TxtBox.AcceptsTab = true;
                    TxtBox.TextWrapping = TextWrapping.Wrap;
                }
                else
                {
                    TxtBox.AcceptsReturn = false;
                    TxtBox.AcceptsTab = false;
                    TxtBox.TextWrapping = TextWrapping.NoWrap;
                }
            }
        }

        /// <summary>
        /// Works in two passes. First, any setter whose property is named Foreground is copied
        /// straight to both inner boxes. Then the whole style is merged through SetFontStyle into
        /// each box that is an instance of its TargetType. For example, a style targeting
        /// FrameworkElement matches both boxes, since both are passed to SetFontStyle as
        /// FrameworkElement.
        /// </summary>
        protected virtual void UpdateStyle(Style newStyle)
        {
            if (TemplateApplied && newStyle != null)
            {
                foreach (Setter setter in newStyle.Setters)
                {
                    if (setter.Property.Name.Equals("Foreground"))
                    {
                        TxtBox.Foreground = (Brush)setter.Value;
                        PwdBox.Foreground = (Brush)setter.Value;
                    }
                }
                if (newStyle.TargetType.IsInstanceOfType(TxtBox))
                    SetFontStyle(TxtBox, newStyle);
                if (newStyle.TargetType.IsInstanceOfType(PwdBox))
                    SetFontStyle(PwdBox, newStyle);
            }
        }
        /// <summary>
        /// Builds a new Style for the element's runtime type, based on its current Style, and
        /// appends every setter of the given style. Setters in a derived style take precedence over
        /// those in its BasedOn style, so the element keeps its existing look except where the new
        /// style overrides it. Each call wraps the previous style in one more BasedOn level.
        /// </summary>
        protected void SetFontStyle(FrameworkElement baseControl, Style style)
        {
            Style myStyle = new Style(baseControl.GetType(), baseControl.Style);
            foreach (SetterBase setter in style.Setters)
                myStyle.Setters.Add(setter);
            
            baseControl.Style = myStyle;
        }

        /// <summary>
        /// Reads the caret from the text box even when InputType is Password.
        /// </summary>
        public int GetCaretPosition() { return TxtBox.CaretIndex; }
        /// <summary>
        /// The index is clamped to the inner text box's text length, with 0 when it is null; for
        /// example 10 with text "abc" gives 3.
        /// </summary>
        public void SetCaretPosition(int position) { TxtBox.CaretIndex = Math.Min(position, TxtBox.Text?.Length ?? 0); }

        /// <summary>
        /// Returns the templated parent cast to Control. The result is null when this control is
        /// not part of another element's template, or when that parent is not a Control.
        /// </summary>
        public Control GetTabControl() { return TemplatedParent as Control; }
        /// <summary>
        /// Raised only from OnTxtBoxTextChanged, so it follows the inner text box and not the
        /// password box.
        /// </summary>
        public event TextChangedEventHandler TextChanged;
    }
}
