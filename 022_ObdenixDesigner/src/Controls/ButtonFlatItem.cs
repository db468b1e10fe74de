/*
 * Designer item for a flat button drawn as a text block, copying the model's text, background
 * colour and font style into its own dependency properties. UpdateVisual refreshes all three at
 * once. UpdateVisualOnModelChanged refreshes only the one named by the changed model property. The
 * text becomes a binding when the containing designer can build one from it; otherwise the plain
 * string is shown. Double-clicking a resize thumb sizes the model to the measured text plus
 * padding.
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
    internal class ButtonFlatItem : ButtonBaseItem<TextBlock, ButtonFlatInfo>, IResizeAction
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ButtonFlatItem), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Until the model's colour is applied, the background defaults to the same #CCC grey used
        /// as the fallback in UpdateBackground.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(ButtonFlatItem),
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

        static ButtonFlatItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonFlatItem), new FrameworkPropertyMetadata(typeof(ButtonFlatItem)));
        }

        public ButtonFlatItem() : this(new ButtonFlatInfo())
        {

        }
        public ButtonFlatItem(ButtonFlatInfo model) : base(model)
        {

        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            UpdateTextOrBinding();
            UpdateBackground();
            UpdateStyle();
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            switch (propertyName)
            {
                case "Text":
                    UpdateTextOrBinding();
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
        /// Replaces the displayed text from the model. A leftover binding is cleared first so it
        /// cannot keep overriding the new value. The designer is then asked to make a binding from
        /// the text, and the raw string is used when it returns null. A null model text skips the
        /// binding attempt and is assigned directly.
        /// </summary>
        protected void UpdateTextOrBinding()
        {
            string newValue = Model.Text;

            if (System.Windows.Data.BindingOperations.IsDataBound(this, TextProperty))
            {
                System.Windows.Data.BindingOperations.ClearBinding(this, TextProperty);
            }

            if (newValue != null)
            {
                var b = ContainingDesigner.GetBinding(newValue, false, true, UpdateItemIndexAndParametersForTemplateGeneration);

                if (b != null)
                    SetBinding(TextProperty, b);
                else
                    Text = newValue;
            }
            else
                Text = newValue;
        }

        protected void UpdateBackground()
        {
            // A null model colour falls back to #CCC. ColorConverter.ConvertFromString throws on a
            // string it cannot parse.
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.Background ?? "#CCC"));
        }

        protected void UpdateStyle()
        {
            // Passes the model's font name to RegisterControlWithFontChanges, together with a
            // callback that applies a given style to the inner text block.
            RegisterControlWithFontChanges(nameof(Model.Font), Model.Font, (style) => SetFontStyle(BaseControl, style));
        }

        public override void UpdateFont(StyleInfo style)
        {
            {
                // Ignores styles other than the one this button uses, and re-reads the style by
                // name before applying it.
                if (style.Name == Model.Font)
                    SetFontStyle(BaseControl, GetFontStyle(Model.Font));
            }
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Unregisters under the current font name, the same key UpdateStyle registered with.
            UnregisterControlWithFontChanges(Model.Font);

            base.OnUnloaded(sender, e);
        }

        /// <summary>
        /// Corner thumbs fit both width and height, side thumbs fit only the width, and top or
        /// bottom thumbs fit only the height.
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

            // Any other thumb value leaves both flags false, so nothing is measured and the model
            // size is unchanged.
            if (resizeWidth || resizeHeight)
            {
                // Measures the current Text with the inner text block's font family, style, weight
                // and size.
                Size sz = TextSizeHelper.Calculate(Text, BaseControl.FontFamily, BaseControl.FontStyle, BaseControl.FontWeight, BaseControl.FontSize);

                // Pads each side by 20% of the text width, so a 100-wide text gives Math.Round(100
                // + 40) = 140.
                if (resizeWidth)
                    Model.Width = Math.Round(sz.Width + 2.0 * (sz.Width * 0.2));

                // Pads each side by 10% of the text height, so a height of 20 gives Math.Round(20
                // + 4) = 24.
                if (resizeHeight)
                    Model.Height = Math.Round(sz.Height + 2.0 * (sz.Height * 0.10));

                UpdateBounds();
            }
        }

        /// <summary>
        /// Static factory that returns a new default model for this item type.
        /// </summary>
        public static ControlInfo CreateModel()
        {
            return new ButtonFlatInfo();
        }
    }
}
