/*
 * Code-behind for a window that creates or edits an edge data source element. On load it builds
 * the device list from user data and hands the view model either a clone of the given element
 * (edit) or a fresh one (create). It also attaches a helper that runs a listener and previews
 * incoming data into a table. In the mapping grid, each row picks a device through its own combo
 * box, and simulated devices are entered in a separate dialog. OK checks the name, the preview
 * data, name uniqueness and the element's own validation, then publishes the result; until then
 * the original element is left as it was.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data.PBEdge;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.PreviewHelpers;
using Obdenix.Designer.Views.Data.ObdenixEdge;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.ScrollAxis;
using Image = System.Windows.Controls.Image;
using TextBox = System.Windows.Controls.TextBox;
using ValidationResult = Obdenix.Designer.Core.ValidationResult;

namespace Obdenix.Designer
{
	/// <summary>
	/// Interaktionslogik für EditEdgeDataDialog.xaml
	/// </summary>
	public partial class EditEdgeDataDialog : Controls.ObdenixWindow
	{
		/// <summary>
		/// Labels for the fixed combo box entries; the selection handler compares a chosen item's
		/// Name with the first two to recognize the simulated-device actions.
		/// </summary>
		private readonly string _addSimulated = ResourcesHelper.GetValue("EditEdgeDataDialog_AddSimulated");
		private readonly string _editSimulated = ResourcesHelper.GetValue("EditEdgeDataDialog_EditSimulated");
		private readonly string _selectLater = ResourcesHelper.GetValue("EditEdgeDataDialog_SelectLater");

		private ObdenixEdgeDeviceCollection _devices;
		/// <summary>
		/// Set only while the selection handler restores a combo box's previous selection, so that
		/// the SelectionChanged raised by that restore is ignored.
		/// </summary>
		private bool _ignoreInnerChange;

		internal ObdenixEdgeListElementInfoHelper ElementInfoHelper { get; set; }

		/// <summary>
		/// True only when the constructor received a non-null element; it decides whether the name
		/// box is locked, whether name checks run, and whether OK copies data back into Element.
		/// </summary>
		internal bool Editing { get; }

		/// <summary>
		/// The getter returns null before the view model exists, while the setter needs the view
		/// model.
		/// </summary>
		internal EdgeListElementInfo InnerElement
		{
			get => ViewModel?.InnerElement;
			set => ViewModel.InnerElement = value;
		}

		/// <summary>
		/// The element reported to the caller: the original object in edit mode, or after OK in
		/// create mode the same object as InnerElement.
		/// </summary>
		internal EdgeListElementInfo Element { get; private set; }
		internal EditEdgeDataDialogViewModel ViewModel { get; set; }

		internal EditEdgeDataDialog()
		{
			InitializeComponent();
			ViewModel = new EditEdgeDataDialogViewModel(this);
			DataContext = ViewModel;
		}

		/// <summary>
		/// A null element leaves Editing false, so the dialog creates a new element on load.
		/// </summary>
		internal EditEdgeDataDialog(EdgeListElementInfo element)
			: this()
		{
			if (element != null)
			{
				Editing = true;
				Element = element;
			}
			_ignoreInnerChange = false;
		}

		private void OnLoaded(object sender, RoutedEventArgs args)
		{
			this.TryRun(() =>
			{
				_devices = ObdenixEdgeDeviceCollection.CreateFromUserData();

				EdgeTypeComboBox.Items.Add(ObdenixEdgeType.Unknown);
				EdgeTypeComboBox.Items.Add(ObdenixEdgeType.Edge1);
				EdgeTypeComboBox.Items.Add(ObdenixEdgeType.EdgeAdc);

				if (Editing)
				{
					NameTextBox.IsEnabled = false;
					NameTextBox.Text = Element.Name;
					// Edits go to a clone, so the original changes only when OK copies the data
					// back.
					InnerElement = Element.Clone() as EdgeListElementInfo;

					// Devices with a port are simulated and get their own combo entries, so only
					// portless devices that are mapped but missing from the user-data list are
					// added, letting those rows still show their device.
					foreach (ObdenixEdgeMappingInfoObject obj in Element.DevicesMapping)
					{
						if (obj.Device != null)
						{
							if (!obj.Device.Port.HasValue && !_devices.Contains(obj.Device))
							{
								_devices.Add(obj.Device);
							}
						}
					}
				}
				else
				{
					Element = new EdgeListElementInfo();
					InnerElement = new EdgeListElementInfo();
				}

				ObdenixHubInfo hub = MainWindow.Current.ViewModel.ObdenixHubInfo;

				TriggeringFlowsIndicator.SetElement(InnerElement);

				// The helper wraps the inner element and hub, and its Running changes drive the
				// listener button label.
				ElementInfoHelper = new ObdenixEdgeListElementInfoHelper(InnerElement, hub);
				ElementInfoHelper.PropertyChanged += OnElementInfoHelperPropertyChanged;

				ListenerGrid.InfoHelper = ElementInfoHelper;

				if (Editing)
				{
					// Rebuilds the preview from the stored items. Old rows are dropped, and each
					// item whose Value is a DataElementInfoCollection fills one row by position,
					// column i taking entry i; with three columns, entries v0, v1 and v2 give the
					// row [v0, v1, v2]. Any other item adds an empty row.
					ElementInfoHelper.InitDataTable();
					DataTable resultTable = ElementInfoHelper?.LastPreviewData?.DataTable;
					if (resultTable != null && resultTable.Columns.Count > 0)
					{
						resultTable.Rows.Clear();

						foreach (ObjectElementInfo info in InnerElement.Items)
						{
							DataRow newRow = resultTable.NewRow();
							if (info.Value is DataElementInfoCollection elements)
							{
								object[] values = new object[newRow.ItemArray.Length];
								for (int i = 0; i < newRow.ItemArray.Length; i++)
								{
									values[i] = elements[i].Value;
								}

								newRow.ItemArray = values;
							}

							resultTable.Rows.Add(newRow);
						}
					}
				}
			});
		}

		private void OnClosed(object sender, EventArgs args)
		{
			this.TryRun(() =>
			{
				// Unsubscribes before disposing, so later Running changes no longer reach the
				// closed window.
				ElementInfoHelper.PropertyChanged -= OnElementInfoHelperPropertyChanged;
				ElementInfoHelper.Dispose();
			});
		}

		private void OnElementInfoHelperPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName.Equals("Running"))
			{
				// The update runs through the dispatcher; the label names the next action, which
				// is disable while running and enable otherwise.
				this.TryRunWithDispatcher(() => ListenerButton.Content = ElementInfoHelper.Running
					? ResourcesHelper.GetValue("_General_DisableListener")
					: ResourcesHelper.GetValue("_General_EnableListener"));
			}
		}

		private void OnAddEdgeButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// Adds an empty mapping row that the user then fills in the grid.
				ViewModel.InnerElement.DevicesMapping.Add(new ObdenixEdgeMappingInfoObject());
			});
		}

		private async void OnListenerButtonClick(object sender, RoutedEventArgs args)
		{
			await this.TryRunAsync(async () =>
			{
				ValidationResultCollection results = new ValidationResultCollection();
				// The flag is raised only for this Validate call and lowered before the results
				// are checked, so the validation on OK runs without it.
				ObjectContext.Set(ObjectContextID.DoNotCheckForExistingDataSourceColumns, true);
				InnerElement.Validate(results);
				ObjectContext.Set(ObjectContextID.DoNotCheckForExistingDataSourceColumns, false);

				if (results.Errors.Count > 0)
				{
					StringBuilder builder = new StringBuilder();
					// A heading is added only for two or more errors; a single error shows just
					// its message.
					if (results.Errors.Count > 1)
					{
						builder.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
						builder.AppendLine();
					}

					foreach (ValidationResult result in results.Errors)
					{
						builder.AppendLine(result.Message);
					}

					MessageBoxHelper.ShowError(this, builder.ToString());
					return;
				}

				// The listener is toggled only when validation reported no errors.
				await ViewModel.ToggleListenerAsync().ConfigureAwait(true);
			});
		}

		private async void OnOKButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				if (!Editing)
				{
					// Name checks run only for new elements, since the name box is locked when
					// editing. A trimmed length under 2 selects the too-short message, so "a "
					// gives length 1; any other failure shows the invalid-characters message.
					if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out string escaped))
					{
						MessageBoxHelper.Show(this,
							NameTextBox.Text.Trim().Length < 2
								? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas")
								: ResourcesHelper.GetValue(
									"General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
						return;
					}

					// The cleaned name goes into both the box and the element, so the duplicate
					// lookup below uses it.
					NameTextBox.Text = escaped;
					InnerElement.Name = escaped;
				}

				// Connections are closed before the remaining checks, so they are closed even when
				// OK is rejected and the dialog stays open.
				ElementInfoHelper.CloseConnections();

				if (ElementInfoHelper.LastPreviewData == null || !ElementInfoHelper.LastPreviewData.HasData())
				{
					MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
					return;
				}

				DataInfo dataInfo = ObdenixProject.Package.Data;
				// Duplicate names are checked only when creating, against the package's existing
				// data elements.
				if (!Editing && dataInfo.Elements[NameTextBox.Text] != null)
				{
					MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheObjectNameIsAlreadyInUse_"));
					return;
				}

				ValidationResultCollection results = new ValidationResultCollection();
				InnerElement.Validate(results);

				if (results.Errors.Count > 0)
				{
					StringBuilder builder = new StringBuilder();
					if (results.Errors.Count > 1)
					{
						builder.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
						builder.AppendLine();
					}

					foreach (ValidationResult result in results.Errors)
					{
						builder.AppendLine(result.Message);
					}

					MessageBoxHelper.ShowError(this, builder.ToString());
					return;
				}

				// Items are saved into the inner element before it is published or copied.
				ViewModel.SaveItemsToListElement();
				if (!Editing)
				{
					// In create mode the inner element itself becomes the result.
					Element = InnerElement;
					DialogResult = true;
					return;
				}

				// In edit mode the original object is updated in place. DevicesMapping is
				// reassigned by reference, while Columns and Items are cleared and refilled.
				Element.Name = InnerElement.Name;
				Element.EdgeType = InnerElement.EdgeType;
				Element.DevicesMapping = InnerElement.DevicesMapping;
				Element.Columns.Clear();
				Element.Columns.AddRange(InnerElement.Columns);
				Element.Items.Clear();
				Element.Items.AddRange(InnerElement.Items);
				Element.Value = InnerElement.Value;

				DialogResult = true;
			});
		}

		private async void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() => DialogResult = false);
		}

		private async void OnDeleteMappingButtonClick(object sender, MouseButtonEventArgs args)
		{
			this.TryRun(() =>
			{
				bool result = MessageBoxHelper.Confirm(this,
					ResourcesHelper.GetValue("_General_AreYouSureYouWantToDeleteThisObdenixEdge_"), MessageBoxButton.YesNo);

				if (result)
				{
					// An index of -1 means the row is the grid's uncommitted add-new row, so any
					// open cell edit is ended before the add-new is cancelled.
					ObdenixEdgeMappingInfoObject mapping = (args.OriginalSource as FrameworkElement).DataContext as ObdenixEdgeMappingInfoObject;
					int index = ViewModel.InnerElement.DevicesMapping.IndexOf(mapping);
					if (index == -1)
					{
						if (MappingGrid.View.IsAddingNew)
						{
							if (MappingGrid.SelectionController.CurrentCellManager.CurrentCell.IsEditing)
							{
								MappingGrid.SelectionController.CurrentCellManager.EndEdit(true);
							}

							MappingGrid.GetAddNewRowController().CancelAddNew();
						}
					}
					else
					{
						ViewModel.InnerElement.DevicesMapping.RemoveAt(index);
						// Selection moves to the previous row, clamped at 0: removing index 3
						// selects 2, and removing index 0 selects 0.
						MappingGrid.SelectedIndex = Math.Max(0, index - 1);
						MappingGrid.Focus();
					}
				}
			});
		}

		private void OnMappingGridPreviewMouseWheel(object sender, MouseWheelEventArgs args)
		{
			this.TryRun(() =>
			{
				// Wheel input over the grid scrolls the outer scroll viewer one line, upward for a
				// positive Delta and downward otherwise.
				if (args.Delta > 0)
				{
					System.Windows.Controls.Primitives.ScrollBar.LineUpCommand.Execute(null, GeneralScrollViewer);
				}
				else
				{
					System.Windows.Controls.Primitives.ScrollBar.LineDownCommand.Execute(null, GeneralScrollViewer);
				}
			});
		}

		private void OnMappingGridKeyDown(object sender, KeyEventArgs args)
		{
			this.TryRun(() =>
			{
				RowColumnIndex index = MappingGrid.SelectionController.CurrentCellManager.CurrentRowColumnIndex;
				if (args.Key == Key.Tab)
				{
					// Tab moves one column right while the column count exceeds the current column
					// index, so (2,1) in a four-column grid becomes (2,2). Editing then starts,
					// and marking the key handled suppresses the default Tab behavior.
					MappingGrid.MoveCurrentCell(new RowColumnIndex(index.RowIndex,
						MappingGrid.Columns.Count > index.ColumnIndex ? ++index.ColumnIndex : index.ColumnIndex), true);
					MappingGrid.SelectionController.CurrentCellManager.BeginEdit();
					args.Handled = true;
				}
			});
		}

		private void OnMappingGridCurrentCellValidating(object sender, CurrentCellValidatingEventArgs args)
		{
			this.TryRun(() =>
			{
				// if device gets changed, everything is fine and we come back to OnEdgeComboBoxSelectionChanged!
				if (args.Column == DevicesColumn)
				{
					return;
				}

				string oldValue = args.OldValue as string;
				string newValue = args.NewValue as string;

				// by pasting the column name into a column without any text, the events "validating" and "validate" can be
				// raised more than once, that's why we also check here if the old value is the same as the new one
				if (!string.IsNullOrEmpty(oldValue) && oldValue.Equals(newValue))
				{
					return;
				}

				// An empty name is an error only on a row that already has a device.
				if (string.IsNullOrEmpty(newValue))
				{
					if (args.RowData is ObdenixEdgeMappingInfoObject obj && obj.Device != null)
					{
						args.ErrorMessage = ResourcesHelper.GetValue("EditEdgeDataDialog_NameMustNotBeEmpty");
						args.IsValid = false;
					}
					
					return;
				}

				// The name is flagged only when more than one mapping already carries it.
				if (ViewModel.InnerElement.DevicesMapping.Where(x => x.Name.Equals(newValue)).Count() > 1)
				{
					args.ErrorMessage = ResourcesHelper.GetValue("EditEdgeDataDialog_NamesMustBeUnique");
					args.IsValid = false;
				}
			});
		}

		private void OnEdgeComboBoxInitSource(object sender, RoutedEventArgs args)
		{
			this.TryRun(() =>
			{
				if (sender is ComboBox comboBox)
				{
					// Entry order is the select-later default first, then the debug-only simulated
					// entries, then the real devices.
					List<EdgeSelectionComboBoxItem> comboItems = new List<EdgeSelectionComboBoxItem>();
					EdgeSelectionComboBoxItem defaultItem = new EdgeSelectionComboBoxItem(_selectLater);
					comboItems.Add(defaultItem);

					ObdenixEdgeMappingInfoObject mapping = (args.OriginalSource as FrameworkElement).DataContext as ObdenixEdgeMappingInfoObject;

					EdgeSelectionComboBoxItem item = defaultItem;
					if (SettingsHelper.ReadShowDebugFunctions())
					{
						// A row holding a simulated device gets an edit entry carrying that
						// device, so the dialog can be prefilled, plus an entry for the device
						// itself, which becomes the preselection.
						if (mapping.Device?.Port != null)
						{
							comboItems.Add(new EdgeSelectionComboBoxItem(_editSimulated, mapping.Device));
							item = new EdgeSelectionComboBoxItem(mapping.Device);
							comboItems.Add(item);
						}
						else
						{
							comboItems.Add(new EdgeSelectionComboBoxItem(_addSimulated));
						}
					}

					// A device is listed when it is this row's own device or no row maps its
					// EdgeId. It must also match the element's type, unless that type is Unknown.
					// For example, with devices A and B and A on row 1, row 2 offers only B while
					// row 1 offers both.
					foreach (ObdenixEdgeDevice device in _devices)
						if (mapping.Device?.EdgeId?.Equals(device.EdgeId) == true ||
							!ViewModel.InnerElement.DevicesMapping.Any(m => device.EdgeId?.Equals(m.EdgeId) == true))
						{
							if (device.EdgeType == InnerElement.EdgeType || InnerElement.EdgeType == ObdenixEdgeType.Unknown)
							{
								EdgeSelectionComboBoxItem comboItem = new EdgeSelectionComboBoxItem(device);
								// Only the first device matching the row replaces the default
								// preselection, and a simulated preselection is never replaced.
								if (item == defaultItem && mapping.Device?.EdgeId?.Equals(device.EdgeId) == true)
								{
									item = comboItem;
								}

								comboItems.Add(comboItem);
							}
						}

					comboBox.ItemsSource = comboItems;
					comboBox.SelectedItem = item;
				}
			});
		}

		private void OnEdgeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			this.TryRun(() =>
			{
				if (_ignoreInnerChange)
				{
					return;
				}

				// exceptions are a good way of knowing, when its no longer possible (select a simulated Obdenix Edge, for instance)
				// or clearing the selection-cache
				try
				{
					// if a editColumn starts editing, SelectionChanged() triggers/increases the index at then 
					// select index and our device-array isn't matching anymore -> IndexOutOfRange
					EdgeSelectionComboBoxItem comboItem = args.AddedItems[0] as EdgeSelectionComboBoxItem;
					// Acts only while the drop-down is open, so selections set from code, such as
					// the initial SelectedItem, do not change the mapping.
					if (sender is ComboBox comboBox && comboBox.IsDropDownOpen)
					{
						ObdenixEdgeMappingInfoObject mapping = (MappingGrid.SelectedItem as ObdenixEdgeMappingInfoObject);

						if (comboItem.Name.Equals(_addSimulated) || comboItem.Name.Equals(_editSimulated))
						{
							// Simulated devices need a concrete edge type, so the previous entry
							// is restored under the ignore flag before the message exception is
							// raised.
							if (InnerElement.EdgeType == ObdenixEdgeType.Unknown)
							{
								// return to the previous SelectedItem
								_ignoreInnerChange = true;
								comboBox.SelectedItem = args.RemovedItems[0];
								_ignoreInnerChange = false;
								throw new MessageException(ResourcesHelper.GetValue("EditEdgeDataDialog_PleaseSelectAnEdgeType"));
							}

							ObdenixEdgeDevice device = comboItem.Device;
							string combined = string.Empty;
							if (device != null)
							{
								// The dialog is prefilled as "identifier:port", using -1 when
								// there is no port; a new simulated entry passes an empty string.
								combined = $"{device.Identifier}:{device.Port ?? -1}";
							}

							EditSimulatedEdgeDialog dlg = new EditSimulatedEdgeDialog(combined) { Owner = this };
							if (dlg.ShowDialog() == true)
							{
								string address = dlg.Address;
								int port = dlg.Port;

								// The mapping's device is replaced only when the dialog is
								// confirmed.
								mapping.Device = new ObdenixEdgeDevice(address, port, InnerElement.EdgeType);
							}
						}
						else if (comboItem.Device != null)
						{
							mapping.Device = comboItem.Device;
						}
						else
						{
							// The select-later entry carries no device, so choosing it clears the
							// mapping's device.
							mapping.Device = null;
						}

						// Commits the cell edit so the grid shows the new device.
						MappingGrid.SelectionController.CurrentCellManager.EndEdit(true);
					}
				}
				catch (System.IndexOutOfRangeException) { }
			});
		}

		/// <summary>
		/// Combo box entry. The device constructor needs a non-null device and labels it with its
		/// simulated name when it has a port, or otherwise with its name plus the EdgeId in
		/// parentheses, such as "Gate (E7)".
		/// </summary>
		private class EdgeSelectionComboBoxItem
		{
			public ObdenixEdgeDevice Device { get; }

			public string Name { get; }

			public EdgeSelectionComboBoxItem(ObdenixEdgeDevice device)
			{
				Device = device;
				Name = Device.Name;
				if (Device.Port.HasValue)
				{
					Name = Device.GetSimulatedName();
				}
				else if (!string.IsNullOrEmpty(Device.EdgeId))
				{
					Name += $" ({Device.EdgeId})";
				}
			}

			public EdgeSelectionComboBoxItem(string name)
				: this(name, null) { }

			/// <summary>
			/// Fixed label entries, with the device left null unless one is given.
			/// </summary>
			public EdgeSelectionComboBoxItem(string name, ObdenixEdgeDevice device)
			{
				Name = name;
				Device = device;
			}

			/// <summary>
			/// The label is returned as the item's text.
			/// </summary>
			public override string ToString()
			{
				return Name;
			}
		}
	}
}
