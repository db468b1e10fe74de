/*
 * Lists validation errors and warnings in separate tabs and reports through DialogResult whether
 * the caller may continue. The base messages constructor binds the grids and sets the tab counts.
 * It also decides the OK result: false if there are any errors (and Cancel is hidden), otherwise
 * true with the index-1 tab selected. The other two constructors run it first, then switch to an
 * information-only layout or add a protocol tab. InitializeForceSave rebinds the messages so that
 * OK continues even when there are errors. Each row's go-to button sends the main window to the
 * element the issue came from.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using ValidationResult = Obdenix.Designer.Core.ValidationResult;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for MessagesDialog.xaml
    /// </summary>
    public partial class MessagesDialog : ObdenixWindow
    {
        /// <summary>
        /// The value OK returns. It is true unless the messages constructor found errors, and
        /// InitializeForceSave sets it back to true.
        /// </summary>
        private bool _dialogResult;

        public MessagesDialog()
        {
            InitializeComponent();
        }

        public bool ShowProtocolTab
        {
            get => ProtocolTab.Visibility == Visibility.Visible;
            // Hiding uses Hidden rather than Collapsed, so the tab keeps its layout space.
            set => ProtocolTab.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        internal MessagesDialog(ValidationResultCollection messages) : this()
        {
            _dialogResult = true;
            if (messages != null)
            {
                ErrorsGrid.ItemsSource = messages.Errors;
                WarningsGrid.ItemsSource = messages.Warnings;

                ErrorsTab.Header = $"Errors ({messages.Errors.Count})";
                WarningsTab.Header = $"Warnings ({messages.Warnings.Count})";

                // For example, 2 errors and 3 warnings give the headers "Errors (2)" and "Warnings
                // (3)", hide Cancel, and make OK return false.
                if (messages.Errors.Count > 0)
                {
                    _dialogResult = false;
                    CancelButton.Visibility = Visibility.Collapsed;
                    return;
                }
                TabControl.SelectedIndex = 1;
                OkButton.Content = "Continue";
            }
        }

        internal MessagesDialog(ValidationResultCollection messages, bool onlyInfoView) : this(messages)
        {
            // Hides the errors tab, info label and Cancel, and relabels the warnings tab as
            // information.
            if (onlyInfoView)
            {
                InfoLabel.Visibility = ErrorsTab.Visibility = CancelButton.Visibility = Visibility.Collapsed;
                OkButton.Content = "OK";
                WarningsTab.Header = $"Information ({messages.Warnings.Count})";
            }
        }

        internal MessagesDialog(ValidationResultCollection messages, List<string> protocol) : this(messages)
        {
            if (protocol is not null)
            {
                ProtocolGrid.ItemsSource = protocol;
                ProtocolTab.Visibility = Visibility.Visible;
                InfoLabel.Visibility = Visibility.Collapsed;

                // With a protocol present and no warnings, the warnings tab is hidden so the
                // protocol is not next to an empty tab.
                if (messages.Warnings.Count == 0)
                    WarningsTab.Visibility = Visibility.Collapsed;
            }
        }

        internal void InitializeForceSave(ValidationResultCollection messages)
        {
            // Unlike the constructor, errors do not turn the OK result to false here, so Continue
            // proceeds anyway and Cancel stays visible to back out.
            _dialogResult = true;
            if (messages != null)
            {
                ErrorsGrid.ItemsSource = messages.Errors;
                WarningsGrid.ItemsSource = messages.Warnings;

                // A null collection makes the null-conditional comparison false, so the tab only
                // switches when errors are known to be empty and warnings are not.
                if (messages.Errors?.Count == 0 && messages.Warnings?.Count != 0)
                    TabControl.SelectedIndex = 1;

                ErrorsTab.Header = $"Errors ({messages.Errors.Count})";
                WarningsTab.Header = $"Warnings ({messages.Warnings.Count})";

                OkButton.Content = "Continue";
                CancelButton.Visibility = Visibility.Visible;
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = _dialogResult;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnGoToIssueClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                // The button sits in a grid row, so its DataContext is that row's validation
                // result.
                var message = button.DataContext as ValidationResult;
                if (message != null && message.Source != null)
                {
                    NavigateToElement(message.Source);
                }
            }
        }        

        private void NavigateToElement(object source)
        {
            // Controls and flows also close the dialog with a false result. Queries, data, scripts
            // and screens open their editor but leave the dialog open. Any other source type shows
            // an error naming that type.
            switch (source)
            {
                case QueryListElementInfo o:
                    MainWindow.Current.EditQuery(o);
                    break;
                case DataElementInfo data:
                    MainWindow.Current.EditData(data);
                    break;
                case ScriptInfo o:
                    MainWindow.Current.EditScript(o);
                    break;

                case ControlInfo control:
                    MainWindow.Current.SetDesignerSelectedControl(control);
                    DialogResult = false;
                    break;
                case ScreenInfo o:
                    MainWindow.Current.SetDesignerScreen(o);
                    break;
                case FlowInfo o:
                    MainWindow.Current.SetDesignerFlow(o);
                    DialogResult = false;
                    break;
                default:
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MessagesDialog_NavigationIsNotSupported"), source.GetType().Name);
                    break;
            }
        }
    }
}
