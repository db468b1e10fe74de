/*
 * Edits a rename-column step. The base dialog's helpers fill and validate the source-column combo
 * box, and this class handles only the new name. OK applies the checks in order: a valid column
 * choice, a non-empty name, a valid name, and no clash with an existing column. It stops at the
 * first failure, refocuses, and stores the name only when every check passes.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
	internal partial class EditQueryAppliedStepRenameColumnDialog : AppliedStepDialog<QueryListElementAppliedStepRenameColumnInfo>
	{
		public EditQueryAppliedStepRenameColumnDialog(QueryListElementAppliedStepRenameColumnInfo model, QueryListElementInfo query)
			: base(model, query)
		{
			InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				InitializeColumnsComboBox(ColumnsComboBox, OkButton, CancelButton);
				NewColumnNameTextBox.Text = Model.NewColumnName;
				NewColumnNameTextBox.Focus();
			});
		}

		private void OnOKButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				if (!TryValidateColumnsComboBox(ColumnsComboBox))
					return;

				var newColumnName = NewColumnNameTextBox.Text;

				if (newColumnName.IsNullOrEmpty())
				{
					MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepRenameColumnDialog_NewColumnNameIsMissing_"));
					NewColumnNameTextBox.Focus();

					return;
				}

				if (!newColumnName.IsValidName())
				{
					MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
					NewColumnNameTextBox.Focus();

					return;
				}

				// The comparison ignores case and includes the column being renamed, so renaming
				// "Price" to "price" is rejected.
				if (Columns.Any(c => c.Name.Equals(newColumnName, System.StringComparison.OrdinalIgnoreCase)))
				{
					MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepRenameColumnDialog_NewColumnNameAlreadyExistsInCurrentList_"));
					NewColumnNameTextBox.Focus();

					return;
				}

				Model.NewColumnName = newColumnName;
				DialogResult = true;
			});
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() => DialogResult = false);
		}
	}
}
