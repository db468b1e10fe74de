/*
 * Edits a remove-duplicates step by choosing exactly one column from those inherited from the base
 * dialog. The class raises PropertyChanged itself, so setting SelectedColumn in code reaches the
 * list box's binding. On load, the list is filled and a column is preselected; on OK, the chosen
 * name is written to Model.ColumnName.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Obdenix.Designer
{
	internal partial class EditQueryAppliedStepRemoveDuplicatesDialog : AppliedStepDialog<QueryListElementAppliedStepRemoveDuplicatesInfo>, INotifyPropertyChanged
	{
		private ListElementColumnInfo _selectedColumn = null;

		public ListElementColumnInfo SelectedColumn { get => _selectedColumn; set { _selectedColumn = value; OnPropertyChanged(nameof(SelectedColumn)); } }

		public EditQueryAppliedStepRemoveDuplicatesDialog(QueryListElementAppliedStepRemoveDuplicatesInfo model, QueryListElementInfo query)
			: base(model, query)
		{
			InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				if (Columns == null || Columns.Count == 0)
				{
					ColumnsListBox.IsEnabled = false;
					OkButton.IsEnabled = false;
					CancelButton.Focus();

					return;
				}

				ColumnsListBox.ItemsSource = Columns;

				// With no stored name the first column is chosen; a stored name that matches no
				// column leaves SelectedColumn null, so OK shows an error until the user picks
				// one.
				if (Model.ColumnName.IsNullOrEmpty())
					SelectedColumn = Columns[0];
				else
					SelectedColumn = Columns.FirstOrDefault(c => c.Name == Model.ColumnName);
			});
		}

		private void OnOKButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				if (SelectedColumn == null)
				{
					MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_AtLeastOneColumnMustBeSelected_"));
					ColumnsListBox.Focus();

					return;
				}

				Model.ColumnName = SelectedColumn.Name;
				DialogResult = true;
			});
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				DialogResult = false;
			});
		}

		/// <summary>
		/// Raised by OnPropertyChanged, which the SelectedColumn setter calls on every assignment,
		/// even when the value is unchanged.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
