/*
 * Shows a text string in bold white 16-point type on a black box, and resizes the box to fit
 * whatever text Update is given.
 */
using Obdenix.Controls.Helpers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace Obdenix.Designer.Controls
{
    internal class PositionBox : Grid
    {
        protected TextBlock Label { get; set; }

        public PositionBox()
        {
            Background = new SolidColorBrush(Colors.Black);
            Label = new TextBlock
            {
                Margin = new Thickness(3, 0, 0, 3),
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Colors.White)
            };
            Children.Add(Label);
        }

        /// <summary>
        /// Null becomes an empty string. The box is sized to the size TextSizeHelper.Calculate
        /// returns for the label's font, plus 16 in each direction. For example, text measuring
        /// 40x20 gives a 56x36 box.
        /// </summary>
        public void Update(string text)
        {
            Label.Text = text ?? string.Empty;
            var size = TextSizeHelper.Calculate(Label.Text, Label.FontFamily, Label.FontStyle, Label.FontWeight, Label.FontSize);
            Width = size.Width + 16;
            Height = size.Height + 16;
            Label.Width = size.Width;
            Label.Height = size.Height;
        }
    }
}
