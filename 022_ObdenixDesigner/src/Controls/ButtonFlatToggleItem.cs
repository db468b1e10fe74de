/*
 * Designer item for a toggle-style flat button: a text block inside a template Grid that carries
 * the background. IsChecked, Text and background follow the model. When IsChecked turns true, the
 * current foreground and background brushes are saved and replaced with white text on the system
 * accent colour. When it turns false, the saved brushes are put back. Unlike the other buttons, it
 * does not derive from the shared button base, so double-clicking opens no script editor.
 * Double-clicking a resize thumb fits the model size to the text.
 */
using Obdenix.Controls;
using Obdenix.Controls.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TextBlock = System.Windows.Controls.TextBlock;

namespace Obdenix.Designer.Controls
{
    internal class ButtonFlatToggleItem : FontBasedDesignerControl<TextBlock, ButtonFlatToggleInfo>, IResizeAction
    {
        /// <summary>
        /// Foreground and background saved when the button becomes checked, and restored when it is
        /// unchecked.
        /// </summary>
        private Brush _foregroundBrush;
        private Brush _backgroundBrush;

        /// <summary>
        /// The change callback drives the checked-state colour swap.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(ButtonFlatToggleItem), new PropertyMetadata(false, OnIsCheckedPropertyChanged));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ButtonFlatToggleItem), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(ButtonFlatToggleItem),
            new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CCC"))));


        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ButtonFlatToggleItem)?.OnIsCheckedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnIsCheckedChanged(bool oldValue, bool newValue)
        {
            // GridControl is assigned only in InitializeTemplate, so changes before the template
            // is applied leave the visuals alone.
            if (TemplateApplied)
            {
                UpdateIsChecked(newValue);
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Template part holding the button background; it is found by this property's name in
        /// InitializeTemplate.
        /// </summary>
        protected Grid GridControl
        {
            get;
            set;
        }

        static ButtonFlatToggleItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonFlatToggleItem), new FrameworkPropertyMetadata(typeof(ButtonFlatToggleItem)));
        }

        public ButtonFlatToggleItem() : this(new ButtonFlatToggleInfo())
        {

        }
        public ButtonFlatToggleItem(ButtonFlatToggleInfo model) : base(model)
        {

        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            // The template must contain a Grid named GridControl, because the next line and the
            // checked-state colours use it directly.
            GridControl = GetTemplateChild(nameof(GridControl)) as Grid;
            GridControl.Background = Background;
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            UpdateBindingForIsChecked();
            UpdateBindingForText();
            UpdateBackground();
            UpdateStyle();
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            switch (propertyName)
            {
                case "IsChecked":
                    UpdateBindingForIsChecked();
                    break;
                case "Text":
                    UpdateBindingForText();
                    break;
                case "Font":
                    UpdateStyle();
                    break;
                case "Background":
                    UpdateBackground();
                    break;
            }
        }

        protected void UpdateBindingForIsChecked()
        {
            // When this changes the IsChecked value, the property-changed callback swaps the
            // colours.
            UpdateProperty(IsCheckedProperty, Model.IsChecked);
        }

        protected void UpdateBindingForText()
        {
            UpdateProperty(TextProperty, Model.Text);
        }

        /// <summary>
        /// Saving happens on every switch to checked, so unchecking restores whatever was shown
        /// just before the last check.
        /// </summary>
        protected void UpdateIsChecked(bool value)
        {
            if (value)
            {
                _foregroundBrush = BaseControl.Foreground;
                // Saves the Background property, the model's colour, rather than the grid's
                // current brush.
                _backgroundBrush = Background;
                BaseControl.Foreground = Brushes.White;
                // Checked state shows white text on the system accent brush.
                GridControl.Background = Core.Constants.SystemAccentColorBrush;
            }
            else
            {
                BaseControl.Foreground = _foregroundBrush;
                GridControl.Background = _backgroundBrush;
            }
        }

        protected void UpdateBackground()
        {
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.Background ?? "#CCC"));

            // While checked, the grid keeps the accent brush, so only the Background property is
            // updated here.
            if(!IsChecked)
                GridControl.Background = Background;
        }

        protected void UpdateStyle()
        {
            // Registers the model font name with a callback that applies a given style to the
            // inner text block.
            RegisterControlWithFontChanges(nameof(Model.Font), Model.Font, (style) => SetFontStyle(BaseControl, style));
        }

        public override void UpdateFont(StyleInfo style)
        {
            {
                // Reapplies the style only when the changed style name matches the model's Font.
                if (style.Name == Model.Font)
                    SetFontStyle(BaseControl, GetFontStyle(Model.Font));
            }
        }

        /// <summary>
        /// Corner thumbs fit both axes, side thumbs fit only the width, and top or bottom thumbs
        /// fit only the height.
        /// </summary>
        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            bool resizeWidth = false, resizeHeight = false;

            if (thumb == ResizeThumbs.TopLeft || thumb == ResizeThumbs.TopRight || thumb == ResizeThumbs.BottomLeft || thumb == ResizeThumbs.BottomRight)
            {
                resizeWidth = resizeHeight = true;
            }
            else if (thumb == ResizeThumbs.CenterLeft || thumb == ResizeThumbs.CenterRight)
            {
                resizeWidth = true;
            }
            else if (thumb == ResizeThumbs.TopCenter || thumb == ResizeThumbs.BottomCenter)
            {
                resizeHeight = true;
            }

            // Any other thumb leaves both flags false and skips measuring.
            if (resizeWidth || resizeHeight)
            {
                Size sz = TextSizeHelper.Calculate(Text, BaseControl.FontFamily, BaseControl.FontStyle, BaseControl.FontWeight, BaseControl.FontSize);

                // Width becomes the text width plus 20% on each side: 80 becomes Math.Round(80 +
                // 32) = 112.
                if (resizeWidth)
                    Model.Width = Math.Round(sz.Width + 2.0 * (sz.Width * 0.2));

                // Height becomes the text height plus 10% on each side: 16 becomes Math.Round(16 +
                // 3.2) = 19.
                if (resizeHeight)
                    Model.Height = Math.Round(sz.Height + 2.0 * (sz.Height * 0.10));

                UpdateBounds();
            }
        }

        public static ControlInfo CreateModel()
        {
            return new ButtonFlatToggleInfo();
        }
    }
}
