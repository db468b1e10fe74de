/*
 * User control that shows a bindable collection of log entries and handles two clicks: a templated
 * toggle button is flipped directly on preview mouse down, and an expand/collapse button flips
 * IsExpanded on the LogEntryViewModel it is bound to.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Controls;
using Obdenix.Designer.ViewModels.ManageBox;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    /// <summary>
    /// Interaktionslogik für LogListView.xaml
    /// </summary>
    public partial class LogListView : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(LogListView), new PropertyMetadata(default(IEnumerable)));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public LogListView()
        {
            InitializeComponent();
        }

        private void OnValriMexButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                // IsChecked is nullable, so true becomes false and false becomes true, but null
                // stays null.
                if (fe.TemplatedParent is ToggleButton tb)
                    tb.IsChecked = !tb.IsChecked;
            }

            // Marked handled even when no toggle was found, so the mouse-down routing stops here.
            e.Handled = true;
        }

        private void LogExpandCollapseButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Clicks whose data context is not a LogEntryViewModel are ignored.
            if (sender is FrameworkElement fe && fe.DataContext is LogEntryViewModel vm)
            {
                vm.IsExpanded = !vm.IsExpanded;
            }
        }
    }
}
