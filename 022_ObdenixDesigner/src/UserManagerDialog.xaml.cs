/*
 * Runs a WPF dialog that edits a device's users and roles through ManageUsersViewModel, showing
 * permissions as a matrix with one row per Functions entry and one checkbox column per role.
 * RefreshRolesDataTable rebuilds that matrix as a DataTable from ViewModel.Roles and then calls
 * Refresh, which rebinds the Syncfusion grid. Checkbox edits are written back to the matching Role
 * property by reflection, and linked read/write permissions trigger a rebuild that restores the
 * saved horizontal scroll position. Saving validates users and roles, then pushes both lists to
 * this device or to every stored device in its group, collecting per-device errors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using GridLengthUnitType = Syncfusion.UI.Xaml.Grid.GridLengthUnitType;

namespace Obdenix.Designer
{
	/// <summary>
	/// Interaction logic for UserManagerDialog.xaml
	/// </summary>
	internal partial class UserManagerDialog : Window
	{
		/// <summary>
		/// Assigned in the constructor to the most recently created dialog; nothing shown here
		/// clears it.
		/// </summary>
		public static UserManagerDialog Current { get; private set; }

		private ManageUsersViewModel ViewModel => (ManageUsersViewModel)DataContext;

		/// <summary>
		/// Difference between a grid column index and the DataTable column index. With the row
		/// header shown, the grid counts the header as column 0, so the first role (table column 1)
		/// sits at grid column 2 and 2 - 1 = 1.
		/// </summary>
		private int _columnsIndexOffset = 0;

		/// <summary>
		/// Number of grid columns up to which columns are star-sized; ResetColumnsSize doubles it
		/// when the window is maximized.
		/// </summary>
		private readonly int _columnsNumberForStretch = 6;

		/// <summary>
		/// Rebuilt on every access. Entry order sets the row order of the permission table and the
		/// row-to-key mapping in UserRolesGrid_CurrentCellValueChanged, and each key is looked up
		/// by name as a Role property.
		/// </summary>
		private Dictionary<string, string> Functions => new Dictionary<string, string>
		{
			{ "CanManageLogs", ResourcesHelper.GetValue("_General_ManageLogs") },
			{ "CanManageVisualizations", ResourcesHelper.GetValue("_General_ManageVisualizations") },
			{ "CanReadData", ResourcesHelper.GetValue("_General_ReadData") },
			{ "CanWriteData", ResourcesHelper.GetValue("_General_WriteData") },
			{ "CanSetProperties", ResourcesHelper.GetValue("_General_SetProperties") },
			{ "CanSetResources", ResourcesHelper.GetValue("_General_SetResources") },
			{ "CanTakeScreenshot", ResourcesHelper.GetValue("_General_TakeScreenshot") },
			{ "CanSetSystemSettings", ResourcesHelper.GetValue("_General_SystemSettings") },
		};

		internal UserManagerDialog(ObdenixDevice device, IList<User> users, IList<Role> roles)
		{
			Current = this;
			InitializeComponent();
			// The ViewModel property casts DataContext, so DataContext must be assigned before any
			// handler is attached or the table is built.
			DataContext = new ManageUsersViewModel(device, users, roles);
			ViewModel.AddUserExecuted += OnAddUserExecuted;
			ViewModel.EditUserExecuted += OnEdituserExecuted;
			ViewModel.DeleteUserExecuted += OnDeleteUserExecuted;
			ViewModel.AddRoleExecuted += OnAddRoleExecuted;
			ViewModel.SaveExecuted += OnSaveExecuted;

			RefreshRolesDataTable();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// The handlers are attached before Refresh so the columns created when the grid is
				// rebound get their headers and editability from
				// UserRolesGrid_AutoGeneratingColumn.
				UserRolesGrid.AutoGeneratingColumn += UserRolesGrid_AutoGeneratingColumn;
				UserRolesGrid.CurrentCellValueChanged += UserRolesGrid_CurrentCellValueChanged;

				Refresh();
			});
		}

		private void UserRolesGrid_CurrentCellValueChanged(object sender, CurrentCellValueChangedEventArgs e)
		{
			var roleName = e.Column.HeaderText;
			// The header holds the role name, taken from the DataColumn caption, and is matched to
			// a role ignoring case.
			var selectedRole = ViewModel.Roles.FirstOrDefault(p => p.Name.Equals(roleName, StringComparison.OrdinalIgnoreCase));

			var selectedRowIndex = e.RowColumnIndex.RowIndex - 1; //Row header has index 0
			// Example: grid row 1 maps to index 0, which is "CanManageLogs"; row 8 maps to
			// "CanSetSystemSettings".
			var selectedFunctionKey = Functions.Keys.ElementAt(selectedRowIndex);
			var dataRow = e.Record as DataRowView;
			// Reads the new value from the underlying DataRow. The grid column index is translated
			// to the table index with _columnsIndexOffset.
			var value = (bool)dataRow.Row[e.RowColumnIndex.ColumnIndex - _columnsIndexOffset];

			// Copies the checkbox value onto the Role property whose name equals the function key.
			selectedRole.GetType().GetProperty(selectedFunctionKey).SetValue(selectedRole, value);

			if (value)
			{
				if (selectedFunctionKey == "CanTakeScreenshot")
				{
					// After CanTakeScreenshot is checked, the editing element of the current cell
					// is disabled.
					UserRolesGrid.SelectionController.CurrentCellManager.CurrentCell.Element.IsEnabled = false;
				}
			}

			//Write operations require read operations, refresh permission table after un-/checking read or write permission
			if (value && selectedFunctionKey == "CanWriteData")
			{
				// Rebuilding the table makes the forced read value appear in its row. The
				// horizontal position saved by UserRolesGrid_ScrollChanged is then restored.
				selectedRole.CanReadData = true;
				RefreshRolesDataTable();
				_scrollViewer?.ScrollToHorizontalOffset(_horizontalOffset);
			}
			if (!value && selectedFunctionKey == "CanReadData")
			{
				// Mirror case: clearing read also clears write, then the table is rebuilt and the
				// scroll position restored.
				selectedRole.CanWriteData = false;
				RefreshRolesDataTable();
				_scrollViewer?.ScrollToHorizontalOffset(_horizontalOffset);
			}
		}

		private void RefreshRolesDataTable()
		{
			// The table is rebuilt from scratch from ViewModel.Roles each time, so role objects,
			// not the grid, are the source of truth.
			var table = new DataTable();
			//First column stores human readable name of permission
			var nameColumn = new DataColumn("Name", typeof(string));
			table.Columns.Add(nameColumn);

			//For each role add a column that stores the permission value
			foreach (var role in ViewModel.Roles)
			{
				// Role names become column names, so each name must be distinct within the table.
				var column = new DataColumn(role.Name, typeof(bool));
				table.Columns.Add(column);
			}

			//For each permission add a row in the table that stores the permission itself and the corresponding permission values
			foreach (var f in Functions)
			{
				var row = table.NewRow();
				// Column 0 holds the localized permission label shown to the user.
				row[0] = f.Value;

				// Each role cell is filled by reading the same-named Role property by reflection.
				foreach (var role in ViewModel.Roles)
					row[role.Name] = role.GetType().GetProperty(f.Key).GetValue(role);

				table.Rows.Add(row);
			}

			// The offset is raised to 1 once the grid already has a source, and Refresh also raises
			// it whenever it turns the row header on, since grid column indexes then shift by
			// one.
			if (UserRolesGrid.ItemsSource != null && _columnsIndexOffset == 0)
			{
				_columnsIndexOffset = 1;
				UserRolesGrid.Tag = 1;
			}

			// Refresh binds ViewModel.RolesDataTable, so the new table must be stored first.
			ViewModel.RolesDataTable = table;
			Refresh();
		}

		private void Refresh()
		{
			//Reassign itemssource to reflect changes in sourceobject
			UserRolesGrid.ItemsSource = null;
			UserRolesGrid.ItemsSource = ViewModel.RolesDataTable;

			// The row header is shown only once columns exist. Nothing shown here lowers the
			// offset back to 0.
			UserRolesGrid.ShowRowHeader = UserRolesGrid.Columns.Count > 0;
			if (UserRolesGrid.ShowRowHeader)
			{
				_columnsIndexOffset = 1;
				UserRolesGrid.Tag = 1;
			}

			//Set csize type
			ResetColumnsSize();
		}

		private void UserRolesGrid_AutoGeneratingColumn(object sender, AutoGeneratingColumnArgs e)
		{
			e.Column.HeaderText = ViewModel.RolesDataTable.Columns[e.Column.HeaderText].Caption;

			// Boolean role columns become editable two-state checkboxes. The Name column stays
			// read-only.
			if (e.Column is GridCheckBoxColumn)
			{
				e.Column.AllowEditing = true;
				e.Column.IsReadOnly = false;
				((GridCheckBoxColumn)e.Column).IsThreeState = false;
				return;
			}

			e.Column.AllowEditing = false;
			e.Column.IsReadOnly = true;
		}

		/// <summary>
		/// Passed to GeneralTextInputDialog as its validator. It rejects a blank name, a name
		/// already used by a grid column, then names with characters DataSourceHelper refuses.
		/// </summary>
		private bool ValidateColumnName(string columnName)
		{
			if (string.IsNullOrWhiteSpace(columnName))
			{
				MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_PleaseProvideARoleName_"));
				return false;
			}

			if (UserRolesGrid.Columns[columnName] != null)
			{
				MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ThisRoleNameIsAlreadyInUse") + columnName, ResourcesHelper.GetValue("_General_InvalidName_"));
				return false;
			}

			if (!ValidateColumnNameCharacters(columnName))
				return false;

			return true;
		}

		private bool ValidateColumnNameCharacters(string columnName)
		{
			if (!DataSourceHelper.IsValidColumnName(columnName))
			{
				// Lists the forbidden characters separated by " , " for the message.
				var forbiddenChars = string.Join(" , ", "./\\[]%- '".ToArray());
				MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_PleaseAvoidSpecialCharacters_0_"), forbiddenChars);
				return false;
			}
			return true;
		}

		private void RenameColumnButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// The rename button's DataContext carries the caption of the column it belongs to.
				var columnToBeRenamed = ViewModel.RolesDataTable.Columns.Cast<DataColumn>()
					.FirstOrDefault(x => x.Caption == (sender as Button).DataContext);

				if (columnToBeRenamed is null)
					return;

				var inputDialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_RenameRoleDialog"), columnToBeRenamed.ColumnName, ResourcesHelper.GetValue("_General_RoleName"), ValidateColumnName)
				{
					Owner = this
				};

				if (inputDialog.ShowDialog() == true)
				{
					// The role is looked up before the column is renamed, because the caption
					// follows the column name and would no longer match the old role name.
					var selectedRole = ViewModel.Roles.FirstOrDefault(p => p.Name.Equals(columnToBeRenamed.Caption, StringComparison.OrdinalIgnoreCase));
					// The column and the role are renamed in place, so Refresh is enough and the
					// table is not rebuilt.
					columnToBeRenamed.ColumnName = inputDialog.NewValue;
					selectedRole.Name = inputDialog.NewValue;
					Refresh();
				}
			});
		}

		private void RemoveColumnButtonClick(object sender, RoutedEventArgs e)
		{
			// Asks for confirmation before anything is looked up or removed.
			if (!MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_AreYouSureYouWantToDeleteThisRole_"), MessageBoxButton.YesNo))
				return;

			var column = ViewModel.RolesDataTable.Columns.Cast<DataColumn>()
					.FirstOrDefault(x => x.Caption == (sender as Button).DataContext);

			if (column is null)
				return;

			var selectedRole = ViewModel.Roles.FirstOrDefault(p => p.Name.Equals(column.Caption, StringComparison.OrdinalIgnoreCase));

			// A role still referenced by any user's RoleID, compared ignoring case, cannot be
			// removed.
			if (ViewModel.Users.Any(u=> u.RoleID.Equals(selectedRole.ID, StringComparison.InvariantCultureIgnoreCase)))
			{
				MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_Can_tDeleteThisRole_ItIsStillAssignedToSomeUsers_"));
				return;
			}

			ViewModel.Roles.Remove(selectedRole);
			RefreshRolesDataTable();
		}

		private void ResetColumnsSize()
		{
			// Example: Name plus six roles is 7 columns. That exceeds 6 in a normal window, so
			// sizing is None; the maximized limit is 12, so sizing is Star.
			var columnPerWindow = 1;
			if (WindowState == WindowState.Maximized) columnPerWindow = 2;
			var type = UserRolesGrid.Columns.Count <= _columnsNumberForStretch * columnPerWindow ? GridLengthUnitType.Star : GridLengthUnitType.None;

			UserRolesGrid.ColumnSizer = type;

			// The sizer is refreshed only while the grid is visible.
			if (UserRolesGrid.IsVisible)
				UserRolesGrid.GridColumnSizer.Refresh();
		}

		public bool CanEditUser(object o)
		{
			return UsersGrid.SelectedItem != null;
		}

		private void WindowStateChanged(object sender, System.EventArgs e)
		{
			ResetColumnsSize();
		}

		private async void OnSaveExecuted(object sender, EventArgs e)
		{
			// Each check stops the save and leaves the dialog open.
			if (ViewModel.Users.Any(u => u.RoleID.IsNullOrEmpty()))
			{
				MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_SomeUsersDon_tHaveARoleAssigned"));
				return;
			}

			// Role names that differ only in case count as duplicates.
			if (ViewModel.Roles.GroupBy(r => r.Name, StringComparer.OrdinalIgnoreCase).Any(g => g.Count() > 1))
			{
				MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_SomeRolesHaveDuplicateNames"));
				return;
			}

			if (ViewModel.Roles.Any(r => r.Name.IsNullOrEmpty()))
			{
				MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_SomeRolesDon_tHaveANameDefined"));
				return;
			}

			List<string> errors = new List<string>();
			var result = await TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("_General_Saving_"),
				async (progress, ct) =>
				{
					// When replicating, every stored device whose Group equals this device's group
					// is updated.
					if (ReplicateCheckBox.IsChecked ?? false)
					{
						var devices = ObdenixDeviceCollection.CreateFromUserData().ToList()
							.Where(b => b.Group.Equals(this.ViewModel.Device.Group));
						// A failure on one device is recorded, and the loop continues with the
						// next device.
						foreach(var device in devices)
						{
							try
							{
								progress.Report(ResourcesHelper.GetValue("_General_CopyingUsersAndRolesTo_0_", device.Name));
								// Users are pushed before roles on each device.
								await DeviceHelper.UpdateUsersAsync(device, ViewModel.Users.ToList(), ct);
								await DeviceHelper.UpdateRolesAsync(device, ViewModel.Roles.ToList(), ct);
							}
							catch (Exception ex)
							{
								if (ex is IoTDeviceUnauthorizedException)
								{
									errors.Add($"{device.Name}: Unauthorized");
								}
								else
								{
									errors.Add($"{device.Name}: {ex.Message}");
								}
							}
						}
					}
					else
					{
						try
						{
							progress.Report(ResourcesHelper.GetValue("_General_CopyingUsersAndRolesTo_0_", ViewModel.Device.Name));
							await DeviceHelper.UpdateUsersAsync(ViewModel.Device, ViewModel.Users.ToList(), ct);
							await DeviceHelper.UpdateRolesAsync(ViewModel.Device, ViewModel.Roles.ToList(), ct);
						}
						catch (Exception ex)
						{
							if (ex is IoTDeviceUnauthorizedException)
							{
								errors.Add($"{ViewModel.Device.Name}: Unauthorized");
							}
							else
							{
								errors.Add($"{ViewModel.Device.Name}: {ex.Message}");
							}
						}
					}
					// Per-device errors are shown here, and the dialog still closes afterwards
					// unless the task itself faulted.
					if (errors.Count > 0)
					{
						StringBuilder sb = new StringBuilder(ResourcesHelper.GetValue("_General_CompletedWithErrors_"));
						foreach (var error in errors) sb.AppendLine($"{error}\n");
						MessageBoxHelper.ShowError(this, sb.ToString());
					}
				});

			//on ui thread
			if (result.IsFaulted)
			{
				MessageBoxHelper.ShowError(this, result.Error);
				return;
			}

			// Setting DialogResult closes the dialog as confirmed.
			DialogResult = true;
		}

		private void OnAddRoleExecuted(object sender, EventArgs e)
		{
			// Derives a name from "New Role" that is not yet used by any existing role.
			var newRoleName = NameHelper.CreateUniqueName("New Role", ViewModel.Roles.Select(p => p.Name).ToArray());
			ViewModel.Roles.Add(new Role(newRoleName));

			// Update roles table and scroll to last column
			RefreshRolesDataTable();
			// Example with 3 roles: index 4 is the last role column, after the row header (0),
			// Name (1) and roles 1 and 2 (2 and 3).
			UserRolesGrid.ScrollInView(new Syncfusion.UI.Xaml.ScrollAxis.RowColumnIndex(0, ViewModel.Roles.Count + 1));
		}

		private void OnDeleteUserExecuted(object sender, EventArgs e)
		{
			// Removes the user currently selected in UsersGrid.
			User user = (User)UsersGrid.SelectedItem;
			ViewModel.Users.Remove(user);
		}

		private void OnEdituserExecuted(object sender, EventArgs e)
		{
		}

		private void OnAddUserExecuted(object sender, EventArgs e)
		{
		}

		private void UserRolesGrid_Loaded(object sender, RoutedEventArgs e)
		{
			ResetColumnsSize();
			// Subscribes to the first ScrollViewer found inside the grid so its offset can be
			// restored after a rebuild.
			_scrollViewer = FindScrollViewer(UserRolesGrid);
			if (_scrollViewer != null)
				_scrollViewer.ScrollChanged += UserRolesGrid_ScrollChanged;
		}

		private void UserRolesGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			var scrollVie = (ScrollViewer)sender;
			// Keeps the latest horizontal offset for UserRolesGrid_CurrentCellValueChanged to
			// restore.
			_horizontalOffset = scrollVie.HorizontalOffset;
		}

		private ScrollViewer FindScrollViewer(DependencyObject d)
		{
			// Depth-first search that returns the element itself if it is a ScrollViewer,
			// otherwise the first match among its descendants, or null.
			if (d is ScrollViewer) return d as ScrollViewer;

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
			{
				var sv = FindScrollViewer(VisualTreeHelper.GetChild(d, i));
				if (sv != null) return sv;
			}

			return null;
		}

		private double _horizontalOffset;
		private ScrollViewer _scrollViewer;
	}
}
