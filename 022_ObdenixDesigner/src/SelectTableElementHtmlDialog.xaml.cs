/*
 * Lets the user pick one HTML table from a page and preview it as a grid before confirming.
 * OnLoaded asks WebpageDataHelper how many tables the stored HTML holds and lists them as "Table
 * 0", "Table 1" and so on. Changing the table or the header checkbox parses that table again into
 * a DataTable, which is shown in CentralGrid. OK records the chosen index as a string in
 * TableNumber, together with the header flag.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaktionslogik für SelectTableElementDialog.xaml
    /// </summary>
    public partial class SelectTableElementDialog
    {
        /// <summary>
        /// returns the table number
        /// </summary>
        internal string TableNumber { get; private set; }

        /// <summary>
        /// Whether the first row of the chosen table supplies the column names; set only when OK is
        /// clicked.
        /// </summary>
        internal bool FirstRowAsHeader { get; private set; }

        /// <summary>
        /// HTML
        /// </summary>
        private readonly string _html;

        /// <summary>
        /// Z-Konstruktor initialisiert die Klasse
        /// </summary>
        internal SelectTableElementDialog(string url, string html)
        {
            this._html = html;

            this.InitializeComponent();

            // A URL that holds script code or parameters is shown as a fixed label instead of its
            // raw text.
            this.UrlTextBox.Text = ScriptHelper.ContainsCodeOrParameter(url) ? "Code defined" : url;
        }

        #region Event Handlers

        /// <summary>
        /// loaded event
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                int numberOfTables = WebpageDataHelper.GetNumberOfTablesFromHtmlString(this._html);

                // Combo positions match the zero-based table indexes later passed to
                // GetTableFromHtmlString.
                for (int i = 0; i < numberOfTables; i++)
                {
                    this.TableNumberCombo.Items.Add("Table " + i);
                }

                this.TableNumberCombo.SelectedIndex = 0;
            });
        }

        /// <summary>
        /// Row header selection has changed.
        /// </summary>
        private void FirstRowChecked(object sender, RoutedEventArgs e)
        {
            this.ReloadSelection();
        }

        /// <summary>
        /// The selection has changed.
        /// </summary>
        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ReloadSelection();
        }

        /// <summary>
        /// reloads the selection.
        /// </summary>
        private void ReloadSelection()
        {
            this.TryRun(() =>
            {
                // Guards against having no selection, as when the page has no tables and the list
                // stays empty.
                if (this.TableNumberCombo.SelectedIndex < 0)
                {
                    return;
                }

                List<string> columns = new List<string>();
                List<List<string>> values = new List<List<string>>();

                // Parses the HTML again on each change, and the checkbox decides whether row one
                // becomes the column names. The result goes to GetDataTableFromRawData, and the
                // grid binds to that table's DefaultView.
                WebpageDataHelper.GetTableFromHtmlString(this._html, 
                    this.TableNumberCombo.SelectedIndex,
                    this.FirstRowHeader.IsChecked.Value,
                    0,
                    out columns,
                    out values);

                DataTable table = WebpageDataHelper.GetDataTableFromRawData(columns, values);

                this.CentralGrid.ItemsSource = table.DefaultView;

            });
        }

        /// <summary>
        /// ok button click
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Stored as the index in string form, e.g. "2" for the third entry, matching the
                // combo's zero-based positions; with nothing selected it would be "-1".
                this.TableNumber = this.TableNumberCombo.SelectedIndex.ToString();
                this.FirstRowAsHeader = this.FirstRowHeader.IsChecked.Value;

                this.DialogResult = true;
            });
        }

        /// <summary>
        /// cancel button click
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #endregion
    }
}
