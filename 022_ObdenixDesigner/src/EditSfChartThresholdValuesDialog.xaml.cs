/*
 * Edits chart threshold values that are held as a string. The constructor parses the string into a
 * ThresholdValueDefinitionCollection, which is reached through the window's DataContext. Buttons
 * add, reorder and delete entries, and OK writes the collection back into Value for the caller.
 * CheckEmptyState must run after any change to the entry count so the empty-state element tracks
 * the list; reordering does not change the count and only refreshes the grid.
 */
namespace Obdenix.Designer
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Obdenix.Designer.Controls;

    public partial class EditSfChartThresholdValuesDialog : ObdenixWindow
    {
        /// <summary>
        /// Working list of definitions. It is turned back into a string only when OK is pressed, so
        /// after Cancel, Value is never assigned and stays null.
        /// </summary>
        public ThresholdValueDefinitionCollection Values { get; set; }
        
        public string Value { get; private set; }

        public EditSfChartThresholdValuesDialog(string value)
        {
            this.TryRun(() =>
            {
                InitializeComponent();
                DataContext = this;
                Values = ThresholdValueDefinitionCollection.FromStringRepresentation(value);
                this.CheckEmptyState();
            });
        }

        private void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.Values.Add(new ThresholdValueDefinition());
                this.CheckEmptyState();
            });
        }

        private void OnThresholdValuesMoveUpButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRun(() =>
            {
                // The move handlers find the row's definition through the button's Tag rather than
                // through the grid's selection.
                if (sender is Button button)
                {
                    if (button.Tag is ThresholdValueDefinition definition)
                    {
                        int index = this.Values.IndexOf(definition);
                        // Moving up removes the item and reinserts it one place earlier. With [A,
                        // B, C] and B at index 1, removal gives [A, C] and inserting at 0 gives
                        // [B, A, C]. The first item has no place to move.
                        if (index > 0)
                        {
                            this.Values.RemoveAt(index);
                            index--;
                            this.Values.Insert(index, definition);
                            this.ThresholdValuesGrid.Items.Refresh();
                        }
                    }
                }
            });
        }

        private void OnThresholdValuesMoveDownButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRun(() =>
            {
                if (sender is Button button)
                {
                    if (button.Tag is ThresholdValueDefinition definition)
                    {
                        int index = this.Values.IndexOf(definition);
                        // The last item cannot move further down. Any other item is reinserted one
                        // place later, so B in [A, B, C] ends up at index 2.
                        if (index < this.Values.Count - 1)
                        {
                            this.Values.RemoveAt(index);
                            index++;
                            this.Values.Insert(index, definition);
                            this.ThresholdValuesGrid.Items.Refresh();
                        }
                    }
                }
            });
        }

        private void OnThresholdValuesDeleteButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRun(() =>
            {
                if (sender is Button button)
                {
                    if (button.Tag is ThresholdValueDefinition definition)
                    {
                        this.Values.Remove(definition);
                        this.CheckEmptyState();
                    }
                }
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.Value = this.Values.ToStringRepresentation();
                this.DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        { 
            this.TryRun(() => this.DialogResult = false);
        }

        private void CheckEmptyState()
        {
            this.EmptyState.Visibility = this.Values.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
