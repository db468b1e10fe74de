/*
 * Edits one Rockwell PLC data source: a list element with its tags plus the connection it reads
 * from, with a live preview. OnLoaded makes working clones of the element and its connection and
 * builds a RockwellListElementInfoHelper over those same clones, so the preview grid always sees
 * the current edits. The buttons first copy the form into the clones through FormToInnerConnection
 * and FormToInnerElement, which validate and reset the cached tag-browser map when the address,
 * path, PLC type or program changes. OK copies the clones back into Element after the name checks
 * and UpdateConnection, and closing disposes the helper.
 */
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.ScrollAxis;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Text;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValidationResult = Obdenix.Designer.Core.ValidationResult;

namespace Obdenix.Designer
{
	public partial class EditRockwellDataDialog : ObdenixWindow, ISharedConnectionDialog
	{
		/// <summary>
		/// Working copy of the connection that the form edits; it reaches Element only when OK
		/// succeeds.
		/// </summary>
		private RockwellConnectionInfo _innerConnection = null;
		private RockwellListElementInfo _innerElement = null;
		private RockwellListElementInfoHelper _elementInfoHelper = null;

		/// <summary>
		/// Tag-browser mapping from the last BrowseTagsDialog, handed back to the next browse. It
		/// is reset to null whenever the connection settings or the program name change, so an old
		/// mapping is not reused against another PLC or program.
		/// </summary>
		private List<EthernetIpTagBrowserMapping> _tagMap = null;
		/// <summary>
		/// True only when the dialog was built with a non-null element. It locks the name box,
		/// skips the new-name checks and makes OK copy fields into the existing Element instead of
		/// replacing it.
		/// </summary>
		private bool Editing { get; }

		public ConnectionInfo InnerConnection
		{
			get
			{
				return _innerConnection;
			}
			// The cast throws for any connection that is not a RockwellConnectionInfo. Before
			// OnLoaded the helper is still null, so only the field is set; in editing mode
			// OnLoaded then overwrites it with a clone of the element's connection.
			set
			{
				_innerConnection = (RockwellConnectionInfo)value;

				if (_elementInfoHelper != null)
				{
					_elementInfoHelper.InnerConnection = _innerConnection;
				}
			}
		}
		internal RockwellListElementInfo Element { get; private set; }

