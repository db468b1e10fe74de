using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Shows a message in the runtime page's notification bar: the bar fades in while it slides up
    /// from the bottom edge, and fades out after the options' close time or on <see cref="Hide"/>.
    /// </summary>
    internal class Notifier
    {
        private readonly Window _owner;
        private readonly FrameworkElement _panel;
        private readonly TextBlock _textBox;
        private readonly DispatcherTimer _closeTimer;
        private readonly TranslateTransform _offset = new();
        private NotifierOptions _options = NotifierOptions.ForMessages();

        public Notifier(Window owner, FrameworkElement panel, TextBlock textBox)
        {
            _owner = owner;
            _panel = panel;
            _textBox = textBox;
            _panel.RenderTransform = _offset;
            _closeTimer = new DispatcherTimer(DispatcherPriority.Normal, owner.Dispatcher);
            _closeTimer.Tick += (_, _) => Hide();
        }

        public void Show(string message, NotifierOptions options)
        {
            _owner.Dispatcher.Invoke(() =>
            {
                _options = options ?? NotifierOptions.ForMessages();
                _closeTimer.Stop();

                _textBox.Text = message ?? string.Empty;
                _textBox.Foreground = new SolidColorBrush(_options.TextForeground);
                _textBox.FontSize = _options.TextFontSize > 0 ? _options.TextFontSize : _textBox.FontSize;
                _textBox.FontStyle = _options.TextFontStyle;
                _textBox.FontWeight = _options.TextFontWeight;
                _textBox.TextAlignment = _options.TextAlignment;
                if (!string.IsNullOrWhiteSpace(_options.TextFontName))
                {
                    _textBox.FontFamily = new FontFamily(_options.TextFontName);
                }
                if (_panel is Panel panel)
                {
                    panel.Background = new SolidColorBrush(_options.PanelBackground);
                }

                _panel.Visibility = Visibility.Visible;
                _panel.UpdateLayout();
                _panel.BeginAnimation(UIElement.OpacityProperty,
                    new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(_options.FadeDurationInMilliseconds)));
                _offset.BeginAnimation(TranslateTransform.YProperty,
                    new DoubleAnimation(_panel.ActualHeight, 0, TimeSpan.FromMilliseconds(_options.MoveDurationInMilliseconds))
                    {
                        EasingFunction = _options.MoveEaseFunction?.EasingFunction
                    });

                if (_options.CloseAfterMilliseconds > 0)
                {
                    _closeTimer.Interval = TimeSpan.FromMilliseconds(_options.FadeDurationInMilliseconds + _options.CloseAfterMilliseconds);
                    _closeTimer.Start();
                }
            });
        }

        public void Hide()
        {
            _owner.Dispatcher.Invoke(() =>
            {
                _closeTimer.Stop();
                if (_panel.Visibility != Visibility.Visible)
                {
                    return;
                }

                var fadeOut = new DoubleAnimation(0, TimeSpan.FromMilliseconds(_options.FadeDurationInMilliseconds));
                fadeOut.Completed += (_, _) =>
                {
                    // A Show during the fade-out restarted the timer or the fade-in; keep the bar then.
                    if (!_closeTimer.IsEnabled && _panel.Opacity == 0)
                    {
                        _panel.Visibility = Visibility.Collapsed;
                    }
                };
                _panel.BeginAnimation(UIElement.OpacityProperty, fadeOut);
            });
        }
    }
}
