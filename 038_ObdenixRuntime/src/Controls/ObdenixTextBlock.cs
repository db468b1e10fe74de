/*
 * Shows text that can be formatted, rotated and made scrollable, built from named template parts.
 * Dependency properties hold the settings, and their change callbacks update the parts only after
 * the template has been applied. InitializeTemplate finds the parts and applies alignment, font
 * and scrolling, while UpdateVisual renders the text and applies orientation. Two methods share
 * the text margin: SetMargin sets the left side from the title, and
 * UpdateVerticalScrollBarVisibility sets the right side from Scrollable. Taps on the base control
 * and mouse-up events on the scroll viewer both raise Tapped.
 */
using Obdenix.Common.Logging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Media;
using Paragraph = System.Windows.Documents.Paragraph;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixTextBlock : ObdenixControl<Grid>
    {
        /// <summary>
        /// Alignment of the text inside its area. When the text is rotated, UpdateVisual turns it
        /// into a horizontal alignment instead.
        /// </summary>
        public static readonly DependencyProperty VAlignProperty = DependencyProperty.Register("VAlign",
            typeof(VerticalAlignment),
            typeof(ObdenixTextBlock),
            new PropertyMetadata(VerticalAlignment.Top));

        /// <summary>
        /// Copied to the text control only in InitializeTemplate, since it has no change callback.
        /// SetMargin reads the copied value.
        /// </summary>
        public static readonly DependencyProperty AlignProperty = DependencyProperty.Register("Align",
            typeof(TextAlignment),
            typeof(ObdenixTextBlock),
            new PropertyMetadata(TextAlignment.Left));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string),
            typeof(ObdenixTextBlock),
            new PropertyMetadata(string.Empty, OnTextPropertyChanged));

        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format",
            typeof(string),
            typeof(ObdenixTextBlock),
            new PropertyMetadata(string.Empty, OnFormatPropertyChanged));

        /// <summary>
        /// Name of a style, resolved through StyleHelper against the containing screen view and
        /// applied to the text control.
        /// </summary>
        public static readonly DependencyProperty FontProperty = DependencyProperty.Register("Font",
           typeof(string),
           typeof(ObdenixTextBlock),
           new PropertyMetadata("default", OnFontPropertyChanged));

        /// <summary>
        /// Vertical keeps the text upright; any other value makes UpdateVisual rotate it by 90 or
        /// 270 degrees.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
           typeof(TextBlockOrientations),
           typeof(ObdenixTextBlock),
           new PropertyMetadata(TextBlockOrientations.Vertical));

        /// <summary>
        /// Gets or sets if the text area can be scrolled.
        /// </summary>
        public static readonly DependencyProperty ScrollableProperty = DependencyProperty.Register("Scrollable",
           typeof(bool),
           typeof(ObdenixTextBlock),
           new PropertyMetadata(false, OnScrollablePropertyChanged));

        /// <summary>
        /// Template parts found in InitializeTemplate; they are null until the template has been
        /// applied.
        /// </summary>
        private Border _borderControl;
        private TextBlock _textControl;
        private ScrollViewer _textScrollViewer;

        /// <summary>
        /// Null until the template has been applied.
        /// </summary>
        protected override FrameworkElement AutomationTarget
        {
            get
            {
                return _textControl;
            }
        }

        public VerticalAlignment VAlign
        {
            get { return (VerticalAlignment)GetValue(VAlignProperty); }
            set { SetValue(VAlignProperty, value); }
        }

        public TextAlignment Align
        {
            get { return (TextAlignment)GetValue(AlignProperty); }
            set { SetValue(AlignProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Routes Text changes to OnShowMenuChanged, which re-renders the text once the template
        /// exists.
        /// </summary>
        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ObdenixTextBlock).OnShowMenuChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Before the template is applied the new text is not pushed here; UpdateVisual renders the
        /// current Text later.
        /// </summary>
        protected virtual void OnShowMenuChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateText(newValue);
            }
        }

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        private static void OnFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ObdenixTextBlock).OnFormatChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Re-renders the current Text, because the format only changes how Text is converted for
        /// display.
        /// </summary>
        protected virtual void OnFormatChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateText(Text);
            }
        }

        public string Font
        {
            get { return (string)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ObdenixTextBlock).OnFontChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnFontChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateFont(newValue);
            }
        }

        public TextBlockOrientations Orientation
        {
            get { return (TextBlockOrientations)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Gets or sets if the text is scrollable.
        /// </summary>
        public bool Scrollable
        {
            get { return (bool)GetValue(ScrollableProperty); }
            set { SetValue(ScrollableProperty, value); }
        }

        private static void OnScrollablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ObdenixTextBlock).OnScrollableChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Method called when <see cref="Scrollable"/> value changed.
        /// </summary>
        protected virtual void OnScrollableChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                UpdateVerticalScrollBarVisibility();
            }
        }

        /// <summary>
        /// Selects the default style keyed by this type, which must supply the template parts that
        /// InitializeTemplate looks up.
        /// </summary>
        public ObdenixTextBlock()
        {
            DefaultStyleKey = typeof(ObdenixTextBlock);
        }

        /// <summary>
        /// The template must contain a Border named "BorderControl", a TextBlock named
        /// "TextControl" and a ScrollViewer named "TextScrollViewer". The lookups use as-casts and
        /// are dereferenced without checks, so a missing or mistyped part throws here.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            _borderControl = GetTemplateChild("BorderControl") as Border;
            _textControl = GetTemplateChild("TextControl") as TextBlock;
            _textScrollViewer = GetTemplateChild("TextScrollViewer") as ScrollViewer;
            _textControl.TextWrapping = TextWrapping.Wrap;
            _textControl.TextAlignment = Align;
            _borderControl.VerticalAlignment = VAlign;
            this.BaseControl.AddTappedHandler(OnBaseControlTapped);

            // add tap action to catch all clicks (even on scrollbar) for elements like buttons
            _textScrollViewer.MouseUp += _textScrollViewer_MouseUp;

            // Font and scrolling are applied here because their callbacks ignore changes made
            // before the template existed. Text is not rendered here; UpdateText runs from
            // UpdateVisual and from the change callbacks.
            UpdateFont(Font);
            UpdateVerticalScrollBarVisibility();
        }

        /// <summary>
        /// Raises Tapped without device or timestamp for every mouse button released over the
        /// scroll viewer.
        /// </summary>
        private void _textScrollViewer_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RaiseTapped();
        }

        protected override void UpdateVisual()
        {
            try
            {
                base.UpdateVisual();

                // The text is re-rendered on every visual update, which also refreshes the
                // automation names and the left margin.
                UpdateText(Text);

                if (Orientation == TextBlockOrientations.Vertical)
                {
                    _borderControl.VerticalAlignment = VAlign;
                    _borderControl.HorizontalAlignment = HorizontalAlignment.Stretch;
                    // A zero rotation replaces any earlier rotation when switching back to
                    // Vertical.
                    _borderControl.LayoutTransform = new RotateTransform(0);
                }
                else
                {

                    // Rotated text fills the height; its position across the width comes from the
                    // VAlign mapping below.
                    _borderControl.VerticalAlignment = VerticalAlignment.Stretch;

                    // Any orientation other than Horizontal rotates by 270. Because this is a
                    // LayoutTransform, layout measures the rotated size, so the border's width and
                    // height swap. Angles are clockwise, so at 90 degrees the top of the text
                    // faces right and at 270 it faces left.
                    int rotation = (Orientation == TextBlockOrientations.Horizontal ? 90 : 270);
                    _borderControl.LayoutTransform = new RotateTransform(rotation);

                    // Maps VAlign to the side that the text's top edge faces. Top becomes Right
                    // for Horizontal and Left for HorizontalMirrored, and Bottom is the reverse.
                    // Stretch matches no case and keeps the previous horizontal alignment.
                    switch (VAlign)
                    {
                        case VerticalAlignment.Top:
                            {
                                if (Orientation == TextBlockOrientations.Horizontal)
                                {
                                    _borderControl.HorizontalAlignment = HorizontalAlignment.Right;
                                }
                                else if (Orientation == TextBlockOrientations.HorizontalMirrored)
                                {
                                    _borderControl.HorizontalAlignment = HorizontalAlignment.Left;
                                }

                                break;
                            }
                        case VerticalAlignment.Center:
                            {
                                _borderControl.HorizontalAlignment = HorizontalAlignment.Center;
                                break;
                            }
                        case VerticalAlignment.Bottom:
                            {
                                if (Orientation == TextBlockOrientations.Horizontal)
                                {
                                    _borderControl.HorizontalAlignment = HorizontalAlignment.Left;
                                }
                                else if (Orientation == TextBlockOrientations.HorizontalMirrored)
                                {
                                    _borderControl.HorizontalAlignment = HorizontalAlignment.Right;
                                }

                                break;
                            }
                    }


                }
            }
            catch (Exception exc)
            {
                Common.Logging.Log.Error(exc);
            }
        }

        /// <summary>
        /// Applies the style through the callback given to StyleHelper. Exceptions are logged, not
        /// thrown.
        /// </summary>
        protected virtual void UpdateFont(string fontName)
        {
            try
            {
                StyleHelper.TryUpdateStyle(this.ContainingScreenView, fontName, style => _textControl.Style = style);
            }
            catch (Exception exc)
            {
                Common.Logging.Log.Error(exc);
            }
        }

        /// <summary>
        /// With a Format set, null text becomes empty and is converted by FormatEngine. The
        /// displayed result also becomes the automation name of both the control and the text part.
        /// The left margin is then recomputed because it depends on Title and alignment.
        /// </summary>
        protected virtual void UpdateText(string text)
        {
            try
            {
                if (!string.IsNullOrEmpty(this.Format))
                {
                    text = FormatEngine.Convert(text ?? string.Empty, this.Format);
                }
                this._textControl.Text = text.UnescapeNewLines();

                var expandedTextControl = _textControl.Text ?? string.Empty;
                AutomationProperties.SetName(this, expandedTextControl);
                AutomationProperties.SetName(_textControl, expandedTextControl);
                SetMargin(this.Title);
            }
            catch (Exception exc)
            {
                Common.Logging.Log.Error(exc);
            }
        }

        /// <summary>
        /// Forwards the device and timestamp of the base control's tap to Tapped.
        /// </summary>
        protected virtual void OnBaseControlTapped(object sender, TappedRoutedEventArgs e)
        {
            RaiseTapped(e.Device, e.Timestamp);
        }

        /// <summary>
        /// Callback that is called when the text block's title changes
        /// </summary>
        public override void OnTitleChanged(string oldValue, string newValue)
        {
            // Before the template exists, the SetMargin call here does nothing.
            base.OnTitleChanged(oldValue, newValue);
            SetMargin(newValue);
        }
        
        /// <summary>
        /// Sets the left margin to 16 for left-aligned text with a non-empty title, and to 0
        /// otherwise. Top and bottom are always reset to 0, and the right margin is kept as
        /// UpdateVerticalScrollBarVisibility set it. For example, Title "Name", Align Left and
        /// Scrollable true give 16,0,15,0.
        /// </summary>
        private void SetMargin(string title)
        {
            if (_textControl != null)
            {
                // we need to copy the thickness since we cannot change a copy of the thickness in place
                if (string.IsNullOrEmpty(title) || this._textControl.TextAlignment != TextAlignment.Left)
                {
                    _textControl.Margin = new Thickness(0, 0, _textControl.Margin.Right, 0);
                }
                else 
                {
                    _textControl.Margin = new Thickness(16, 0, _textControl.Margin.Right, 0);
                }
            }
        }

        /// <summary>
        /// Method to update visibility of the vertical scroll bar
        /// </summary>
        protected virtual void UpdateVerticalScrollBarVisibility()
        {
            // With Auto visibility, a 15-unit right margin is reserved next to the scrollbar area.
            // Without scrolling, the right margin returns to 0. The other sides are kept in both
            // cases.
            if (Scrollable)
            {
                _textScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                _textControl.Margin = new Thickness(_textControl.Margin.Left, _textControl.Margin.Top, 15, _textControl.Margin.Bottom);
            }
            else
            {
                _textScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                _textControl.Margin = new Thickness(_textControl.Margin.Left, _textControl.Margin.Top, 0, _textControl.Margin.Bottom);
            }
        }

    }
}