		internal EditRockwellDataDialog()
		{
			InitializeComponent();

			if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
			{
				ReloadIndicator.Visibility = Visibility.Collapsed;
				ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
			}
			_tagMap = null;
		}
		/// <summary>
		/// A null element means a new data source; Element is then created in OnLoaded.
		/// </summary>
		internal EditRockwellDataDialog(RockwellListElementInfo element) : this()
		{
			if (element != null)
			{
				Editing = true;
				Element = element;
			}
			else
			{
				Editing = false;
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs args)
		{
			Action action = () =>
			{
				foreach (var plcType in EthernetIpHelper.GetRockwellPlcTypes())
				{
					PlcTypeComboBox.Items.Add(plcType);
				}

				if (Editing)
				{
					// Edits go to clones, so Cancel or Escape leaves the caller's Element
					// untouched.
					_innerElement = Element?.Clone() as RockwellListElementInfo;
					_innerConnection = _innerElement?.Connection?.Clone() as RockwellConnectionInfo;

					NameTextBox.Text = Element.Name;
					NameTextBox.IsEnabled = false;

					ProgramTextBox.Text = _innerElement.ProgramName;
				}

				// Fallbacks for new data sources. A connection given earlier through
				// InnerConnection is kept, because only a null field is replaced.
				if (Element == null) Element = new RockwellListElementInfo();
				if (_innerElement == null) _innerElement = new RockwellListElementInfo();
				if (_innerConnection == null) _innerConnection = new RockwellConnectionInfo();

				NameTextBox.Focus();

				// The helper must be built after the working copies exist. It holds the same
				// instances, so later FormToInner writes are visible to it without rebinding.
				_elementInfoHelper = new RockwellListElementInfoHelper(_innerElement, _innerConnection);
				PreviewGrid.InfoHelper = _elementInfoHelper;
				_elementInfoHelper.LoadDataFromInnerElement();

				// The grid is bound to the live Tags collection, so later Add, Remove and Clear
				// calls on it appear in the grid directly.
				TagsGrid.ItemsSource = _innerElement.Tags;

				ReloadIndicator.SetElement(_innerElement);

				LoadConnection();

				TagsGrid.UpdateLayout();
				TagsGrid.View.Refresh();
			};
			this.TryRun(action);
		}
		private void OnClosing(object sender, CancelEventArgs args)
		{
			// Once disposed and nulled, the InnerConnection setter no longer forwards to the
			// helper.
			if (_elementInfoHelper != null)
			{
				_elementInfoHelper.Dispose();
				_elementInfoHelper = null;
			}
		}
		private void OnWindowKeyDown(object sender, KeyEventArgs args)
		{
			Action action = () =>
			{
				if (args.Key == Key.Escape)
				{
					// Answering no marks the key as handled, so the dialog stays open with its
					// edits.
					if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_DoYouReallyWantToCloseTheDialog_AllChangesWillBeLost_")))
					{
						DialogResult = false;
					}
					else
					{
						args.Handled = true;
					}
				}
			};
			this.TryRun(action);
		}

		private async void OnSearchProgramsButtonClickAsync(object sender, RoutedEventArgs args)
		{
			async Task func()
			{
				if (sender is not UIElement button)
				{
					return;
				}
				// Form values are applied and validated first; on failure the error has already
				// been shown.
				if (!FormToInnerConnection())
				{
					return;
				}
				// Filled inside the task runner and read afterwards in the callback passed to
				// Handle.
				List<string> programNames = new List<string>();

				(await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditRockwellDataDialog_FetchingProgramNames_"),
				async (TaskRunnerProgress cancellationToken) =>
				{
					programNames.AddRange(_innerConnection.GetProgramNames());
				}).ConfigureAwait(true)).Handle(() =>
				{
					var contextMenu = new ContextMenu();
					contextMenu.PlacementTarget = button;
					contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
					contextMenu.HorizontalOffset = 10;
					contextMenu.VerticalOffset = 10;

					// Each menu item captures its own programName, so clicking an entry writes
					// that name into the program box.
					foreach (string programName in programNames)
					{
						var MenuEntry = new MenuItem() { Header = programName };
						MenuEntry.Click += (object sender, RoutedEventArgs args) =>
						{
							ProgramTextBox.Text = programName;
						};
						contextMenu.Items.Add(MenuEntry);
					}
					contextMenu.IsOpen = true;
				});
			}
			await this.TryRunAsync(func);
		}

		private void OnTagsEditTextBoxLoaded(object sender, RoutedEventArgs args)
		{
			Action action = () =>
			{
				TextBox tb = sender as TextBox;
				if (tb != null)
				{
					// The caret is moved to the end only when focus was actually taken.
					if (tb.Focus())
					{
						tb.SelectionStart = tb.Text.Length;
					}
				}
			};
			this.TryRun(action);
		}

		private void OnDatatypeComboBoxLoaded(object sender, RoutedEventArgs args)
		{
			Action action = () =>
			{
				ComboBox cb = sender as ComboBox;
				if (cb != null)
				{
					// Every EthernetIpDataType name except Custom and String2 is offered.
					foreach (string dataType in Enum.GetNames(typeof(EthernetIpDataType)))
					{
						if (!(dataType.Equals("Custom") || dataType.Equals("String2")))
						{
							cb.Items.Add(Enum.Parse(typeof(EthernetIpDataType), dataType));
						}
					}
				}
			};
			this.TryRun(action);
		}
		private void OnDatatypeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			Action action = () =>
			{
				ComboBox cb = sender as ComboBox;
				// Clearing the grid selection only while the drop-down is open limits this to user
				// picks, not to selection changes made by binding.
				if (cb != null && cb.IsDropDownOpen)
				{
					TagsGrid.ClearSelections(false);
				}
			};
			this.TryRun(action);
		}

		private void OnArrayDimensionsTextBoxIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			Action action = () =>
			{
				TextBox tb = sender as TextBox;
				if (tb != null)
				{
					if (args.NewValue is bool isEnabled)
					{
						if (isEnabled == false)
						{
							if (tb.DataContext is EthernetIpTagInfo tag)
							{
								// The dimension index comes from the last character of the control
								// name, for example a name ending in 2 gives index 1. When the box
								// is disabled and that dimension is 0, the text is forced to "0".
								int dimensionIndex = int.Parse(tb.Name.Substring(tb.Name.Length - 1, 1)) - 1;
								if (tag.ArrayDimensions[dimensionIndex] == 0)
								{
									tb.Text = "0";
								}
							}
						}
					}
				}
			};
			this.TryRun(action);
		}

		private void OnTagsGridCurrentCellEndEdit(object sender, CurrentCellEndEditEventArgs args)
		{
			Action action = () =>
			{
				_elementInfoHelper?.LoadEmptyPreviewColumns();
			};
			this.TryRun(action);
		}
		private void OnTagsGridRowValidating(object sender, RowValidatingEventArgs args)
		{
			Action action = () =>
			{
				try
				{
					// Rows that are not tags, or a sender that is not an SfDataGrid, are rejected.
					if (args.RowData is EthernetIpTagInfo tag && sender is SfDataGrid)
					{
						args.IsValid = ValidateTag(tag);
					}
					else
					{
						args.IsValid = false;
					}
				}
				catch
				{
					// The row is marked invalid before the exception is rethrown.
					args.IsValid = false;
					throw;
				}
			};
			this.TryRun(action);
		}

		private void OnAddTagManuallyButtonClick(object sender, RoutedEventArgs args)
		{
			Action action = () =>
			{
				// The first tag with a blank name is reused for editing instead of adding another
				// empty row.
				foreach (EthernetIpTagInfo tag in _innerElement.Tags)
				{
					if(string.IsNullOrWhiteSpace(tag.Name))
					{
						// The row is the tag index plus one, the same as the new-tag case below:
						// with three tags the new one sits at index 3 and Count gives row 4.
						RowColumnIndex rci = new RowColumnIndex(_innerElement.Tags.IndexOf(tag) + 1, 1);
						TagsGrid.MoveCurrentCell(rci);
						TagsGrid.SelectionController.CurrentCellManager.BeginEdit();
						return;
					}
				}

				EthernetIpTagInfo newTag = new EthernetIpTagInfo();
				_innerElement.Tags.Add(newTag);
				_elementInfoHelper.LoadEmptyPreviewColumns();

				RowColumnIndex newRci = new RowColumnIndex(_innerElement.Tags.Count, 1);
				// Layout is updated first so the grid has a row for the new tag before the cell
				// moves to it.
				TagsGrid.UpdateLayout();
				TagsGrid.MoveCurrentCell(newRci);
				TagsGrid.SelectionController.CurrentCellManager.BeginEdit();
				InputScrollView.ScrollToBottom();
			};
			this.TryRun(action);
		}
		private async void OnBrowseTagsButtonClickAsync(object sender, RoutedEventArgs args)
		{
			async Task func()
			{
				// The connection is applied first; if it fails validation, the element is not
				// applied at all. Both calls may reset _tagMap before it is passed to the browser.
				if (!FormToInnerConnection() || !FormToInnerElement())
				{
					return;
				}
				var browseTagsDialog = new BrowseTagsDialog((EthernetIpConnectionInfo)_innerConnection, _innerElement.ProgramName, _innerElement.Tags, _tagMap)
				{
					Owner = this
				};
				if (browseTagsDialog?.ShowDialog() == true)
				{
					// Tags are replaced only when the browser returned a non-empty map; a
					// confirmed dialog with no mapping keeps the current tags.
					if (browseTagsDialog.TagMap?.Any() == true)
					{
						_innerElement.Tags.Clear();
						_innerElement.Tags.AddRange(browseTagsDialog.UsedTags);
						TagsGrid.UpdateLayout();
						_elementInfoHelper.LoadEmptyPreviewColumns();
					}
				}
				// The map is kept even when the browser was cancelled, so the next browse starts
				// from it.
				_tagMap = browseTagsDialog?.TagMap;
			};
			await this.TryRunAsync(func);
		}
		private void OnDeleteTagsButtonClick(object sender, RoutedEventArgs args)
		{
			Action action = () =>
			{
				if (sender is Button btn)
				{
					if (btn.CommandParameter is EthernetIpTagInfo tag)
					{
						if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_ShouldTheTagReallyBeRemoved_"), MessageBoxButton.YesNo))
						{
							RemoveTag(tag);
						}
					}
				}
			};
			this.TryRun(action);
		}
		private void OnTagsGridRecordDeleting(object sender, RecordDeletingEventArgs args)
		{
			Action action = () =>
			{
				if (!MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_ShouldTheTagReallyBeRemoved_"), MessageBoxButton.YesNo))
				{
					// Cancelling the grid deletion keeps the tag, and the preview columns are
					// reloaded.
					args.Cancel = true;
					_elementInfoHelper.LoadEmptyPreviewColumns();
				}
			};
			this.TryRun(action);
		}

		private async void OnLoadDataButtonClick(object sender, RoutedEventArgs args)
		{
			async Task func()
			{
				if (FormToInnerElement() && FormToInnerConnection())
				{
					if (!_innerElement.Tags.Any())
					{
						throw new MessageException(ResourcesHelper.GetValue("EditRockwellDataDialog_NoVariablesDefined"));
					}
					using CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
					if (!(await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"),
														async () => { await _elementInfoHelper.GetPreviewDataAsync(cts.Token).ConfigureAwait(true); }).ConfigureAwait(true)).Handle() ||
					   _elementInfoHelper.LastPreviewData?.DataTable == null)
					{
						return;
					}
				}
			};
			await this.TryRunAsync(func).ConfigureAwait(true);
		}
		private void OnOkButtonClick(object sender, RoutedEventArgs args)
		{
			Action action = () =>
			{
				var data = ObdenixProject.Package.Data;
				if (!Editing)
				{
					// The out value, named error here, is used as the name to store: it is written
					// back to the name box and the element, then checked against the package's
					// existing data sources.
					var clean = ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var error);

					if (!clean)
					{
						MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
						return;
					}

					NameTextBox.Text = error;
					_innerElement.Name = error;

					if (data.Elements[NameTextBox.Text] != null)
					{
						MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
						return;
					}
				}

				// The helper's data goes into the working element before the form fields are
				// applied and validated.
				_elementInfoHelper.SaveDataToInnerElement();
				if (!FormToInnerElement() || !FormToInnerConnection())
				{
					return;
				}
				// UpdateConnection may rename the connection or clear its Id; a false result means
				// the user cancelled and the dialog stays open.
				if (!UpdateConnection(Element, _innerConnection))
				{
					return;
				}

				// A new data source simply becomes the working copy. When editing, fields are
				// copied into the existing Element, so other holders of that object see the
				// changes.
				if (!Editing)
				{
					Element = _innerElement;
				}
				else
				{
					Element.Name = _innerElement.Name;
					Element.ProgramName = _innerElement.ProgramName;
					Element.MaxItems = _innerElement.MaxItems;
					Element.Tags = _innerElement.Tags;
					Element.ReloadInterval = _innerElement.ReloadInterval;
					Element.ReloadState = _innerElement.ReloadState;
					Element.IsEnabled = _innerElement.IsEnabled;
				}

				Element.Connection = _innerConnection;
				Element.Columns = _innerElement.Columns;
				Element.Items = _innerElement.Items;

				Element.UpdateWithNewItemsListForControlBinding();

				DialogResult = true;
			};
			this.TryRun(action);
		}
		private void OnCancelButtonClick(object sender, RoutedEventArgs args)
		{
			Action action = () =>
			{
				DialogResult = false;
			};
			this.TryRun(action);
		}

		public void LoadConnection()
		{
			Action action = () =>
			{
				if (_innerConnection == null)
				{
					MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_CouldNotLoadConnection_ConnectionNotFound_"));
					return;
				}
				IpTextBox.Text = _innerConnection.PlcAddress;

				// The second comma-separated segment of Path is the slot: "1,3" shows 3, while a
				// path with no comma shows 0.
				string[] pathParts = _innerConnection.Path.Split(',');

				SlotTextBox.Text = pathParts.Length > 1 ? pathParts[1] : "0";
				PlcTypeComboBox.SelectedItem = _innerConnection.PlcType;
			};
			this.TryRun(action);

		}
		/// <summary>
		/// Decides whether an edited connection that other data sources share is updated for all of
		/// them or split off. The user is asked only when the package already has a connection with
		/// this Id that differs from the edit, and it is referenced by more than this data source.
		/// Example: references {A, B} while editing A asks, since the count is 2; references {A}
		/// while editing A does not ask. Update all keeps the Id, Create new renames the connection
		/// and clears its Id, and cancel or any result up to 0 returns false. In every case that
		/// does not ask, the connection is renamed after the data source.
		/// </summary>
		private bool UpdateConnection(ListElementInfo listElement, ConnectionInfo innerConnection)
		{
			List<string> listDatasources = Obdenix.Designer.Helpers.ConnectionManagerHelper.GetDatasourceReferences(innerConnection.Id);

			var existingConnection = MainWindow.Current?.ViewModel?.Package?.Connections?[innerConnection.Id];
			if (existingConnection != null)
			{
				if (!existingConnection.Equals(innerConnection))
				{
					if ((!listDatasources.Contains(listElement.Name) && listDatasources.Count > 0) || listDatasources.Count > 1)
					{
						string strDatasources = "";
						foreach (string s in listDatasources)
						{
							strDatasources += "\r\n" + s;
						}

						int button = MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + strDatasources,
						new Dictionary<string, int>() { { ResourcesHelper.GetValue("_General_UpdateAll"), 1 }, { ResourcesHelper.GetValue("_General_CreateNew"), 2 }, { ResourcesHelper.GetValue("_General_Cancel"), 0 } });

						if (button <= 0)
						{
							return false;
						}

						if (button == 2)
						{
							innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
							innerConnection.Id = null;
						}
					}
					else
					{
						_innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
					}
				}
				else
				{
					_innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
				}
			}
			else
			{
				_innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
			}

			return true;
		}
		private bool FormToInnerElement()
		{
			// A changed program name makes the cached tag map stale.
			if (!_innerElement.ProgramName.Equals(ProgramTextBox.Text))
			{
				_tagMap = null;
			}

			_innerElement.Name = NameTextBox.Text;
			_innerElement.ProgramName = ProgramTextBox.Text;

			ValidationResultCollection resultCollection = new ValidationResultCollection();
			// The flag is set only around Validate, so the element is checked without the existing
			// data source column check.
			ObjectContext.Set(ObjectContextID.DoNotCheckForExistingDataSourceColumns, true);
			_innerElement.Validate(resultCollection);
			ObjectContext.Set(ObjectContextID.DoNotCheckForExistingDataSourceColumns, false);

			// Errors block the caller; warnings below are only shown, and the method still returns
			// true.
			if (resultCollection.Errors.Count > 0)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
				sb.AppendLine();

				foreach (ValidationResult result in resultCollection.Errors)
				{
					sb.AppendLine(result.Message);
				}

				MessageBoxHelper.ShowError(this, sb.ToString());
				return false;
			}

			if (resultCollection.Warnings.Count > 0)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
				sb.AppendLine();

				foreach (ValidationResult result in resultCollection.Warnings)
				{
					sb.AppendLine(result.Message);
				}

				MessageBoxHelper.ShowWarning(this, sb.ToString());
			}
			return true;
		}
		private bool FormToInnerConnection()
		{
			string plcAddress = IpTextBox.Text;
			// Keeps the first comma-separated segment of the old path and replaces the rest with
			// the slot: path "1,0" with slot 2 becomes "1,2".
			string path = _innerConnection.Path.Split(',')[0] + "," + (SlotTextBox.Text ?? "0");
			// A selection that is not a libplctag PlcType falls back to the enum's default value.
			var plcType = PlcTypeComboBox.SelectedItem is libplctag.PlcType ? (libplctag.PlcType)PlcTypeComboBox.SelectedItem : default(libplctag.PlcType);

			// The comparison runs before the fields are overwritten; any change in address, path
			// or PLC type drops the cached tag map.
			if (!_innerConnection.PlcAddress.Equals(plcAddress) ||
				!_innerConnection.Path.Equals(path) ||
				_innerConnection.PlcType != plcType)
			{
				_tagMap = null;
			}

			_innerConnection.PlcAddress = plcAddress;
			_innerConnection.Path = path;
			_innerConnection.PlcType = plcType;

			ValidationResultCollection resultCollection = new ValidationResultCollection();

			_innerConnection.Validate(resultCollection);

			if (resultCollection.Errors.Count > 0)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
				sb.AppendLine();

				foreach (ValidationResult result in resultCollection.Errors)
				{
					sb.AppendLine(result.Message);
				}

				MessageBoxHelper.ShowError(this, sb.ToString());
				return false;
			}

			return true;
		}

		private bool RemoveTag(EthernetIpTagInfo tag)
		{
			bool tagRemoved = false;

			if (tag == null)
				throw new ArgumentNullException(nameof(tag));

			// A tag not in the collection returns false, but the preview columns are still
			// reloaded.
			if (_innerElement.Tags.Contains(tag))
			{
				tagRemoved = _innerElement.Tags.Remove(tag);
			}

			_elementInfoHelper.LoadEmptyPreviewColumns();

			return tagRemoved;
		}
		private bool ValidateTag(EthernetIpTagInfo tag, bool notifyErrors = true)
		{
			bool tagIsEmpty = string.IsNullOrEmpty(tag.Name);
			// The duplicate check compares names case-sensitively and skips the tag itself through
			// Equals. It only runs when the grid is bound to an EthernetIpTagInfoCollection.
			bool tagIsDuplicate = TagsGrid.ItemsSource is EthernetIpTagInfoCollection tags && tags.Where(p => !p.Equals(tag)).Any(p => p.Name.Equals(tag.Name));

			bool tagIsValid = !tagIsEmpty && !tagIsDuplicate;

			// With notifyErrors false the result is only computed: no messages are shown and no
			// column name is set.
			if (notifyErrors)
			{
				if (tagIsEmpty)
				{
					MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditRockwellDataDialog_TheTagNameMustNotBeEmpty_"));
				}
				else if (tagIsDuplicate)
				{
					MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditRockwellDataDialog_TheTagWithTheGivenNameIsAlreadyInUse_"));
				}
				else if (!tagIsValid)
				{
					SystemSounds.Exclamation.Play();
				}
				else if (tagIsValid)
				{
					// A valid tag gets its column name from the collection; if that throws, the
					// message is shown and the tag counts as invalid.
					try
					{
						if (TagsGrid.ItemsSource is EthernetIpTagInfoCollection items)
						{
							items.SetColumnName(tag);
						}
					}
					catch (Exception e)
					{
						MessageBoxHelper.ShowError(this, e.Message);
						return false;
					}
				}
			}
			return tagIsValid;
		}

		private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs args)
		{
			Action action = () =>
			{
				ProcessHelper.OpenPath(args.Uri.AbsoluteUri);
				args.Handled = true;
			};
			this.TryRun(action);
		}
		/// <summary>
		/// Marks the wheel event handled and raises a copy on the parent of the sender, whether it
		/// is a Panel or a Control, so an outer scroll container receives the scrolling.
		/// </summary>
		private void HandoverMouseWheel(object sender, MouseWheelEventArgs args)
		{
			try
			{
				if (!args.Handled)
				{
					args.Handled = true;
					var eventArg = new MouseWheelEventArgs(args.MouseDevice, args.Timestamp, args.Delta);
					eventArg.RoutedEvent = Mouse.MouseWheelEvent;
					eventArg.Source = sender;
					(((sender as Panel)?.Parent as UIElement) ?? (sender as Control)?.Parent as UIElement).RaiseEvent(eventArg);
				}
			}
			catch
			{
			}
		}
	}
}
