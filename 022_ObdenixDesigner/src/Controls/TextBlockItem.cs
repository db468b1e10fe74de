/*
 * Displays text on the designer surface from a TextBlockInfo model. The model text is either a
 * literal or an expression that the containing designer can turn into a binding.
 * UpdateTextOrBinding decides which: a binding targets the Text dependency property, while a
 * literal is formatted and assigned directly. Text changes reach the inner TextBlock through
 * OnTextChanged only once the template is applied, and a bound value is reformatted when the
 * binding updates its target. Orientation, alignment, scrolling and background are applied to
 * template parts, and double-clicking a resize thumb sizes the control to fit its text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Controls;
using Obdenix.Controls.Helpers;

namespace Obdenix.Designer.Controls
{
    using System.Diagnostics;

    [DebuggerDisplay("Text = {Text}")]
    internal class TextBlockItem : FontBasedDesignerControl<TextBlock, TextBlockInfo>, IResizeAction
    {
        /// <summary>
        /// Template parts looked up in InitializeTemplate; UpdateOther uses them without null
        /// checks, so the template must provide all three.
        /// </summary>
        private Border _border;
        private Grid _grid;
        private ScrollViewer _textScrollViewer;

        /// <summary>
        /// Holds the resolved text, either literal or bound. Its change callback copies the value
        /// into the inner TextBlock.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlockItem), new PropertyMetadata(string.Empty, OnTextPropertyChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBlockItem)d).OnTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
            // Before the template is applied the value is only stored, because the inner TextBlock
            // is not available yet.
            if (this.TemplateApplied)
            {
                this.UpdateText(newValue);
            }
        }

        /// <summary>
        /// Drags never fall back to the default behaviour.
        /// </summary>
        public override bool UseDefaultActionOnDrag => false;

        static TextBlockItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBlockItem), new FrameworkPropertyMetadata(typeof(TextBlockItem)));
        }

        public TextBlockItem()
            : this(new TextBlockInfo())
        {
        }

        public TextBlockItem(TextBlockInfo model)
            : base(model)
        {
            // Lets OnTargetUpdated apply the model format to each value a binding writes into
            // Text.
            this.TargetUpdated += this.OnTargetUpdated;
        }

        #region UpdateVisual

        #region InitializeDynamicModel

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // An empty model text is replaced with the placeholder "Text" and written back into
            // the model, so a new control is not blank.
            if (this.Model.Text.IsNullOrEmpty())
            {
                this.Model.Text = "Text";
            }

            // Text is resolved before styling, and UpdateOther runs last so its margin changes
            // build on the final alignment.
            this.UpdateTextOrBinding();

            this.UpdateStyle();

            this.UpdateOther();
        }

        protected override void OnTitleChanged(string oldValue, string newValue)
        {
            base.OnTitleChanged(oldValue, newValue);
            // A new title can change the left margin the text needs.
            this.UpdateMargin();
        }

        private void UpdateMargin()
        {
            try
            {
                if (this.IsInitialized)
                {
                    // The left indent only applies to left-aligned text with a title. The right
                    // margin is carried over so the scrollbar gap set by UpdateOther is kept.
                    if (string.IsNullOrEmpty(this.Title) || this.BaseControl.TextAlignment != TextAlignment.Left)
                    {
                        this.BaseControl.Margin = new Thickness(0, 0, this.BaseControl.Margin.Right, 0);
                    }
                    else
                    {
                        this.BaseControl.Margin = new Thickness(ShadowFrame._marginleft, 0, this.BaseControl.Margin.Right, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ex);
            }

        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            // Model changes that arrive before the control is initialized are skipped.
            if (this.IsInitialized)
            {
                // Format changes go through the same path as text, since a literal is formatted
                // when it is resolved.
                if (propertyName == "Text" || propertyName == "Format")
                {
                    this.UpdateTextOrBinding();
                }
                else if (propertyName == "Font")
                {
                    this.UpdateStyle();
                }
                else
                {
                    // Any other property change reapplies orientation, alignment, scrolling,
                    // margin and background together.
                    this.UpdateOther();
                }
            }
        }

        protected void UpdateOther()
        {
            // Horizontal text uses the model's vertical alignment directly and has no rotation.
            if (this.Model.Orientation == TextBlockOrientations.Horizontal)
            {
                this._border.VerticalAlignment = this.Model.VAlign;
                this._border.HorizontalAlignment = HorizontalAlignment.Stretch;
                this._border.LayoutTransform = new RotateTransform(0);
            }
            else
            {
                // Rotated text fills the height, and the model's vertical alignment is mapped onto
                // the horizontal axis below.
                this._border.VerticalAlignment = VerticalAlignment.Stretch;

                int rotationAngle = this.Model.Orientation == TextBlockOrientations.Horizontal ? 90 : 270;
                this._border.LayoutTransform = new RotateTransform(rotationAngle);

                // For HorizontalMirrored, Bottom maps to Right and Top maps to Left. Center maps
                // to Center for any rotated orientation.
                switch (this.Model.VAlign)
                {
                    case VerticalAlignment.Bottom:
                        if (this.Model.Orientation == TextBlockOrientations.Horizontal)
                        {
                            this._border.HorizontalAlignment = HorizontalAlignment.Left;
                        }
                        else if (this.Model.Orientation == TextBlockOrientations.HorizontalMirrored)
                        {
                            this._border.HorizontalAlignment = HorizontalAlignment.Right;
                        }

                        break;
                    case VerticalAlignment.Center:
                        this._border.HorizontalAlignment = HorizontalAlignment.Center;
                        break;
                    case VerticalAlignment.Top:
                        if (this.Model.Orientation == TextBlockOrientations.Horizontal)
                        {
                            this._border.HorizontalAlignment = HorizontalAlignment.Right;
                        }
                        else if (this.Model.Orientation == TextBlockOrientations.HorizontalMirrored)
                        {
                            this._border.HorizontalAlignment = HorizontalAlignment.Left;
                        }

                        break;
                }

            }

            this.BaseControl.TextAlignment = this.Model.Align;

            // A scrollable text block reserves a 15-unit right margin for the vertical scrollbar;
            // otherwise that margin is zero.
            if (this.Model.Scrollable)
            {
                this._textScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                this.BaseControl.Margin = new Thickness(this.BaseControl.Margin.Left, this.BaseControl.Margin.Top, 15, this.BaseControl.Margin.Bottom);
            }
            else
            {
                this._textScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                this.BaseControl.Margin = new Thickness(this.BaseControl.Margin.Left, this.BaseControl.Margin.Top, 0, this.BaseControl.Margin.Bottom);
            }
            this.UpdateMargin();
            // The background is only set when a color string is present.
            if (! this.Model.Background.IsNullOrEmpty())
            {
                this._grid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.Background));
            }

        }
        #endregion

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            this._border = this.GetTemplateChild("BorderControl") as Border;
            this._grid = this.GetTemplateChild("LayoutGrid") as Grid;
            this._textScrollViewer = this.GetTemplateChild("TextScrollViewer") as ScrollViewer;
        }

        protected void UpdateStyle()
        {
            // Registered under the key "Font" so that later changes to the named style reapply it
            // through this callback.
            this.RegisterControlWithFontChanges("Font", this.Model.Font, style =>
            {
                this.SetFontStyle(this.BaseControl, style);
            });
        }

        public override void UpdateFont(StyleInfo style)
        {
            if (this.Model != null)
            {
                // Only a change to the style this control uses updates the text.
                if (style.Name == this.Model.Font)
                {
                    this.SetFontStyle(this.BaseControl, this.GetFontStyle(this.Model.Font));
                }
            }
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Releases every font registration made by this control, not just the "Font" key.
            this.UnregisterAllRegisteredFonts();

            base.OnUnloaded(sender, e);
        }

        protected void UpdateTextOrBinding()
        {
            string text = this.Model.Text;

            // The old binding is cleared first, so switching to a literal does not keep showing
            // bound data.
            if (BindingOperations.IsDataBound(this, TextProperty))
            {
                BindingOperations.ClearBinding(this, TextProperty);
            }

            if (text != null)
            {
                ContainingDesigner.RaiseDisplayNameChangedEvent(this);
                // A null result means the text is a literal rather than a binding expression.
                Binding binding = this.ContainingDesigner.GetBinding(text, false, true, this.UpdateItemIndexAndParametersForTemplateGeneration);

                if (binding != null)
                {
                    // A bound value is formatted later in OnTargetUpdated, which is why formatting
                    // is skipped on this path.
                    this.SetBinding(TextProperty, binding);
                    return;
                }
                else
                {
                    // Literal text is formatted once here, before it is assigned.
                    if (!this.Model.Format.IsNullOrEmpty())
                    {
                        text = FormatEngine.Convert(text, this.Model.Format);
                    }
                }
            }

            // Assigning Text fires OnTextChanged, which displays the value; a null model text ends
            // up as an empty string in UpdateText.
            this.Text = text;
        }

        protected void UpdateText(string text)
        {
            // Escaped newlines in the stored text are unescaped before display, and a null result
            // becomes an empty string.
            this.BaseControl.Text = text.UnescapeNewLines() ?? string.Empty;
        }

        private void OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Only bindings need reformatting here, and only when a format is set.
            if (this.Model != null && !this.Model.Format.IsNullOrEmpty())
            {
                // Writes the formatted value into the displayed text only, so the binding on Text stays.
                // The formatting is applied to whatever the binding delivered.
                if (this.TemplateApplied)
                {
                    this.UpdateText(FormatEngine.Convert(this.Text ?? string.Empty, this.Model.Format));
                }
            }
        }

        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            bool updateWidth = false;
            bool updateHeight = false;

            // Corner thumbs fit both dimensions, left and right thumbs fit only the width, and top
            // and bottom thumbs fit only the height.
            if (thumb == ResizeThumbs.TopLeft || thumb == ResizeThumbs.TopRight || thumb == ResizeThumbs.BottomLeft || thumb == ResizeThumbs.BottomRight)
            {
                updateWidth = updateHeight = true;
            }
            else if (thumb == ResizeThumbs.CenterLeft || thumb == ResizeThumbs.CenterRight)
            {
                updateWidth = true;
            }
            else if (thumb == ResizeThumbs.TopCenter || thumb == ResizeThumbs.BottomCenter)
            {
                updateHeight = true;
            }

            if (updateWidth || updateHeight)
            {
                // Measures the current text with the inner TextBlock's font family, style, weight
                // and size.
                Size size = TextSizeHelper.Calculate(this.Text, this.BaseControl.FontFamily, this.BaseControl.FontStyle, this.BaseControl.FontWeight, this.BaseControl.FontSize);

                if (updateWidth)
                {
                    // One unit is added after rounding to avoid clipping; a measured width of 83.4
                    // becomes 84.
                    this.Model.Width = Math.Round(size.Width) + 1;
                }

                if (updateHeight)
                {
                    this.Model.Height = Math.Round(size.Height) + 1;
                }

                // Applies the new model size to the control's bounds.
                this.UpdateBounds();
            }

        }

        #endregion UpdateVisual

        #region Helper functions

        public static ControlInfo CreateModel()
        {
            return new TextBlockInfo();
        }

        protected override bool IsDropPossible(DragData dragData)
        {
            if (dragData.Type == DragDataTypes.Data || dragData.Type == DragDataTypes.Query || dragData.Type == DragDataTypes.Variable)
            {
                DataElementInfo dataElementInfo = ObdenixProject.Package.Data.Elements[dragData.Value1];

                if (dataElementInfo != null)
                {
                    // Only Boolean, number and string elements can be dropped, since the text
                    // block shows a single value.
                    if (dataElementInfo is ObdenixBooleanElementInfo || dataElementInfo is ObdenixNumberElementInfo || dataElementInfo is ObdenixStringElementInfo)
                    {
                        return true;
                    }
                }

                return false;
            }
            else
            {
                return base.IsDropPossible(dragData);
            }
        }

        protected override bool DoDrop(DragData dragData)
        {
            if (dragData.Type == DragDataTypes.Data || dragData.Type == DragDataTypes.Query || dragData.Type == DragDataTypes.Variable)
            {
                DataElementInfo dataElementInfo = ObdenixProject.Package.Data.Elements[dragData.Value1];
                // The scope gathers the text change into a single undo action for the current
                // screen.
                using (ObjectContext.BeginScopeWithUndoCollectControlPropertyAction(MainWindow.Current.ViewModel.CurrentScreenIndex, true))
                {
                    // The element name in braces is stored as the model text, which
                    // UpdateTextOrBinding then passes to the designer to resolve as a binding.
                    this.Model.Text = "{" + dataElementInfo.Name + "}";

                    var undoControlPropertyAction = ObjectContext.Get(ObjectContextID.UndoCollectCPActions, (UpdatedMultipleControlPropertyAction)null);

                    undoControlPropertyAction.SetSpecificTitle("Updated " + this.Model.GetDisplayName(true, false, true) + " source");

                    var undoManager = App.UndoManager;
                    undoManager.Add(undoControlPropertyAction, false);

                }

                return true;
            }
            else
            {
                return base.DoDrop(dragData);
            }
        }

        #endregion Helper functions

    }
}
