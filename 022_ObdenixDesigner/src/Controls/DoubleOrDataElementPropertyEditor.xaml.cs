/*
 * Edits a property whose text is either a plain number or a braced expression such as a data
 * binding. On load, a value wrapped in braces shows a text box with a delete button; any other
 * value shows a numeric up-down. Deleting resets the value to "0" and switches back to the
 * up-down. Closing the data-source popup with UpdateValues switches to the text box. Minimum is
 * forwarded to the up-down control.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaktionslogik für DoubleOrDataElementPropertyEditor.xaml
    /// </summary>
    public partial class DoubleOrDataElementPropertyEditor : StringPropertyEditor
    {
        /// <summary>
        /// Null by default, meaning no lower bound. Each change is copied to InputDoubleUpDown
        /// through OnMinimumChanged.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(double?), typeof(DoubleOrDataElementPropertyEditor),
                new PropertyMetadata(null, OnMinimumChanged));

        public double? Minimum
        {
            get { return (double?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DoubleOrDataElementPropertyEditor control)
            {
                control.InputDoubleUpDown.Minimum = (double?)e.NewValue;
            }
        }

        public DoubleOrDataElementPropertyEditor()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The mode is chosen once on load. For example, "{X}" shows the text box, while
            // "12.5", "{X" or null show the up-down.
            if (Value != null && Value.StartsWith("{") && Value.EndsWith("}"))
            {
                ShowInputTextBlock();
            }
            else
            {
                ShowInputDoubleUpDown();
            }
        }

        private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                // "0" is stored as text, and it is a value OnLoaded would also treat as numeric.
                Value = "0";
                ShowInputDoubleUpDown();
            });
        }

        private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The popup is opened for the bound control and the edited property name. Its
                // closed event decides whether to switch modes.
                DataSourceSelectorPopup.TogglePopup((ControlInfo)BoundedObject, EditorPropertyName);
            });
        }

        private void OnOpenDataSourceDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                MainWindow.OpenDataSourceDialogForBinding(Value);
            });
        }

        private void ShowInputDoubleUpDown()
        {
            // Numeric mode hides the delete and open-data-source buttons, since neither applies to
            // a plain number.
            DeleteButton.Visibility = Visibility.Hidden;
            OpenDataSourceDialogButton.Visibility = Visibility.Hidden;
            InputDoubleUpDown.Visibility = Visibility.Visible;
            InputTextBox.Visibility = Visibility.Hidden;
        }

        private void ShowInputTextBlock()
        {
            DeleteButton.Visibility = Visibility.Visible;
            // The open-data-source button appears only when the braced text parses as a designer
            // binding.
            OpenDataSourceDialogButton.Visibility = DesignerBinding.TryParse(Value, out var _) ? Visibility.Visible : Visibility.Hidden;
            InputDoubleUpDown.Visibility = Visibility.Hidden;
            InputTextBox.Visibility = Visibility.Visible;
        }

        private void DataSourceSelectorPopup_DataSourceSelectorPopupClosed(object sender, Controls.DataSourceSelectorPopupClosedEventArgs e)
        {
            // If the popup closed without UpdateValues, the current mode is left as it is.
            if (e.UpdateValues)
            {
                ShowInputTextBlock();
            }
        }
    }
}
