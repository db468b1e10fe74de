/*
 * Property editor for a table grid's column definition string. Both actions first resolve the
 * grid's Source binding to a list element. Opening the dialog needs that element and reports when
 * there is none; the dialog edits the current string and returns a new one. Resetting asks for
 * confirmation, then builds one column per list column, serializes them to JSON and writes the
 * result to the grid's Columns.
 */
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using System.Collections.ObjectModel;

namespace Obdenix.Designer.Controls
{
	/// <summary>
	/// Interaction logic for TableGridColumnsPropertyEditor.xaml
	/// </summary>
	public partial class TableGridColumnsPropertyEditor : StringPropertyEditor
	{
		#region Construction
		/// <summary>Default constructor.</summary>
		public TableGridColumnsPropertyEditor()
		{
			InitializeComponent();
		}
		#endregion

        #region Event handlers
        private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                ListElementInfo source = null;

                var tablegridObject = BoundedObject as TableGridInfo;
                if (tablegridObject != null && !tablegridObject.Source.IsNullOrEmpty())
                {
                    var src = BindingHelper.GetBindingInfo(tablegridObject.Source).Source as ListElementInfo;
                    if (src != null)
                    {
                        source = src as ListElementInfo;
                    }
                }

                // A grid with no Source, or one whose binding does not resolve to a list element,
                // gets a message and no dialog.
                if (source == null)
                {
                    MessageBoxHelper.Show(MainWindow.Current, ResourcesHelper.GetValue("_General_SelectTheDataSourceBeforeEditingTheColumns"));
                    return;
                }

            var dialog = new TableGridColumnsModelDialog(Value, source) { Owner = MainWindow.Current };
                if (dialog.ShowDialog() == true)
                {
                    Value = dialog.GetColumnString();
                }
            });
        }

        private void OnResetDialogButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                // Declining the confirmation leaves the columns unchanged.
                if (!MessageBoxHelper.Confirm(MainWindow.Current, ResourcesHelper.GetValue("TableGridColumnsPropertyEditor_DoYouReallyWantToResetTheColumns_")))
                {
                    return;
                }

                var tablegridObject = BoundedObject as TableGridInfo;
                ListElementInfo source = null;

                if (tablegridObject != null && !tablegridObject.Source.IsNullOrEmpty())
                {
                    var src = BindingHelper.GetBindingInfo(tablegridObject.Source).Source as ListElementInfo;
                    if (src != null)
                    {
                        source = src as ListElementInfo;
                    }
                }

                if (source == null)
                {
                    // Unlike opening the dialog, a missing source ends the reset with no message.
                    return;
                }

                ObservableCollection<TableGridColumn> columns = new ObservableCollection<TableGridColumn>();
                // Each list column maps to one grid column: its element name becomes the data
                // element, its name becomes the caption, and every width is '*'. For a list with
                // columns A and B, the result is a JSON array of two such columns.
                foreach (ListElementColumnInfo element in source.Columns)
                {
                    columns.Add(new TableGridColumn()
                    {
                        DataElementName = element.ElementName,
                        Caption = element.Name,
                        Width = "*"
                    });
                }

                // The JSON is assigned to the grid object directly instead of through Value.
                tablegridObject.Columns = JsonConvert.SerializeObject(columns);
            });
        }
        #endregion
    }
}
