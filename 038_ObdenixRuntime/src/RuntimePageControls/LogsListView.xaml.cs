/*
 * A WPF control that exposes a bindable LogsCollection dependency property for the log entries it
 * shows, and copies one entry's message to the clipboard from that entry's context menu.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Runtime.RuntimePageControls.ViewModels;

namespace Obdenix.Runtime.RuntimePageControls
{
    public partial class LogsListView
    {
        public static readonly DependencyProperty LogsCollectionProperty =
            DependencyProperty.Register(nameof(LogsCollection), typeof(IEnumerable), typeof(LogsListView),
                new PropertyMetadata(null, OnLogsCollectionChanged));

        public LogsListView()
        {
            InitializeComponent();
        }

        public IEnumerable LogsCollection
        {
            get => (IEnumerable) GetValue(LogsCollectionProperty);
            set { SetValue(LogsCollectionProperty, value); }
        }

        private static void OnLogsCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            _ = (LogsListView) d;
        }

        private void OnLogEntryCopyClick(object sender, RoutedEventArgs e)
        {
            // The menu item inherits the row's DataContext; a sender that is not a MenuItem, or a
            // context that is not a LogEntryViewModel, copies nothing.
            var viewModel = (sender as MenuItem)?.DataContext as LogEntryViewModel;
            if (viewModel != null)
            {
                Clipboard.SetText(viewModel.Message);
            }
        }
    }
}
