/*
 * Shows Text as a fixed-width row of RetroFlipper controls, one character per flipper, laid out in
 * equal columns of the ExtendedGrid base control. Changes to Length, Text and Font are acted on
 * only once the template is applied, and each one ends in UpdateFlippers. UpdateFlippers pads or
 * cuts the text to Length, then either reuses the existing flippers when their count still matches
 * or rebuilds the grid and the list from scratch. It then starts a flip on every flipper.
 * FlipRandomly and FlipSpeedStartValue have no change callback, so they only shape the speeds
 * chosen on the next update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixRetroFlipperBlock : ObdenixFontBasedControl<ExtendedGrid>
    {
        /// <summary>
        /// Identifies the <see cref="Length"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register(
            nameof(Length),
            typeof(int), typeof(ObdenixRetroFlipperBlock), new PropertyMetadata(5, OnLengthPropertyChanged));
        
        public int Length
        {
            get => (int)GetValue(LengthProperty);
            set => SetValue(LengthProperty, value);
        }

        private static void OnLengthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixRetroFlipperBlock)d).OnLengthChanged((int)e.OldValue, (int)e.NewValue);
        }

        /// <summary>
        /// Before the template is applied the change is only stored; InitializeTemplate later reads
        /// the current Length, Text and Font, so nothing is lost.
        /// </summary>
        protected virtual void OnLengthChanged(int oldValue, int newValue)
        {
            if (TemplateApplied)
            {
                UpdateLength(newValue);
            }
        }

        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text),
            typeof(string), typeof(ObdenixRetroFlipperBlock), 
            new PropertyMetadata(null, OnTextPropertyChanged));
        
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixRetroFlipperBlock)d).OnTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateText(newValue);
            }
        }

        /// <summary>
        /// Identifies the <see cref="Font"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FontProperty = DependencyProperty.Register(
            nameof(Font),
            typeof(string), typeof(ObdenixRetroFlipperBlock), 
            new PropertyMetadata("default", OnFontPropertyChanged));

        public string Font
        {
            get => (string)GetValue(FontProperty);
            set => SetValue(FontProperty, value);
        }

        private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixRetroFlipperBlock)d).OnFontChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnFontChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateFont(newValue);
            }
        }

        /// <summary>
        /// Identifies the <see cref="FlipRandomly"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FlipRandomlyProperty = DependencyProperty.Register(
            nameof(FlipRandomly),
            typeof(bool), typeof(ObdenixRetroFlipperBlock),
            new PropertyMetadata(false));

        public bool FlipRandomly
        {
            get => (bool)GetValue(FlipRandomlyProperty);
            set => SetValue(FlipRandomlyProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="FlipSpeedStartValue"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FlipSpeedStartValueProperty = DependencyProperty.Register(
            nameof(FlipSpeedStartValue),
            typeof(double), typeof(ObdenixRetroFlipperBlock),
            new PropertyMetadata(1.0));

        /// <summary>
        /// Speed of startvalue 0 = slow to 1 = fast
        /// </summary>
        public double FlipSpeedStartValue
        {
            get => (double)GetValue(FlipSpeedStartValueProperty);
            set => SetValue(FlipSpeedStartValueProperty, value);
        }

        /// <summary>
        /// Kept parallel to BaseControl.Children: entry i is the flipper placed in grid column i.
        /// </summary>
        protected List<RetroFlipper> Flippers { get; set; }

        /// <inheritdoc/>
        public ObdenixRetroFlipperBlock ()
        {
            DefaultStyleKey = typeof(ObdenixRetroFlipperBlock);
            ClipToBounds = false;
        }

        /// <inheritdoc/>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            
            UpdateLength(Length);
            UpdateText(Text);
            UpdateFont(Font);
            // Builds the row from the current property values once the template is ready.
            UpdateFlippers(Text, Length);
        }

        /// <inheritdoc/>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
        }

        /// <summary>
        /// An out-of-range value is corrected by writing Length back, which fires OnLengthChanged
        /// again with the corrected value. That second pass builds the flippers, not this one. For
        /// example, 0 becomes 5 (not 1), and 250 becomes 100.
        /// </summary>
        protected virtual void UpdateLength(int length)
        {
            if (length < 1)
            {
                Length = 5;
            }
            else if (length > 100)
            {
                Length = 100;
            }
            else if (TemplateApplied)
            {
                UpdateFlippers(Text, length);
            }
        }

        protected virtual void UpdateText(string text)
        {
            if (TemplateApplied)
            {
                UpdateFlippers(text, Length);
            }
        }

        /// <summary>
        /// The argument is not used; the font reaches the flippers through the Font property, which
        /// UpdateFlippers applies to each character box.
        /// </summary>
        protected virtual void UpdateFont(string font)
        {
            if (TemplateApplied)
            {
                UpdateFlippers(Text, Length);
            }
        }

        protected virtual void UpdateFlippers(string text, int length)
        {
            // Pads or cuts the text to exactly length characters, so text[i] below stays in range
            // for every column.
            text = FormatText(text, length);

            // A single generator serves the whole pass, so the random speeds differ between
            // flippers.
            var rnd = new Random();
            
            // Reuse needs both the list and the grid children to match the requested length; any
            // mismatch falls through to a full rebuild.
            if (Flippers != null && Flippers.Count == length && BaseControl.Children.Count == length)
            {
                for (var i = 0; i < length; i++)
                {
                    var flipper = Flippers[i];
                    flipper.AnimationSpeed = GetAnimationSpeed(rnd);
                    flipper.Text = text[i].ToString();
                    // The style is applied again on every update, which is how a Font change
                    // reaches flippers that are reused.
                    UpdateStyleForControl(flipper.GetCharacterBox(), Font);
                }
            }
            else
            {
                Flippers = new List<RetroFlipper>();
                BaseControl.Children.Clear();
                // Builds one star entry per column, with commas between them. For length 3, ",,"
                // becomes "*,*," and then "*,*,*". For length 1 the string stays empty.
                BaseControl.Columns = length == 1 ? string.Empty : new string(',', length - 1).Replace(",", "*,") + "*";

                for (var i = 0; i < length; i++)
                {
                    var flipper = CreateFlipper(text[i], i);
                    Flippers.Add(flipper);
                    flipper.AnimationSpeed = GetAnimationSpeed(rnd);
                    BaseControl.Children.Add(flipper);
                    // The template is applied right after the flipper joins the grid and before
                    // its character box is fetched for styling.
                    flipper.ApplyTemplate();
                    UpdateStyleForControl(flipper.GetCharacterBox(), Font);
                }
            }

            // Every flipper is flipped, including those whose character did not change.
            for (var i = 0; i < length; i++)
            {
                Flippers[i].Flip();
            }
        }

        protected virtual string FormatText(string text, int length)
        {
            // Null text is treated as empty. For example, "AB" with length 4 gives "AB  ", and
            // "HELLO WORLD" with length 5 gives "HELLO".
            var formatted = (text ?? string.Empty).PadRight(length);
            return formatted.Length <= length ? formatted : formatted.Substring(0, length);
        }

        protected virtual double GetAnimationSpeed(Random random)
        {
            // In random mode, FlipSpeedStartValue is sorted into five bands. Lower values map to
            // larger base numbers, from 4.5 down to 0.5, and a random 0 to 4 is then added. A
            // value of 0.3, for example, gives 3 plus up to 4, so a result from 3 to just under 7.
            // The default 1.0 gives 0.5 to just under 4.5.
            if (FlipRandomly)
            {
                var basespeed = FlipSpeedStartValue;

                if (basespeed <= 0.2)
                {
                    basespeed = 4.5;
                }
                else if (basespeed <= 0.4)
                {
                    basespeed = 3;
                }
                else if (basespeed <= 0.6)
                {
                    basespeed = 2;
                }
                else if (basespeed <= 0.8)
                {
                    basespeed = 1;
                }
                else
                {
                    basespeed = 0.5;
                }

                basespeed += 4.0 * (random ?? new Random()).NextDouble();
                return basespeed;
            }
            else
            {
                // Without random mode, the value is clamped to the range 1 to 4, so any value up
                // to 1 returns 1.
                return Math.Min(Math.Max(1, FlipSpeedStartValue), 4);
            }
        }

        protected virtual RetroFlipper CreateFlipper(char character, int index)
        {
            var flipper = new RetroFlipper
            {
                Text = character.ToString(),
                Margin = index == 0 ? new Thickness(5) : new Thickness(0, 5, 5, 5),
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            Grid.SetColumn(flipper, index);
            return flipper;
        }
    }
}
