using System.Windows;
using System.Windows.Media;

namespace Obdenix.Runtime
{
    /// <summary>
    /// How a notification bar looks and moves; scripts pass it to the runtime's notification call.
    /// </summary>
    internal class NotifierOptions
    {
        /// <summary>White text on a dark grey bar that closes after five seconds.</summary>
        public static NotifierOptions ForMessages() => new NotifierOptions();

        /// <summary>White text on a dark red bar that stays until it is hidden.</summary>
        public static NotifierOptions ForErrorMessages() => new NotifierOptions
        {
            PanelBackground = Color.FromArgb(0xCC, 0x8B, 0x00, 0x00),
            CloseAfterMilliseconds = 0
        };

        public Color TextForeground { get; set; } = Colors.White;

        public Color PanelBackground { get; set; } = Color.FromArgb(0xCC, 0x33, 0x33, 0x33);

        public double FadeDurationInMilliseconds { get; set; } = 300;

        public double MoveDurationInMilliseconds { get; set; } = 300;

        /// <summary>0 keeps the bar until it is hidden.</summary>
        public double CloseAfterMilliseconds { get; set; } = 5000;

        /// <summary>Null moves the bar in linearly.</summary>
        public EaseFunction MoveEaseFunction { get; set; }

        /// <summary>Null keeps the bar's font.</summary>
        public string TextFontName { get; set; }

        public double TextFontSize { get; set; } = 20;

        public FontStyle TextFontStyle { get; set; } = FontStyles.Normal;

        public FontWeight TextFontWeight { get; set; } = FontWeights.Normal;

        public TextAlignment TextAlignment { get; set; } = TextAlignment.Left;
    }
}
