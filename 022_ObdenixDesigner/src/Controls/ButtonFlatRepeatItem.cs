/*
 * Designer item for a repeat-style flat button drawn as a text block. It mirrors the model's text,
 * background colour and font into its own dependency properties. UpdateVisual refreshes all three.
 * Model changes refresh only the matching one. Double-clicking a resize thumb fits the model size
 * to the text plus padding. The double-click script editing comes from the shared button base.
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
    internal class ButtonFlatRepeatItem : ButtonBaseItem<TextBlock, ButtonFlatRepeatInfo>, IResizeAction
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ButtonFlatRepeatItem), new PropertyMetadata(string.Empty));
        /// <summary>
        /// The #CCC default matches the fallback colour that UpdateBackground uses when the model
        /// has none.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(ButtonFlatRepeatItem),
            new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CCC"))));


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

        static ButtonFlatRepeatItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonFlatRepeatItem), new FrameworkPropertyMetadata(typeof(ButtonFlatRepeatItem)));
        }

        public ButtonFlatRepeatItem() : this(new ButtonFlatRepeatInfo())
        {

        }
        public ButtonFlatRepeatItem(ButtonFlatRepeatInfo model) : base(model)
        {

        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
        }
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            UpdateBindingForText();
            UpdateBackground();
            UpdateStyle();

        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            switch (propertyName)
            {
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

        /// <summary>
        /// Passes the model text to UpdateProperty, unlike the plain flat button, which asks the
        /// containing designer for a binding itself.
        /// </summary>
        protected void UpdateBindingForText()
        {
            UpdateProperty(TextProperty, Model.Text);
        }

        protected void UpdateBackground()
        {
            // A null model colour gives #CCC; an unparsable colour string makes ColorConverter
            // throw.
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.Background ?? "#CCC"));
        }

        protected void UpdateStyle()
        {
            // Hands the model's font name and a callback that styles the inner text block to
            // RegisterControlWithFontChanges.
            RegisterControlWithFontChanges(nameof(Model.Font), Model.Font, (style) => SetFontStyle(BaseControl, style));
        }

        public override void UpdateFont(StyleInfo style)
        {
            {
                // Only reapplies the style when the changed style is the one named by the model's
                // Font.
                if (style.Name == Model.Font)
                    SetFontStyle(BaseControl, GetFontStyle(Model.Font));
            }
        }

        /// <summary>
        /// Thumb position chooses the axes to fit: corners fit both, left or right fit the width,
        /// and top or bottom fit the height.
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

            // Other thumb values set neither flag, so nothing is measured or changed.
            if (resizeWidth || resizeHeight)
            {
                Size sz = TextSizeHelper.Calculate(Text, BaseControl.FontFamily, BaseControl.FontStyle, BaseControl.FontWeight, BaseControl.FontSize);

                // Adds 20% of the text width on each side: a text width of 50 gives Math.Round(50
                // + 20) = 70.
                if (resizeWidth)
                    Model.Width = Math.Round(sz.Width + 2.0 * (sz.Width * 0.2));

                // Adds 10% of the text height on each side: a height of 30 gives Math.Round(30 +
                // 6) = 36.
                if (resizeHeight)
                    Model.Height = Math.Round(sz.Height + 2.0 * (sz.Height * 0.10));

                // Called once after the model width and/or height are written.
                UpdateBounds();
            }
        }

        public static ControlInfo CreateModel()
        {
            return new ButtonFlatRepeatInfo();
        }
    }
}
