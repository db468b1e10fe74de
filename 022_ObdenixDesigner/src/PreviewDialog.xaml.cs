/*
 * Read-only preview window that shows query results in a grid. One constructor takes a DataTable
 * and its query text, and the other takes an ElementInfoPreviewData bundle. The Loaded handler
 * picks its path by which of the two is set. Both constructors make the window its own DataContext
 * before the XAML loads, so bindings such as QueryText resolve against it. Errors while filling
 * the grid are shown as a message box.
 */
using System;
using System.ComponentModel;
using System.Data;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for PreviewDialog.xaml
    /// </summary>
    public partial class PreviewDialog : INotifyPropertyChanged
    {
        private string _queryText;

        public string QueryText
        {
            get { return _queryText; }
            set
            {
                // Unlike the guarded setters elsewhere, this raises PropertyChanged on every
                // assignment, even for an unchanged value.
                _queryText = value;
                OnPropertyChanged("QueryText");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private ElementInfoPreviewData _elementInfoPreviewData;

        /// <summary>
        /// Set only by the DataTable constructor; its null value is what sends OnLoaded to the
        /// preview-data branch.
        /// </summary>
        public DataTable Data { get; private set; }

        internal PreviewDialog(DataTable table, string queryText)
        {
            this.TryRun(() =>
            {
                // Set before InitializeComponent so bindings created while loading the XAML
                // already find this instance.
                DataContext = this;

                InitializeComponent();

                Data = table;
                QueryText = queryText;
            });
        }

        internal PreviewDialog(ElementInfoPreviewData elementInfoPreviewData)
        {
            this.TryRun(() =>
            {
                DataContext = this;

                InitializeComponent();

                _elementInfoPreviewData = elementInfoPreviewData;
            });
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Data != null)
                {
                    // Only the first 200 rows are shown. Rows are removed from the caller's own
                    // table, so the caller sees it shortened as well.
                    if (Data.Rows.Count > 200)
                    {
                        // Removing from the end keeps the lower indices valid: with 250 rows,
                        // indices 249 down to 200 go, leaving rows 0 to 199.
                        for (int i = Data.Rows.Count - 1; i >= 200; i--)
                        {
                            Data.Rows.RemoveAt(i);
                        }
                    }

                    QueryResult.ItemsSource = Data.AsDataView();
                }
                else if (_elementInfoPreviewData != null)
                {
                    if (_elementInfoPreviewData.HideQueryLabel)
                    {
                        QueryTextBox.Visibility = Visibility.Collapsed;
                        QueryLabel.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // The query text is copied only when the label is shown; otherwise
                        // QueryText stays null.
                        QueryText = _elementInfoPreviewData.QueryText;
                    }

                    // This table is bound whole, with no 200-row trimming.
                    QueryResult.ItemsSource = _elementInfoPreviewData.DataTable.AsDataView();
                }
            }
            catch (Exception ex)
            {
                // A failure only shows its message; the window stays open with whatever was bound
                // so far.
                MessageBoxHelper.ShowError(this, ex.Message);
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() => { DialogResult = true; });
        }


        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
