/*
 * Edits an existing SharePoint list data source or creates a new one, with a Microsoft Graph
 * connection attached. The dialog works on copies: the constructor clones the element being
 * edited, and OnLoaded clones its connection or creates new objects. A helper object, shared with
 * the grid, fetches sites, lists, columns and preview data into the working element. Before each
 * fetch, FormToElement validates the form and copies it into that working element. Selection
 * handlers chain the loads from site to lists to columns, and OK either adopts the working element
 * or copies its values back onto the original.
 */
namespace Obdenix.Designer
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Navigation;

	using Obdenix.Common.Helpers;
	using Obdenix.Designer.ConnectionManager;
	using Obdenix.Designer.Controls;
	using Obdenix.Designer.Core;
	using Obdenix.Designer.DataModels;
	using Obdenix.Designer.Helpers;
	using Obdenix.Designer.Helpers.ElementInfoHelpers;
	using Obdenix.Localization;

	using Syncfusion.Windows.Tools.Controls;

	/// <summary>
	/// Interaction logic for EditMicrosoftSharepointDataDialog.xaml
	/// </summary>
	public partial class EditMicrosoftSharepointDataDialog : ISharedConnectionDialog
	{
		/// <summary>
		/// Stays false until OnLoaded finishes, and every selection handler returns early while it
		/// is false, so filling the combo boxes during load starts no fetches.
		/// </summary>
		private Boolean _init;

		/// <summary>
		/// Exposes the working connection as a ConnectionInfo; the setter casts, so assigning a
		/// ConnectionInfo of another type throws InvalidCastException.
		/// </summary>
		public ConnectionInfo InnerConnection
        {
            get => this._innerConnection;
			set => this._innerConnection = (MicrosoftGraphConnectionInfo)value;
        }

		/// <summary>
		/// Indicates whether edit an element or adding a new element
		/// </summary>
		internal Boolean Editing { get; }

		/// <summary>
		/// Gets element information
		/// </summary>
		internal MicrosoftSharepointListElementInfo Element { get; private set; }

		/// <summary>
		/// Working copy that the form and helper change; when editing, the original Element is only
		/// written in the OK handler.
		/// </summary>
		private MicrosoftSharepointListElementInfo _innerElement;

		/// <summary>
		/// Working connection, handed both to the connection control and to the helper.
		/// </summary>
		private MicrosoftGraphConnectionInfo _innerConnection;

		/// <summary>
		/// Created once and shared with TeamsGrid; LoadConnection keeps its Connection pointing at
		/// the current working connection.
		/// </summary>
		private MicrosoftSharepointListElementInfoHelper _elementInfoHelper;

		/// <summary>
		/// CTOR
		/// </summary>
		internal EditMicrosoftSharepointDataDialog()
		{
			this.InitializeComponent();
			// For Data packages the reload indicator and its separator are hidden.
			if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
			{
				this.ReloadIndicator.Visibility = Visibility.Collapsed;
				this.ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// CTOR
		/// </summary>
		/// <param name="element"></param>
		internal EditMicrosoftSharepointDataDialog(MicrosoftSharepointListElementInfo element) : this()
		{
			// A null element leaves the dialog in add mode: Editing stays false, the title is
			// unchanged and nothing is cloned.
			if (element == null)
			{
				return;
			}
			LocalizationManager.SetResourceValue(LocalizationManager.Property(this, Window.TitleProperty), "EditMicrosoftSharepointDataDialog_EditSharepointData");
			this.Editing = true;
			this.Element = element;
			// Cloned so that Cancel leaves the original element untouched.
			this._innerElement = (MicrosoftSharepointListElementInfo)this.Element.Clone();
		}

		private void OnLoaded(Object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// In add mode no clone exists yet, so an empty element is created here.
				if (this._innerElement == null)
				{
					this._innerElement = new MicrosoftSharepointListElementInfo();
				}
				// Uses a clone of the element's connection, or a new one when there is none or it
				// is not a Graph connection.
				this._innerConnection = this._innerElement?.Connection?.Clone() as MicrosoftGraphConnectionInfo ?? new MicrosoftGraphConnectionInfo();
				if (this._elementInfoHelper == null)
				{
					this._elementInfoHelper = new MicrosoftSharepointListElementInfoHelper(this._innerElement, this._innerConnection);
				}
				this.TeamsGrid.InfoHelper = this._elementInfoHelper;
				this.ReloadIndicator.SetElement(this._innerElement);

				if (this.Editing)
				{
					// Editing path: the helper's data table is initialised, the name box is
					// disabled so the source keeps its name, and the controls are filled from the
					// element.
					this._elementInfoHelper.InitDataTable();
					this.NameTextBox.IsEnabled = false;
					this.ElementToForm();
				}
				else
				{
					// Placeholder until OK, which replaces it with the working element in add
					// mode.
					this.Element = new MicrosoftSharepointListElementInfo();
					this.NameTextBox.Focus();

				}
				// Runs after the helper exists, so it only re-points the helper; _init is set last
				// so later selection changes trigger fetches.
				this.LoadConnection();
				this._init = true;
			});
		}

		private async void OnLoadDataButtonClickAsync(Object sender, RoutedEventArgs e)
		{
			try
			{
				// Passing true also requires a selected site and list before preview data is
				// requested.
				if (this.FormToElement(true) == false)
				{
					return;
				}
				// The preview fetch runs through TaskRunner with a loading message; the callback
				// given to Handle validates the working element and, if errors exist, shows all
				// their messages in one box and clears the preview.
				await Core.TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"), this._elementInfoHelper.GetPreviewDataAsync).ConfigureAwait(true)
				.Handle(() =>
				{
					ValidationResultCollection validationResultCollection = new ValidationResultCollection();
					this._innerElement.Validate(validationResultCollection);
					if (validationResultCollection.Errors.Count > 0)
					{
						StringBuilder sb = new StringBuilder();
						sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
						sb.AppendLine();
						foreach (ValidationResult validationResult in validationResultCollection.Errors)
						{
							sb.AppendLine(validationResult.Message);
						}
						MessageBoxHelper.ShowError(this, sb.ToString());
						this._elementInfoHelper.ClearPreviewData();
					}
				});

			}
			catch (Exception exception)
			{
				// Any exception also clears the preview, so no partial data stays displayed.
				this._elementInfoHelper.ClearPreviewData();
				MessageBoxHelper.ShowError(this, exception);
			}
		}

		private void OnOKButtonClick(Object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// Checks name uniqueness and the connection form, but not site or list selection.
				if (this.FormToElement() == false)
				{
					return;
				}
				// The name's format is checked only after its uniqueness.
				if (ConvertHelper.IsElementNameValid(this.NameTextBox.Text) == false)
				{
					MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
					return;
				}

				this._innerElement.Name = this.NameTextBox.Text;

				// A connection whose Id is not among the package's connections gets a name built
				// from the element name; a connection already in the package keeps its name.
				if (MainWindow.Current?.ViewModel?.Package?.Connections?[this.InnerConnection.Id] == null)
				{
					this._innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(this._innerElement.Name);
				}

				// Current combo selections and their item sources are written to Element; a
				// selection of another type leaves the stored value unchanged.
				if (this.SharepointSitesComboBox.SelectedItem is MicrosoftSharepointSiteInfo selectedSiteInfo)
				{
					this.Element.SelectedSiteID = selectedSiteInfo.Id;
				}

				if (this.SharepointListsComboBox.SelectedItem is MicrosoftSharepointListInfo selectedListInfo)
				{
					this.Element.SelectedListID = selectedListInfo.Id;
				}

				if (this.SharepointSitesComboBox.ItemsSource is MicrosoftSharepointSiteInfoCollection sites)
				{
					this.Element.MicrosoftSharepointSiteInfoCollection = sites;
				}

				if (this.SharepointListsComboBox.ItemsSource is MicrosoftSharepointListInfoCollection collection)
				{
					this.Element.MicrosoftSharepointListInfoCollection = collection;
				}

				// Only SetSortDropDown sets this ItemsSource, from a List<string>; it is null when
				// no columns were loaded.
				this.Element.MicrosoftSharepointListColumns = (List<string>)this.SortByColumnComboBox.ItemsSource;

				// The selected item's Tag is parsed as the enum, and a missing or unknown tag
				// falls back to SharepointList.
				this.Element.MicrosoftSharepointListType = Enum.TryParse((this.SharepointListType.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString(), out MicrosoftSharepointListType listType) ? listType : MicrosoftSharepointListType.SharepointList;

				this._innerElement.Connection = this._innerConnection;

				// Add mode: the working element itself becomes the result.
				if (this.Editing == false)
				{
					this.Element = this._innerElement;
					this.DialogResult = true;
					return;
				}

				// copy

				this.Element.Columns.Clear();
				// Edit mode copies values onto the original instance field by field, so existing
				// references to Element see the changes; Columns and Items are cleared and then
				// refilled from the working copy.
				this.Element.Columns.AddRange(this._innerElement.Columns);

				this.Element.ReloadInterval = this._innerElement.ReloadInterval;
				this.Element.ReloadState = this._innerElement.ReloadState;
				this.Element.IsEnabled = this._innerElement.IsEnabled;
				this.Element.Name = this._innerElement.Name;
				this.Element.Connection = this._innerElement.Connection;

				this.Element.TranslateLookup = this._innerElement.TranslateLookup;

				this.Element.IsAscendingOrder = this._innerElement.IsAscendingOrder;
				this.Element.SortColumnName = this._innerElement.SortColumnName;
				// Read straight from the control with the invariant culture, so 1000 is stored as
				// "1000" with no group separator.
				this.Element.MaxItems = this.MaxRowsTextBox.MaxRows.ToString(CultureInfo.InvariantCulture);

				this.Element.Items.Clear();
				this.Element.Items.AddRange(this._innerElement.Items);

				this.DialogResult = true;
			});
		}

		private void OnCancelButtonClick(Object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		/// <summary>
		/// Validate and copy form to element
		/// </summary>
		/// <returns>Result of validation.</returns>
		private Boolean FormToElement(Boolean verifyDetails = false)
		{
			// Returns false after showing a message, or when the connection control rejects its
			// form; on success the working element and connection hold the current form values.
			DataInfo data = ObdenixProject.Package.Data;
			if (this.Editing)
			{
				// When editing, the element itself is left out, so keeping its own name is not a
				// duplicate; the comparison ignores case, so "Sales" clashes with "sales".
				IList<DataElementInfo> existedElements = data.Elements.Where(e => !e.Equals(this.Element)).ToList();
				if (existedElements.IsUnique(this.NameTextBox.Text, e => e.Name, StringComparison.OrdinalIgnoreCase) == false)
				{
					MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
					return false;
				}
			}
			else
			{
				// In add mode any element found by the name indexer counts as a clash.
				if (data.Elements[this.NameTextBox.Text] != null)
				{
					MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
					return false;
				}
			}

			// .Value requires the check boxes to be checked or unchecked, not indeterminate.
			this._innerElement.TranslateLookup = this.TranslateLookupCheckBox.IsChecked.Value;
			this._innerElement.IsAscendingOrder = this.IsAscendingOrderCheckbox.IsChecked.Value;
			this._innerElement.SortColumnName = this.SortByColumnComboBox.SelectedItem?.ToString();
			this._innerElement.MaxItems = this.MaxRowsTextBox.MaxRows.ToString(CultureInfo.InvariantCulture);
			this._innerElement.MicrosoftSharepointListType = Enum.TryParse((this.SharepointListType.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString(), out MicrosoftSharepointListType listType) ? listType : MicrosoftSharepointListType.SharepointList;

			// The control returns the updated connection, or null when its fields are invalid; the
			// result passes through the casting InnerConnection setter.
			MicrosoftGraphConnectionInfo connection = this.MicrosoftGraphConnectionControl.FormToElement(this._innerConnection);
			if (connection == null)
			{
				return false;
			}
			this.InnerConnection = connection;

			// Only the preview asks for these checks; the selection handlers pass false because
			// the ids are still being chosen.
			if (verifyDetails)
			{
				if (this._innerElement.SelectedSiteID == null)
				{
					MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditMicrosoftSharepointDataDialog_Please_Select_A_Sharepoint_Site"));
					return false;
				}

				if (this._innerElement.SelectedListID == null)
				{
					MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditMicrosoftSharepointDataDialog_Please_Select_A_Sharepoint_List"));
					return false;
				}
			}

			return true;
		}

		private void ElementToForm()
		{
			// The name comes from Element and the rest mostly from the working clone; both hold
			// the same values at load.
			this.NameTextBox.Text = this.Element.Name;

			// A combo box is enabled and filled only when the saved collection is non-empty; the
			// selection is matched by id and stays null if the saved id is not present.
			if (this._innerElement.MicrosoftSharepointSiteInfoCollection != null && this._innerElement.MicrosoftSharepointSiteInfoCollection.Count > 0)
			{
				this.SharepointSitesComboBox.IsEnabled = true;

				this.SharepointSitesComboBox.ItemsSource = this._innerElement.MicrosoftSharepointSiteInfoCollection;
				this.SharepointSitesComboBox.SelectedItem = ((MicrosoftSharepointSiteInfoCollection)this.SharepointSitesComboBox.ItemsSource).FirstOrDefault(x => x.Id == this._innerElement.SelectedSiteID);
			}

			if (this._innerElement.MicrosoftSharepointListInfoCollection != null && this._innerElement.MicrosoftSharepointListInfoCollection.Count > 0)
			{
				this.SharepointListsComboBox.IsEnabled = true;

				this.SharepointListsComboBox.ItemsSource = this._innerElement.MicrosoftSharepointListInfoCollection;
				this.SharepointListsComboBox.SelectedItem = ((MicrosoftSharepointListInfoCollection)this.SharepointListsComboBox.ItemsSource).FirstOrDefault(x => x.Id == this._innerElement.SelectedListID);
			}

			this.TranslateLookupCheckBox.IsChecked = this.Element.TranslateLookup;
			this.IsAscendingOrderCheckbox.IsChecked = this.Element.IsAscendingOrder;
			// A MaxItems value that cannot be parsed shows as 0.
			this.MaxRowsTextBox.MaxRows = Int32.TryParse(this._innerElement.MaxItems, out Int32 rows) ? rows : 0;

			// Sets SharepointListType
			this.SharepointListType.SelectedItem = this.SharepointListType.Items.OfType<System.Windows.Controls.ComboBoxItem>()
					.FirstOrDefault(item => item.Tag?.ToString() == this._innerElement.MicrosoftSharepointListType.ToString());

			// The sort list and the list label are refreshed from the working element.
			this.SetSortDropDown();
			this.SetSharepointListTypeDropDown();
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Opens the link through ProcessHelper and marks the event handled, so the hyperlink
			// does no navigation of its own.
			ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
			e.Handled = true;
		}

		/// <summary>
		/// Load connection information to form. Use the inner connection to load connection
		/// </summary>
		public void LoadConnection()
		{
			// Loads the working connection into the control, then creates the helper or points the
			// existing one at that connection.
			this.MicrosoftGraphConnectionControl.LoadConnection(this._innerConnection);
			if (this._elementInfoHelper == null)
			{
				this._elementInfoHelper = new MicrosoftSharepointListElementInfoHelper(this._innerElement, this._innerConnection);
			}
			else
			{
				this._elementInfoHelper.Connection = this._innerConnection;
			}
		}

		private async void OnRetrieveSharepointSitesClick(Object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.FormToElement(false) == false)
				{
					return;
				}
				// Cleared before the fetch so an old site list is not shown; refilled only if the
				// helper stored a non-empty collection.
				this.SharepointSitesComboBox.ItemsSource = null;
				// Failures are reported inside Handle, so execution continues
				// to the check below even when loading fails.
				await Core.TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"), this._elementInfoHelper.GetSharepointSites).ConfigureAwait(true)
				.Handle();

				if (this._innerElement.MicrosoftSharepointSiteInfoCollection != null && this._innerElement.MicrosoftSharepointSiteInfoCollection.Count > 0)
				{
					this.SharepointSitesComboBox.IsEnabled = true;
					this.SharepointSitesComboBox.ItemsSource = this._innerElement.MicrosoftSharepointSiteInfoCollection;
				}
			}
			catch (Exception exception)
			{
				MessageBoxHelper.ShowError(this, exception);
			}
		}

		/// <summary>
		/// Choosing a site stores its id, clears the list combo and fetches that site's lists.
		/// </summary>
		private async void SharepointSitesComboBox_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			try
			{
				if (this._init == false)
				{
					return;
				}

				if (this.FormToElement(false) == false)
				{
					return;
				}

				if (this.SharepointSitesComboBox.SelectedItem is MicrosoftSharepointSiteInfo)
				{
					this._innerElement.SelectedSiteID = ((MicrosoftSharepointSiteInfo)this.SharepointSitesComboBox.SelectedItem).Id;
				}

				this.SharepointListsComboBox.ItemsSource = null;
				// The helper reads the site id just stored on the working element.
				await Core.TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"), this._elementInfoHelper.GetSharepointLists).ConfigureAwait(true)
				.Handle();

				if (this._innerElement.MicrosoftSharepointListInfoCollection != null && this._innerElement.MicrosoftSharepointListInfoCollection.Count > 0)
				{
					this.SharepointListsComboBox.IsEnabled = true;
					this.SharepointListsComboBox.ItemsSource = this._innerElement.MicrosoftSharepointListInfoCollection;
				}

			}
			catch (Exception exception)
			{
				MessageBoxHelper.ShowError(this, exception);
			}
		}
		/// <summary>
		/// Choosing a list stores its id, fetches its columns and rebuilds the sort drop-down; a
		/// selection that is not a list does nothing.
		/// </summary>
		private async void SharepointListsComboBox_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			try
			{
				if (this._init == false)
				{
					return;
				}

				if (this.FormToElement(false) == false)
				{
					return;
				}

				if (this.SharepointListsComboBox.SelectedItem is MicrosoftSharepointListInfo listInfo)
				{
					this._innerElement.SelectedListID = listInfo.Id;

					await Core.TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"), this._elementInfoHelper.GetSharepointListsColumns).ConfigureAwait(true)
					.Handle();

					this.SetSortDropDown();
				}

			}
			catch (Exception exception)
			{
				MessageBoxHelper.ShowError(this, exception);
			}
		}

		private void SetSortDropDown()
		{
			// With no columns, the previous ItemsSource and selection are left as they are.
			if (this._innerElement.MicrosoftSharepointListColumns != null && this._innerElement.MicrosoftSharepointListColumns.Count > 0)
			{
				this.SortByColumnComboBox.ItemsSource = this._innerElement.MicrosoftSharepointListColumns;
				// Reselects the saved sort column by exact match; null if it is absent.
				this.SortByColumnComboBox.SelectedItem = this._innerElement.MicrosoftSharepointListColumns.FirstOrDefault(c => c == this._innerElement.SortColumnName);
			}
		}

		/// <summary>
		/// A type change stores the new type, relabels the list field and reloads lists for the
		/// selected site, if any.
		/// </summary>
		private async void SharepointListTypeComboBox_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (this._init == false)
			{
				return;
			}

			if (this._innerElement != null)
			{
				this._innerElement.MicrosoftSharepointListType = (MicrosoftSharepointListType)Enum.Parse(typeof(MicrosoftSharepointListType), (this.SharepointListType.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as String ?? String.Empty);
				this.SetSharepointListTypeDropDown();

				// Lists are refetched only when the selected site matches the stored site id.
				if (this.SharepointSitesComboBox.SelectedItem is MicrosoftSharepointSiteInfo siteInfo && this._innerElement.SelectedSiteID != null && siteInfo.Id == this._innerElement.SelectedSiteID)
				{
					this.SharepointListsComboBox.ItemsSource = null;
					await Core.TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"), this._elementInfoHelper.GetSharepointLists).ConfigureAwait(true)
					.Handle();

					if (this._innerElement.MicrosoftSharepointListInfoCollection != null && this._innerElement.MicrosoftSharepointListInfoCollection.Count > 0)
					{
						this.SharepointListsComboBox.IsEnabled = true;
						this.SharepointListsComboBox.ItemsSource = this._innerElement.MicrosoftSharepointListInfoCollection;
					}
				}
			}
		}

		private void SetSharepointListTypeDropDown()
		{
			// SharepointList gets one label resource and every other type gets the other.
			this.SharePointListLabel.Content = this._innerElement.MicrosoftSharepointListType == MicrosoftSharepointListType.SharepointList ? ResourcesHelper.GetValue("General_SharepointList") : ResourcesHelper.GetValue("FileSourceType_SharePoint");
		}
	}

}
