/*
 * A WPF dialog that creates or edits an OData list data source. When editing, it works on clones
 * of the passed element and its connection. The user picks a connection resource, loads entity
 * sets from the service metadata, chooses one set and some of its properties, and then loads
 * preview data. OnLoaded builds the helper over the working element. FormToElement copies the form
 * into the working element before entities or data are loaded and before OK commits. Any change to
 * the resource selector throws away all entity choices. OK either hands out the working element or
 * copies its fields onto the original.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data.OData;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Localization;
using Syncfusion.Windows.Tools.Controls;

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Obdenix.Designer {

	/// <summary>
	/// Interaction logic for EditOdataDataDialog.xaml
	/// </summary>
	public partial class EditOdataDataDialog : ObdenixWindow, ISharedConnectionDialog, INotifyPropertyChanged {
		/// <summary>
		/// Working copy the dialog edits. When editing it is a clone, so the original Element
		/// changes only when OK succeeds. For a new data source it is created in OnLoaded.
		/// </summary>
		private ODataListElementInfo _innerElement;
		/// <summary>
		/// Created once in OnLoaded over the working element and connection, and disposed in
		/// OnClosed. The button and selection handlers use it, so they rely on OnLoaded having run
		/// first.
		/// </summary>
		private ODataListElementInfoHelper _elementInfoHelper;
		/// <summary>
		/// Clone of the edited element's connection. It is null when the resource is not a
		/// ConnectionResourceInfo or has no connection. FormToElement later replaces it with the
		/// selector's connection.
		/// </summary>
		private ConnectionInfo _innerConnection;
		private ObservableCollection<ODataEntityPropertyInfo> _selectedEntitySetProperties;
		private ObservableCollection<ODataEntityPropertyInfo> _availableEntitySetProperties;

		/// <summary>
		/// True only when the constructor received a non-null element. It switches OnLoaded into
		/// restoring the form and OK into copying fields back.
		/// </summary>
		private bool Editing {
			get;
		}
		/// <summary>
		/// Holds the original element while editing. After OK on a new data source it holds the
		/// newly built working element.
		/// </summary>
		internal ODataListElementInfo Element {
			get;
			private set;
		}
		/// <summary>
		/// The <see cref="InnerConnection"/> object contains the <see cref="ConnectionInfo"/> to the current Connection Resource
		/// </summary>
		public ConnectionInfo InnerConnection {
			get { return _innerConnection; }
			set { _innerConnection = value; }
		}
		/// <summary>
		/// The <see cref="SelectedEntitySetProperties"/> object contains the list of all selected Entity Set Properties
		/// </summary>
		public ObservableCollection<ODataEntityPropertyInfo> SelectedEntitySetProperties {
			get { return _selectedEntitySetProperties; }
			set {
				_selectedEntitySetProperties = value;
				OnPropertyChanged(nameof(SelectedEntitySetProperties));
			}
		}
		/// <summary>
		/// The <see cref="AvailableEntitySetProperties"/> object contains a virtual list of all Options for Selecting Entity Set Properties
		/// </summary>
		public ObservableCollection<ODataEntityPropertyInfo> AvailableEntitySetProperties {
			get { return _availableEntitySetProperties; }
			set {
				_availableEntitySetProperties = value;
				OnPropertyChanged(nameof(AvailableEntitySetProperties));
			}
		}
		/// <summary>
		/// Cleared while OnLoaded restores the saved entity set. The selection-changed handler then
		/// does not replace the saved property choice with a select-all.
		/// </summary>
		private bool select = true;
		/// <summary>
		/// The two collections are created before InitializeComponent, so they already exist when
		/// the XAML loads. The reload indicator and its separator are hidden for Data-type
		/// packages.
		/// </summary>
		internal EditOdataDataDialog() {
			AvailableEntitySetProperties = new ObservableCollection<ODataEntityPropertyInfo>();
			SelectedEntitySetProperties = new ObservableCollection<ODataEntityPropertyInfo>();
			InitializeComponent();
			if (ObdenixProject.Package.Type == PackageInfoTypes.Data) {
				ReloadIndicator.Visibility = Visibility.Collapsed;
				ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
			}
		}
		/// <summary>
		/// Constructor for the EditOdataDataDialog
		/// </summary>
		/// <param name="element">The <see cref="ODataListElementInfo"/> object containing the ODataElement data can be null if new <see cref="object"/> is created</param>
		internal EditOdataDataDialog(ODataListElementInfo element) : this() {
			if (element == null) {
				return;
			}

			LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), nameof(Obdenix.Resources.EditOdataDataDialog_EditODataData));
			Editing = true;
			_innerElement = (ODataListElementInfo)element.Clone();
			_innerConnection = (_innerElement.Resource as ConnectionResourceInfo)?.Connection?.Clone() as ConnectionInfo;
			Element = element;
		}
		private void OnLoaded(object sender, RoutedEventArgs e) {

			this.TryRun(() => {

				// A null element here means create mode, so a fresh element is built before the
				// helper wraps it.
				if (_innerElement == null) {
					_innerElement = new ODataListElementInfo();
				}

				if (_elementInfoHelper == null) {
					_elementInfoHelper = new ODataListElementInfoHelper(_innerElement, _innerConnection);
				}

				ODataListColumnsGrid.InfoHelper = _elementInfoHelper;

				ReloadIndicator.SetElement(_innerElement);

				// Restores every form field from the working copy. The name is locked while
				// editing, so the duplicate-name check in OK is skipped for edits.
				if (Editing) {
					ResourceSelector.ResourceToForm(_innerElement.Resource);
					ResourceSelector.InnerConnection = InnerConnection;
					_elementInfoHelper.InitDataTable();
					NameTextBox.Text = _innerElement.Name;
					NameTextBox.IsEnabled = false;
					if (_innerElement.EntitySets != null) {
						ODataListEntitySetComboBox.IsEnabled = true;
						ODataListEntitySetComboBox.ItemsSource = _innerElement.EntitySets;
						select = false;
						// Requires the saved selected entity set's name to appear among
						// EntitySets. The match is by Name, because the selected set and the list
						// entries need not be the same objects.
						ODataListEntitySetComboBox.SelectedItem = _innerElement.EntitySets.First(x => x.Name == _innerElement.SelectedEntitySet.Name);
						select = true;
						// Passing false marks only the properties saved on the element, instead of
						// all of them.
						SetEntityPropertyComboBox(false);
					}
					// MaxItems is stored as a string. For example "50" gives 50, while an empty or
					// non-numeric value gives 0.
					MaxRowsTextBox.MaxRows = int.TryParse(_innerElement.MaxItems, out var temp) ? temp : 0;
					ODataListFilterTextBox.Text = _innerElement.FilterString;
					_elementInfoHelper.CreateODataQueryUrl();
				}
				else {

					NameTextBox.Focus();
				}

				// The ValueChanged handler is attached after LoadConnection. Any change raised by
				// that initial load therefore does not reset the restored entity set.
				ResourceSelector.LoadConnection();
				ResourceSelector.ValueChanged += ResourceSelectorValueChanged;

				ResourceSelector.SourceTypeCombo.IsEnabled = false;
				ResourceSelector.MethodPanel.Visibility = Visibility.Collapsed;
			});
		}

		/// <summary>
		/// A new resource invalidates the entity sets, the chosen properties, the column grid and
		/// the preview, so all are cleared.
		/// </summary>
		private void ResourceSelectorValueChanged(object sender, EventArgs e) {
			ResetEntities();
			ODataListColumnsGrid.Clear();
			_elementInfoHelper.ClearPreviewData();
		}

		/// <summary>
		/// Checks run in order: resource validity, then syncing the form, then an entity set and at
		/// least one property. Only after that is the preview fetched. Any failure clears the
		/// preview, so OK's preview check cannot pass on stale data.
		/// </summary>
		private async void LoadDataButtonClick(object sender, RoutedEventArgs e)
		{
			try {
				if (!ResourceSelector.Validate(out var validationMessage))
				{
					_elementInfoHelper.ClearPreviewData();
					MessageBoxHelper.ShowError(this, validationMessage);
					return;
				}
				FormToElement();

				var errors = new ValidationResultCollection();
				if (_innerElement.SelectedEntitySet == null) {
					errors.AddError(ResourcesHelper.GetValue("ODataListElementInfo_EntitySetMustBeDefinedForODataList_"));
				}
				// Both a null collection and an empty one count as no property chosen.
				if (_innerElement.SelectedProperties == null || _innerElement.SelectedProperties.Count <= 0) {
					errors.AddError(ResourcesHelper.GetValue("ODataListElementInfo_EntityPropertyMustBeDefinedForODataList_"));
				}
				if (errors.Errors.Count > 0) {
					var errorMessage = new StringBuilder();
					errorMessage.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
					errorMessage.AppendLine();
					foreach (var error in errors.Errors) {
						errorMessage.AppendLine(error.Message);
					}

					MessageBoxHelper.ShowError(this, errorMessage.ToString());
					_elementInfoHelper.ClearPreviewData();
					return;
				}

				(await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditOdataDataDialog_LoadingODataData"), async cancellationToken => {
					// Runs under TaskRunner with a loading message and a cancellation token.
					// ConfigureAwait(true) keeps the continuation on the UI thread, where the
					// Handle callback shows message boxes.
					await _elementInfoHelper.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true);
				}).ConfigureAwait(true)).Handle(() => {
					// The Handle callback validates the whole working element and clears the
					// preview when any errors are reported.
					var validationMessages = new ValidationResultCollection();
					_innerElement.Validate(validationMessages);
					if (validationMessages.Errors.Count > 0)
					{
						var message = new StringBuilder();
						message.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
						message.AppendLine();
						foreach (var error in validationMessages.Errors)
						{
							message.AppendLine(error.Message);
						}
						MessageBoxHelper.ShowError(this, message.ToString());
						_elementInfoHelper.ClearPreviewData();
					}
				});
			}
			catch (Exception e2) {
				// Any exception clears the preview before the error is shown.
				_elementInfoHelper.ClearPreviewData();
				MessageBoxHelper.ShowError(this, e2);
			}
		}

		/// <summary>
		/// Resets all entity choices before fetching, so a failed or empty metadata load leaves
		/// both combo boxes disabled. The entity-set box is enabled only when at least one set was
		/// returned.
		/// </summary>
		private async void LoadEntitiesButtonClick(object sender, RoutedEventArgs e) {
			try {
				ResourceSelector.SourceTypeCombo.IsEnabled = false;
				ResourceSelector.MethodPanel.Visibility = Visibility.Collapsed;
				ResetEntities();

				FormToElement();

				(await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditOdataDataDialog_LoadingMetadata_"), async cancellationToken => {
					await _elementInfoHelper.GetEntitySets(cancellationToken).ConfigureAwait(true);
				}).ConfigureAwait(true)).Handle();
				if (_innerElement.EntitySets != null && _innerElement.EntitySets.Count > 0) {
					ODataListEntitySetComboBox.IsEnabled = true;
					ODataListEntitySetComboBox.ItemsSource = _innerElement.EntitySets;
				}
			}
			catch (Exception e2) {
				MessageBoxHelper.ShowError(this, e2);
			}
		}

		/// <summary>
		/// Choosing a new set selects all of its properties. This is skipped while the select flag
		/// is cleared during OnLoaded.
		/// </summary>
		private void OnODataListEntitySetSelectionChanged(object sender, RoutedEventArgs e) {
			try {
				if (ODataListEntitySetComboBox.SelectedItem is ODataEntitySetInfo entitySetInfo && select) {
					_innerElement.SelectedEntitySet = entitySetInfo;
					SetEntityPropertyComboBox(true);
				}
			}
			catch (Exception e2) {
				MessageBoxHelper.ShowError(this, e2);
			}
		}

		/// <summary>
		/// Rebuilds SelectedProperties from the combo box's current selection on every change,
		/// replacing the previous collection.
		/// </summary>
		private void OnODataListEntityPropertySelectionChanged(object sender, RoutedEventArgs e) {
			_innerElement.SelectedProperties = new ODataEntityPropertyInfoCollection();
			foreach (ODataEntityPropertyInfo item in ODataListEntityPropertyComboBox.SelectedItems) {
				_innerElement.SelectedProperties.Add(item);
			}
		}

		/// <summary>
		/// Checks run in order: name, loaded preview, resource, form sync, then a duplicate name
		/// (create mode only), then connection sharing. Any failed check returns and leaves the
		/// dialog open.
		/// </summary>
		private void OnOKButtonClick(object sender, RoutedEventArgs e) {

			this.TryRun(() => {
				if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var cleanedName)) {
					// The message depends on the trimmed length. For example, "a " trims to length
					// 1 and gets the too-short text, while longer invalid names get the
					// invalid-characters text.
					MessageBoxHelper.Show(this, NameTextBox.Text.Trim().Length < 2 ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas") : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
					return;
				}
				// The cleaned name is written back before FormToElement, so the element stores the
				// cleaned form.
				NameTextBox.Text = cleanedName;

				if (_elementInfoHelper.LastPreviewData == null || !_elementInfoHelper.LastPreviewData.HasData()) {
					MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
					return;
				}
				if (!ResourceSelector.Validate(out var validationMessage)) {
					MessageBoxHelper.ShowError(this, validationMessage);
					return;
				}
				FormToElement();

				var data = ObdenixProject.Package.Data;
				// A non-null lookup in the package's Elements means the name is already taken.
				if (!Editing && data.Elements[NameTextBox.Text] != null) {
					MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheObjectNameIsAlreadyInUse_"));
					return;
				}

				// A false result means the user cancelled the connection question, so the dialog
				// stays open.
				if (!UpdateConnection(_innerElement, _innerConnection)) return;


				// Attaches the connection, possibly renamed or with its Id reset by
				// UpdateConnection, to the element's resource.
				if (_innerElement.Resource is ConnectionResourceInfo con) con.Connection = _innerConnection;

				// In create mode the working element itself becomes Element.
				if (Editing == false) {
					_innerElement.Name = cleanedName;
					Element = _innerElement;
					DialogResult = true;
					return;
				}

				// In edit mode the fields are copied onto the original object, so other code
				// holding it sees the changes. Columns and Items are cleared and refilled.
				// EntitySets, the selections and Resource are assigned by reference.
				Element.Name = _innerElement.Name;
				Element.Columns.Clear();
				Element.Columns.AddRange(_innerElement.Columns);
				Element.ReloadInterval = _innerElement.ReloadInterval;
				Element.ReloadState = _innerElement.ReloadState;
				Element.IsEnabled = _innerElement.IsEnabled;
				Element.MaxItems = _innerElement.MaxItems;
				Element.EntitySets = _innerElement.EntitySets;
				Element.SelectedEntitySet = _innerElement.SelectedEntitySet;
				Element.SelectedProperties = _innerElement.SelectedProperties;
				Element.ODataQueryUrl = _innerElement.ODataQueryUrl;
				Element.FilterString = _innerElement.FilterString;
				Element.Items.Clear();
				Element.Items.AddRange(_innerElement.Items);
				Element.Value = _innerElement.Value;
				Element.Resource = _innerElement.Resource;

				DialogResult = true;
			});
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e) {
			DialogResult = false;
		}
		private void OnClosed(object sender, EventArgs e) {
			try {
				// Errors while disposing the helper are logged rather than raised from the Closed
				// event.
				_elementInfoHelper.Dispose();
			}
			catch (Exception ex) {
				LogHelper.Error(ex);
			}
		}
		/// <summary>
		/// Pushes the name, resource, row limit and filter from the form into the working element.
		/// </summary>
		private void FormToElement() {
			// A failed validation shows the message and stops the method. The method also exits
			// early when FormToResource returns null.
			if (!ResourceSelector.Validate(out string validationMessage)) {
				MessageBoxHelper.ShowError(this, validationMessage);
				return;
			}
			var resource = ResourceSelector.FormToResource();
			if (resource == null) {
				return;
			}

			// The chained assignment points the dialog field and the helper at the same connection
			// object as the selector.
			_innerConnection = _elementInfoHelper.InnerConnection = ResourceSelector.InnerConnection;

			_innerElement.Name = NameTextBox.Text;
			_innerElement.Resource = resource;
			// Stored as a string. For example, 100 becomes "100", which OnLoaded parses back.
			_innerElement.MaxItems = MaxRowsTextBox.MaxRows.ToString();
			_innerElement.FilterString = ODataListFilterTextBox.Text;

		}

		/// <summary>
		/// Clears the combo boxes, the element's entity data and the grid. The two property
		/// collections are cleared in place, so their bindings keep the same objects.
		/// </summary>
		private void ResetEntities() {
			ODataListEntitySetComboBox.ItemsSource = null;
			ODataListEntitySetComboBox.IsEnabled = false;
			ODataListEntityPropertyComboBox.ItemsSource = null;
			ODataListEntityPropertyComboBox.IsEnabled = false;
			_innerElement.SelectedEntitySet = null;
			_innerElement.SelectedProperties = null;
			_innerElement.EntitySets = null;
			AvailableEntitySetProperties.Clear();
			SelectedEntitySetProperties.Clear();
			ODataListColumnsGrid.Clear();
		}

		/// <summary>
		/// Scan for any Selected Properties and cascade back to the virtual available list
		/// </summary>
		/// <param name="selectAll"></param>
		private void SetEntityPropertyComboBox(bool selectAll) {
			// An empty property list returns before the collections are replaced.
			if (_innerElement.SelectedEntitySet.EntityProperties?.Count <= 0) {
				return;
			}

			// New collections are assigned through the setters, which raise PropertyChanged for
			// bindings.
			AvailableEntitySetProperties = new ObservableCollection<ODataEntityPropertyInfo>();
			SelectedEntitySetProperties = new ObservableCollection<ODataEntityPropertyInfo>();

			ODataListEntityPropertyComboBox.IsEnabled = true;
			foreach (var property in _innerElement.SelectedEntitySet.EntityProperties) {
				// Properties are matched by Name against the saved selection. For example, saved
				// {Id, Name} on an entity with {Id, Name, Price} selects Id and Name, while all
				// three become available.
				if (selectAll || (_innerElement.SelectedProperties != null && _innerElement.SelectedProperties.Any(x => x.Name == property.Name))) {
					SelectedEntitySetProperties.Add(property);
				}
				AvailableEntitySetProperties.Add(property);
			}
			ODataListEntityPropertyComboBox.ItemsSource = AvailableEntitySetProperties;
			ODataListEntityPropertyComboBox.SelectedItems = SelectedEntitySetProperties;
		}
		/// <summary>
		/// Pushes the dialog's current connection into the selector and reloads it there.
		/// </summary>
		public void LoadConnection() {
			ResourceSelector.InnerConnection = _innerConnection;
			ResourceSelector.LoadConnection();
		}
		/// <summary>
		/// Check if any missing datasources uses this OData Connection and asks the user if they want to update the OData Connection for those datasources.
		/// If the user chooses to create a new connection, the connection gets a new name and its id is reset.
		/// Otherwise, when no question was asked, the connection name is taken from the datasource.
		/// </summary>
		/// <param name="listElement">The list element to apply the OData Connection to if needed</param>
		/// <param name="innerConnection">The OData Connection to apply to the used datasources</param>
		/// <returns>True unless cancel is pressed</returns>
		private bool UpdateConnection(ListElementInfo listElement, ConnectionInfo innerConnection)
		{
			// If there is no connection we can't do anything else about it
			if (innerConnection == null) return true;
			// Gets the data source names returned for this connection's Id. When called from OK,
			// the parameter and _innerConnection are the same object, so the default rename at the
			// end affects the parameter too.
			var missingDataSources = ConnectionManagerHelper.GetDatasourceReferences(innerConnection.Id);
			// Looks up the connection stored in the package under the same Id. The
			// null-conditional chain gives null if any link is missing, which skips the question.
			var currentConnection = MainWindow.Current?.ViewModel?.Package?.Connections?[innerConnection.Id];
			// Changed Connection
			if (currentConnection != null && !currentConnection.Equals(innerConnection)) {
				// if datasource is updated AND any datasources already exists use this connection, 
				// OR if the datasource is NOT updated AND there are more than one datasource using this connection
				if ((!missingDataSources.Contains(listElement.Name) && missingDataSources.Count > 0) || missingDataSources.Count > 1) {
					// Reached when another data source shares the changed connection. For example,
					// with references {A, B} and an element named A, or with {B} and element A,
					// the user is asked. With only {A} and element A, no question is asked.
					var datasources = "";
					foreach (var datasource in missingDataSources) {
						datasources += "\r\n" + datasource;
					}
					// The buttons map to 1 for update all, 2 for create new and 0 for cancel. Any
					// result of 0 or less is treated as cancel.
					var result = MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + datasources, new() {
						{ResourcesHelper.GetValue("_General_UpdateAll"), 1 },
						{ResourcesHelper.GetValue("_General_CreateNew"), 2 },
						{ResourcesHelper.GetValue("_General_Cancel"), 0 }
					});
					// Cancel
					if (result <= 0) return false;
					// CreateNew
					if (result == 2) {
						// Creating new renames the connection after the element and clears its Id,
						// so it is no longer tied to the shared connection.
						innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
						innerConnection.Id = null;
					}
					// Update all and create new both return here and skip the default rename
					// below.
					return true;
				}
			}
			// Default: update the name of the connection to match the element so that the UpdateConnectionDialog uses this name
			_innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
			return true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised by the two collection setters so bindings pick up a replaced collection.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
