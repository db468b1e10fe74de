/*
 * Edits a remove-columns step by letting the user check any number of the available columns. On
 * load, a ColumnBinding row is built for each column inherited from the base dialog, and the rows
 * named in the model's comma-separated ColumnNames are pre-checked. On OK, the checked names are
 * written back in the same comma-separated form. Columns and Model come from AppliedStepDialog,
 * and the select and deselect buttons act on the rows built at load.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
	internal partial class EditQueryAppliedStepRemoveColumnsDialog : AppliedStepDialog<QueryListElementAppliedStepRemoveColumnsInfo>
	{
		[DebuggerDisplay("{Name}")]
		public class ColumnBinding : ViewModelBase
		{
			/// <summary>
			/// Row state for one column in the list box; both setters go through SetProperty from
			/// ViewModelBase.
			/// </summary>
			private bool _isSelected = false;
			private string _name = null;
			
			public bool IsSelected { get => _isSelected; set => SetProperty(value, ref _isSelected); }
			public string Name { get => _name; set => SetProperty(value, ref _name); }
		}

		public ObservableCollection<ColumnBinding> ColumnBindings { get; set; }

		public EditQueryAppliedStepRemoveColumnsDialog(QueryListElementAppliedStepRemoveColumnsInfo model, QueryListElementInfo query)
			: base(model, query)
		{
			InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// With no columns there is nothing to choose, so the list and OK are disabled and
				// Cancel is focused as the only way out; ColumnBindings is not created in this
				// case.
				if (Columns == null || Columns.Count == 0)
				{
					ColumnsListBox.IsEnabled = false;
					OkButton.IsEnabled = false;
					CancelButton.Focus();

					return;
				}

				ColumnBindings = new ObservableCollection<ColumnBinding>();

				foreach (var column in Columns)
					ColumnBindings.Add(new ColumnBinding() { Name = column.Name });

				// Stored names are matched exactly, case included, and names not among the current
				// columns are skipped; for example, "A,,Z" with columns A and B checks only A,
				// because the empty entry is dropped and Z has no row.
				if (!Model.ColumnNames.IsNullOrEmpty())
				{
					var columns = Model.ColumnNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

					foreach (var column in columns)
					{
						var columnBinding = ColumnBindings.FirstOrDefault(c => c.Name == column);

						if (columnBinding != null)
							columnBinding.IsSelected = true;
					}
				}

				// The source is assigned only after pre-selection, so the list first appears with
				// the stored choice already checked.
				ColumnsListBox.ItemsSource = ColumnBindings;
				ColumnsListBox.Focus();
			});
		}

		private void OnSelectAllButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// Every row is flagged, then the same collection is reassigned as the source and
				// focus goes back to the list.
				ColumnBindings.ToList().ForEach(c => c.IsSelected = true);
				ColumnsListBox.ItemsSource = ColumnBindings;
				ColumnsListBox.Focus();
			});
		}

		private void OnDeselectAllButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				ColumnBindings.ToList().ForEach(c => c.IsSelected = false);
				ColumnsListBox.ItemsSource = ColumnBindings;
				ColumnsListBox.Focus();
			});
		}
	
		private void OnOKButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// An empty selection is refused with an error, and the dialog stays open.
				if (!ColumnBindings.Any(c => c.IsSelected))
				{
					MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_AtLeastOneColumnMustBeSelected_"));
					ColumnsListBox.Focus();

					return;
				}

				var selectedColumns = ColumnBindings.Where(c => c.IsSelected).ToArray();

				// Names follow list order, not the order the user checked them, and are joined
				// with a plain comma and no spaces, which is the format OnLoaded splits again.
				Model.ColumnNames = string.Join(",", selectedColumns.ForEach(c => c.Name));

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
	}
}
