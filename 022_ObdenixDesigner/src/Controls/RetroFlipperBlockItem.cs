namespace Obdenix.Designer.Controls
{
    using Obdenix.Controls.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Represents a designer control for a retro flipper item.
    /// </summary>
    [DebuggerDisplay("Text = {Text}")]
    internal class RetroFlipperBlockItem : FontBasedDesignerControl<ExtendedGrid, DataModels.RetroFlipperBlockInfo>, IResizeAction
    {
        /// <summary>
        /// Stores the Text property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(RetroFlipperBlockItem), new PropertyMetadata(OnTextChanged));

        /// <summary>
        /// Gets or sets the text to display.
        /// </summary>
        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Refreshes the flippers when the text value changes.
        /// </summary>
        /// <param name="d">The changed object.</param>
        /// <param name="e">The event parameters.</param>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as RetroFlipperBlockItem;
            if (item != null && item.Flippers != null)
            {
                item.UpdateFlippers();
            }
        }

        /// <summary>
        /// Gets or sets the flipper components.
        /// </summary>
        protected List<RetroFlipper> Flippers { get; set; }

        /// <summary>
        /// Initializes static members of the <see cref="RetroFlipperBlockItem" /> class.
        /// </summary>
        static RetroFlipperBlockItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RetroFlipperBlockItem), new FrameworkPropertyMetadata(typeof(RetroFlipperBlockItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RetroFlipperBlockItem" /> class.
        /// </summary>
        public RetroFlipperBlockItem()
            : this(new DataModels.RetroFlipperBlockInfo())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RetroFlipperBlockItem" /> class.
        /// </summary>
        /// <param name="model">The representing control information.</param>
        public RetroFlipperBlockItem(DataModels.RetroFlipperBlockInfo model)
            : base(model)
        {
        }

        /// <summary>
        /// Prepare the template of this control.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
        }

        /// <summary>
        /// Updates this control with the current model.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            this.UpdateTextOrBinding();
            this.UpdateStyle();
            this.UpdateFlippers();
        }

        /// <summary>
        /// Updates the data context of the visual control by the model change.
        /// </summary>
        /// <param name="propertyName">Property that was changed.</param>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            switch (propertyName)
            {
                case "Length":
                case "FlipRandomly":
                case "FlipSpeedStartValue":
                    this.UpdateFlippers();
                    break;

                case "Text":
                    this.UpdateTextOrBinding();
                    this.UpdateFlippers();
                    break;

                case "Font":
                    this.UpdateStyle();
                    break;
            }
        }

        /// <summary>
        /// Updates the bindings of the text block.
        /// </summary>
        protected void UpdateTextOrBinding()
        {
            var newText = this.Model.Text;

            // When some variable is defined we remove it
            if (BindingOperations.IsDataBound(this, TextProperty))
            {
                BindingOperations.ClearBinding(this, TextProperty);
            }

            if (newText != null)
            {
                var binding = this.ContainingDesigner.GetBinding(newText, false, true, null);
                if (binding != null)
                {
                    this.SetBinding(TextProperty, binding);
                    return;
                }
            }

            // This runs when the text is null or does not resolve to a binding, so it is used
            // literally.
            this.Text = newText;
        }

        /// <summary>
        /// Update the flipper, deletes them if not needed more and create new one if neccesary.
        /// </summary>
        protected virtual void UpdateFlippers()
        {
            // Length is clamped to 1..100, and anything below 1 falls back to 5 rather than 1. For
            // example, 0 gives 5 and 250 gives 100.
            var length = this.Model.Length < 1 ? 5 : this.Model.Length > 100 ? 100 : this.Model.Length;
            var text = this.FormatText(this.Text, length);
            var textStyle = this.GetFontStyle(this.Model.Font);
            var random = new Random();

            // The existing flippers are reused only when both the list and the grid children match
            // the clamped length. Otherwise the whole set is rebuilt, so a change in Length always
            // goes through the rebuild path.
            if (this.Flippers != null && this.Flippers.Count == length && this.BaseControl.Children.Count == length)
            {
                // We can use the existing flipper
                for (var i = 0; i < length; i++)
                {
                    var flipper = this.Flippers[i];
                    flipper.Text = text[i].ToString();
                    // Reused flippers get a fresh speed but keep their current text style. Font
                    // changes reach them through UpdateStyle and UpdateFont instead.
                    flipper.AnimationSpeed = this.GetAnimationSpeed(random);
                }

                return;
            }

            // We need to create new flipper
            this.Flippers = new List<RetroFlipper>();
            this.BaseControl.Children.Clear();

            // This builds one star column per flipper so they share the width equally. For
            // example, a length of 3 gives "*,*,*", and a length of 1 gives an empty string, which
            // leaves a single default column.
            this.BaseControl.Columns = length == 1 ? string.Empty : new string(',', length - 1).Replace(",", "*,") + "*";

            for (var i = 0; i < length; i++)
            {
                // FormatText padded or cut the text to exactly the clamped length, so text[i] is
                // always in range here.
                var flipper = this.CreateFlipper(text[i], i);
                this.Flippers.Add(flipper);

                flipper.AnimationSpeed = this.GetAnimationSpeed(random);
                flipper.SetTextStyle(textStyle);

                this.BaseControl.Children.Add(flipper);
            }
        }

        /// <summary>
        /// Updates the retro flipper after the thumb was info double clicked.
        /// </summary>
        /// <param name="thumb">Thumb information.</param>
        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            if (this.Flippers == null || this.Flippers.Count == 0)
            {
                return;
            }

            var setWidth = false;
            var setHeight = false;
            if (thumb == ResizeThumbs.TopLeft || thumb == ResizeThumbs.TopRight || thumb == ResizeThumbs.BottomLeft || thumb == ResizeThumbs.BottomRight)
            {
                setWidth = setHeight = true;
            }
            else if (thumb == ResizeThumbs.CenterLeft || thumb == ResizeThumbs.CenterRight)
            {
                setWidth = true;
            }
            else if (thumb == ResizeThumbs.TopCenter || thumb == ResizeThumbs.BottomCenter)
            {
                setHeight = true;
            }

            if (!(setWidth || setHeight))
            {
                return;
            }

            // The first flipper's TextBlock is used as the font reference for every flipper. This
            // assumes its Content is a TextBlock, otherwise the size calculation below fails.
            var textBlock = this.Flippers[0].Content as TextBlock;
            // "W" serves as a wide sample character to size each cell.
            var size = TextSizeHelper.Calculate("W", textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontSize);

            if (setWidth)
            {
                // The 5 matches the 5-unit margins set in CreateFlipper: one gap before each
                // flipper plus one trailing gap. For example, 4 flippers with a 10-wide "W" give
                // 25 + 4 * 12 = 73.
                var width = (this.Flippers.Count + 1) * 5;
                this.Model.Width = width + this.Flippers.Count * Math.Round(size.Width + (size.Width * 0.2));
            }

            if (setHeight)
            {
                // The 20% padding is taken from the glyph width, not its height, and one unit is
                // added. For example, a size of 10x14 gives 14 + 2 + 1 = 17.
                this.Model.Height = Math.Round(size.Height + (size.Width * 0.2)) + 1;
            }

            this.UpdateBounds();
        }

        /// <summary>
        /// Updates the style of the text block.
        /// </summary>
        protected void UpdateStyle()
        {
            this.RegisterControlWithFontChanges("Font", this.Model.Font, style =>
            {
                if (this.Flippers != null)
                {
                    foreach (var flipper in this.Flippers)
                    {
                        flipper.SetTextStyle(style);
                    }
                }
            });
        }

        /// <summary>
        /// Updates the font style of this control when an app-level style was updated.
        /// </summary>
        /// <param name="style">The style that was updated.</param>
        public override void UpdateFont(DataModels.StyleInfo style)
        {
            if (style.Name == this.Model.Font && this.Flippers != null)
            {
                var textStyle = this.GetFontStyle(this.Model.Font);
                foreach (var flipper in this.Flippers)
                {
                    flipper.SetTextStyle(textStyle);
                }
            }
        }

        /// <summary>
        /// Called when the item is unloaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event parameters.</param>
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // This unregisters before the base unload, while the model font is still readable.
            this.UnregisterControlWithFontChanges(this.Model.Font);
            base.OnUnloaded(sender, e);
        }

        /// <summary>
        /// Creates a new instance of the representing control information 'model'.
        /// </summary>
        /// <returns>The new instance of the freated model control information.</returns>
        public static DataModels.ControlInfo CreateModel()
        {
            return new DataModels.RetroFlipperBlockInfo();
        }


        #region Helpers

        /// <summary>
        /// Formats the text to the length.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="length">The length to format to.</param>
        /// <returns>The formated text.</returns>
        protected virtual string FormatText(string text, int length)
        {
            // PadRight never shortens the text, so only text longer than length reaches the
            // Substring. Null is treated as empty and becomes all spaces.
            string newText = (text ?? string.Empty).PadRight(length);

            if (newText.Length <= length)
            {
                return newText;
            }

            return newText.Substring(0, length);
        }

        /// <summary>
        /// Gets the animation speed.
        /// </summary>
        /// <param name="random">The random generator.</param>
        /// <returns>The animation speed random or set value.</returns>
        protected virtual double GetAnimationSpeed(Random random)
        {
            if (this.Model.FlipRandomly)
            {
                // Random speeds add 0.1 to 0.4 to the start value, since Next(1, 5) returns 1 to
                // 4, and they are not clamped. For example, a start of 0.5 gives 0.6 to 0.9.
                return this.Model.FlipSpeedStartValue + 0.1 * (random ?? new Random()).Next(1, 5);
            }

            // A fixed speed is clamped to 0.1..0.9.
            return Math.Min(Math.Max(0.1, this.Model.FlipSpeedStartValue), 0.9);
        }

        /// <summary>
        /// Creates a new rertro flipper.
        /// </summary>
        /// <param name="character">The character to display flipped.</param>
        /// <param name="index">The index in the total.</param>
        /// <returns>The new created retro flipper.</returns>
        protected virtual RetroFlipper CreateFlipper(char character, int index)
        {
            var result = new RetroFlipper { Text = character.ToString() };
            // Only the first flipper gets a left margin. The others get top, right and bottom
            // margins, so each gap between neighbours is 5 and never 10.
            result.Margin = index == 0 ? new Thickness(5) : new Thickness(0, 5, 5, 5);
            result.VerticalContentAlignment = VerticalAlignment.Center;
            result.HorizontalContentAlignment = HorizontalAlignment.Center;

            Grid.SetColumn(result, index);

            return result;
        }
        #endregion
    }
}
