/*
 * Renders a RectangleInfo model as a templated Border with title and subtitle text and a drop
 * shadow. InitializeTemplate caches the named template parts, UpdateVisual pushes each model value
 * onto the Border and text blocks, and UpdateVisualOnModelChanged reapplies only the property
 * named in a change notification. Title and subtitle are coupled, so the subtitle shows only while
 * a title is present. Double-clicking a corner resize thumb squares the shape to its smaller side.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    class RectangleItem : DesignerControl<Border, RectangleInfo>, IResizeAction
    {
        private DropShadowEffect _shadow;

        private TextBlock _titleTextBlock;
        private TextBlock _subtitleTextBlock;

        static RectangleItem()
        {
            // Registers this type as the default style key, so the theme style keyed by this type
            // supplies the template that holds the parts read in InitializeTemplate.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RectangleItem),
                new FrameworkPropertyMetadata(typeof(RectangleItem)));
        }

        public RectangleItem()
            : this(new RectangleInfo())
        {
        }

        public RectangleItem(RectangleInfo model)
            : base(model)
        {
        }

        /// <summary>
        /// Runs only once the template is applied, because the text blocks come from it. The
        /// subtitle is refreshed too, so clearing the title blanks the subtitle and restoring it
        /// brings the subtitle back.
        /// </summary>
        protected override void OnTitleChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                _titleTextBlock.Text = newValue;
                _subtitleTextBlock.Text = String.IsNullOrEmpty(newValue) ? string.Empty : Subtitle;
            }
        }

        protected override void OnSubtitleChanged(string oldValue, string newValue)
        {
            // Same rule from the subtitle side: a new subtitle stays blank while Title is null or
            // empty.
            if (TemplateApplied)
                _subtitleTextBlock.Text = String.IsNullOrEmpty(Title) ? string.Empty : newValue;
        }

        protected override void OnShadowDepthChanged(int oldValue, int newValue)
        {
        }

        protected override void UpdateTitleFont(StyleInfo titleStyle)
        {
            if (IsInitialized)
                this._titleTextBlock.Style = titleStyle.ToStyle();
        }


        protected override void UpdateSubtitleFont(StyleInfo subtitleStyle)
        {
            if (IsInitialized)
                this._subtitleTextBlock.Style = subtitleStyle.ToStyle();
        }


        /// <summary>
        /// Reads the shared "title" and "subtitle" entries from the current main window's package;
        /// a null entry yields a null Style through the null-conditional.
        /// </summary>
        protected virtual void UpdateFonts()
        {
            this._titleTextBlock.Style = MainWindow.Current.ViewModel.Package.Styles["title"]?.ToStyle();
            this._subtitleTextBlock.Style = MainWindow.Current.ViewModel.Package.Styles["subtitle"]?.ToStyle();
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // The as casts give null when a part is missing or of another type.
            _shadow = GetTemplateChild("Shadow") as DropShadowEffect;

            this._titleTextBlock = this.GetTemplateChild("TitleTextBlock") as TextBlock;
            this._subtitleTextBlock = this.GetTemplateChild("SubtitleTextBlock") as TextBlock;
        }

        private void OnShadowDepthChanged()
        {
            // Depth 0 hides the shadow through zero opacity; any other depth shows it at 0.6.
            if (Model.ShadowDepth == 0)
            {
                _shadow.Opacity = 0;
            }
            else
            {
                _shadow.Opacity = 0.6;
            }

            // Dividing by 2.0 keeps halves: depth 3 gives 0.5 + 1.5 = 2.0 and blur 5 + 7.5 = 12.5,
            // while depth 0 still gives 0.5 and 5.
            _shadow.ShadowDepth = 0.5 + (Model.ShadowDepth / 2.0);
            _shadow.BlurRadius = 5 + (2.5 * Model.ShadowDepth);
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // A null Background or BorderBrush leaves the Border's current brush untouched.
            if (Model.Background != null)
            {
                BaseControl.Background = ColorHelper.GetSolidColorOrGradientFromAString(Model.Background);
            }

            {
                var cornerradius = Model.BorderSize;
                BaseControl.BorderThickness = Model.BorderSize;
            }


            if (Model.BorderBrush != null)
            {
                // The string must be a color ColorConverter can parse, otherwise ConvertFromString
                // throws.
                BaseControl.BorderBrush =
                    new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString(Model.BorderBrush));
            }

            {
                var cornerradius = Model.CornerRadius;
                BaseControl.CornerRadius = Model.CornerRadius;
            }

            {
                var shadowdepth = Model.ShadowDepth;
                OnShadowDepthChanged();
            }

            if (Model.Title != null)
            {
                UpdateTitle();
            }



            if (Model.Subtitle != null)
            {
                UpdateSubtitle();
            }


            // Fonts are applied last, from the package-wide styles.
            UpdateFonts();

        }

        /// <summary>
        /// Each branch compares the changed name with nameof, so only the matching property is
        /// reapplied and renamed model properties stay in step at compile time; null brushes in a
        /// notification are ignored, as in UpdateVisual.
        /// </summary>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            if (propertyName == nameof(Model.Background) && Model.Background != null)
            {
                BaseControl.Background = ColorHelper.GetSolidColorOrGradientFromAString(Model.Background);
            }

            if (propertyName == nameof(Model.BorderSize))
            {
                var cornerradius = Model.BorderSize;
                BaseControl.BorderThickness = Model.BorderSize;
            }


            if (propertyName == nameof(Model.BorderBrush) && Model.BorderBrush != null)
            {
                BaseControl.BorderBrush =
                    new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString(Model.BorderBrush));
            }

            if (propertyName == nameof(Model.CornerRadius))
            {
                var cornerradius = Model.CornerRadius;
                BaseControl.CornerRadius = Model.CornerRadius;
            }

            if (propertyName == nameof(Model.ShadowDepth))
            {
                var shadowdepth = Model.ShadowDepth;
                OnShadowDepthChanged();
            }



            if (propertyName == nameof(Model.Visibility))
            {
                // Collapsed rather than Hidden, so the hidden text takes no layout space.
                _titleTextBlock.Visibility = Model.Visibility ? Visibility.Visible : Visibility.Collapsed;
                _subtitleTextBlock.Visibility = Model.Visibility ? Visibility.Visible : Visibility.Collapsed;
            }
        }


        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            // Only corner thumbs square the shape; edge thumbs do nothing here.
            if (thumb == ResizeThumbs.TopLeft || thumb == ResizeThumbs.TopRight ||
                thumb == ResizeThumbs.BottomLeft || thumb == ResizeThumbs.BottomRight)
            {
                // Takes the smaller rendered side: 120 wide by 80 high sets both Width and Height
                // to 80 before UpdateBounds is called.
                double size = BaseControl.ActualWidth;
                if (BaseControl.ActualHeight < size) size = BaseControl.ActualHeight;

                Model.Width = size;
                Model.Height = size;

                UpdateBounds();
            }
        }

        /// <summary>
        /// Factory for a fresh default model, typed as the ControlInfo base.
        /// </summary>
        public static ControlInfo CreateModel()
        {
            return new RectangleInfo();
        }
    }
}
