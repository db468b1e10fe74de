using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// The dialog a <see cref="TaskRunner"/> shows while its work runs: a label, a sub-label, a bar fed by the
    /// runner's progress and a Cancel button that cancels the work's token.
    /// </summary>
    internal class TaskRunnerProgressDialog : ObdenixWindow
    {
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly TextBlock _label = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) };
        private readonly TextBlock _subLabel = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) };
        private readonly ProgressBar _progressBar = new ProgressBar { Height = 8, IsIndeterminate = true, Margin = new Thickness(0, 0, 0, 10) };

        public TaskRunnerProgressDialog(CancellationTokenSource cancellationTokenSource, TaskRunnerProgress progress)
        {
            _cancellationTokenSource = cancellationTokenSource;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SizeToContent = SizeToContent.Height;
            Width = 400;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;

            CancelButton = new Button
            {
                Content = ResourcesHelper.GetValue("_General_Cancel"),
                MinWidth = 80,
                HorizontalAlignment = HorizontalAlignment.Right,
                IsCancel = true,
                Visibility = cancellationTokenSource == null ? Visibility.Collapsed : Visibility.Visible
            };
            CancelButton.Click += OnCancelButtonClick;

            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(_label);
            panel.Children.Add(_subLabel);
            panel.Children.Add(_progressBar);
            panel.Children.Add(CancelButton);
            Content = panel;

            if (progress != null)
            {
                progress.Action = message => Dispatcher.InvokeAsync(() => SubLabel = message);
                progress.ProgressAction = value => Dispatcher.InvokeAsync(() => SetProgress(value));
                progress.HideAction = () => Dispatcher.InvokeAsync(Hide);
                progress.ShowAction = () => Dispatcher.InvokeAsync(Show);
            }
        }

        public Button CancelButton { get; }

        public string Label
        {
            get => _label.Text;
            set => _label.Text = value;
        }

        public string SubLabel
        {
            get => _subLabel.Text;
            set
            {
                _subLabel.Text = value;
                _subLabel.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// True once the user asked to cancel.
        /// </summary>
        public bool UserCanceled { get; private set; }

        /// <summary>
        /// True when the dialog is closed because the work is done rather than by the user.
        /// </summary>
        public bool UserFinished { get; set; }

        private void SetProgress(double? value)
        {
            _progressBar.IsIndeterminate = value == null;
            if (value != null)
            {
                _progressBar.Value = value.Value;
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            if (UserCanceled || _cancellationTokenSource == null)
            {
                return;
            }

            UserCanceled = true;
            CancelButton.IsEnabled = false;
            SubLabel = ResourcesHelper.GetValue("TaskRunnerProgressDialog_PleaseWaitWhileProcessWillBeCanceled_");
            _cancellationTokenSource.Cancel();
        }
    }
}
