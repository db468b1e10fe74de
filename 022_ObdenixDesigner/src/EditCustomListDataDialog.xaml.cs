/*
 * Creates or edits a custom list data source backed by an extension, working on a separate copy of
 * the element until the user confirms. The constructors store the extension and list IDs; when
 * editing, they also store the original element and a clone of it. OnLoaded resolves the extension
 * definition and the custom list definition, then fits the working copy's properties to the
 * definition's defaults and connects the preview grid helper and the reload indicator. The
 * load-data button checks the data, replaces the columns with fetched metadata and loads preview
 * items. OK checks the name and the columns, then either hands the new element to the caller or
 * copies the working copy's fields onto the original element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Obdenix.Common;
using Obdenix.Common.DataReload;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting;
using Obdenix.Localization;
using Syncfusion.UI.Xaml.Grid;
using PropertyInfo = Obdenix.Designer.DataModels.PropertyInfo;

namespace Obdenix.Designer;

public partial class EditCustomListDataDialog : ObdenixWindow, INotifyPropertyChanged
{
    /// <summary>
    /// Working copy that every edit touches: a clone of Element when editing, or a new instance
    /// built in OnLoaded. Its values reach Element only in OnOKButtonClick.
    /// </summary>
    private CustomListElementInfo _innerElement;
    private FrameworkElement _userControl;

    #region Properties

    /// <summary>
    /// True only when the element constructor received a non-null element.
    /// </summary>
    internal bool Editing { get; }

    internal string ExtensionID { get; }

    /// <summary>
    /// Set in OnLoaded from the definition's current version or a default, then written onto the
    /// working copy as a string.
    /// </summary>
    internal Version ExtensionVersion { get; private set; }

    internal string CustomListID { get; }

    /// <summary>
    /// Friendly name of the custom list, or "Extension" when none is found. It is passed to the
    /// preview helper.
    /// </summary>
    internal string CustomListText { get; private set; }

    /// <summary>
    /// When editing, the original element passed to the constructor. For a new list it is assigned
    /// the working copy on OK, so the caller reads the result from here.
    /// </summary>
    internal CustomListElementInfo Element { get; private set; }

    internal ExtensionDefinition Definition { get; private set; }

    public ICommand PropertiesGridEditCommand { get; set; }

    public ICommand PropertiesGridDeleteCommand { get; set; }

    /// <summary>
    /// Resolved in OnLoaded. On OK it may be replaced with a definition fetched for the element
    /// when the list supports dynamic functions.
    /// </summary>
    public CustomListDefinition CustomListDefinition { get; private set; }

    /// <summary>
    /// The definition's property input defaults. When editing, they are used to add missing
    /// properties and drop unknown ones; for a new list they become the whole property set.
    /// </summary>
    private PropertyInfoCollection _propertyDefaultValues;

    private ElementInfoHelper<CustomListElementInfo> _elementInfoHelper;
    private PropertyInfoCollection _properties;
    /// <summary>
    /// Set when the user agrees to edit a list whose version does not fit the extension. The
    /// columns are then reset and no preview data is loaded on open.
    /// </summary>
    private bool _upgrade;

    /// <summary>
    /// Bound by the properties grid. The setter raises the change notification even when the same
    /// collection instance is assigned again, which the new-property handler relies on to refresh
    /// the grid.
    /// </summary>
    public PropertyInfoCollection Properties
    {
        get => _properties;
        set
        {
            _properties = value;
            OnPropertyChanged(nameof(Properties));
        }
    }

    #endregion

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region Constructors

    /// <summary>
    /// The reload indicator and its separator are hidden for data packages. The dialog is its own
    /// DataContext, so XAML bindings read its properties directly. A null list ID shows "?" in the
    /// title.
    /// </summary>
    internal EditCustomListDataDialog(string extensionID, string customListID)
    {
        this.InitializeComponent();

        if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
        {
            ReloadIndicator.Visibility = Visibility.Collapsed;
            ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
        }

        this.ExtensionID = extensionID;
        this.CustomListID = customListID;

        this.DataContext = this;

        LocalizationManager.SetResourceFormattedValue(LocalizationManager.Property(this, Window.TitleProperty), "EditCustomListDataDialog_CustomList_0_DataDialog", new object[] { customListID ?? "?" });
    }

    /// <summary>
    /// A null element passes null IDs to the other constructor; OnLoaded then reports an error and
    /// closes the dialog.
    /// </summary>
    internal EditCustomListDataDialog(CustomListElementInfo element)
        : this(element?.ExtensionID, element?.CustomListID)
    {
        if (element != null)
        {
            this.Editing = true;

            this.Element = element;

            // Cloning keeps the original element unchanged if the dialog is cancelled.
            this._innerElement = (CustomListElementInfo)this.Element.Clone();
        }
    }

    #endregion

    #region Methods

    #region Events

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // Missing IDs cannot be resolved to a definition, so the dialog reports an error and
            // closes before doing anything else.
            if (string.IsNullOrWhiteSpace(this.ExtensionID) || string.IsNullOrWhiteSpace(this.CustomListID))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditCustomListDataDialog_ExtensionDataAreNotVaild_"));
                this.Close();
                return;
            }

            this.PropertiesGridEditCommand = new RelayCommand(this.OnPropertiesGridEditCommandExecuted);
            this.PropertiesGridDeleteCommand = new RelayCommand(this.OnPropertiesGridDeleteCommandExecuted);

            var extension = MainWindow.Current.ExtensionManager?.GetExtension(this.ExtensionID);
            this.Definition = extension?.Definition;
            // Both values stay null when the extension manager or the extension is missing; the
            // following check closes the dialog in that case.
            this.CustomListDefinition = extension?.CustomListDefinitions[this.CustomListID];

            if (this.Definition is null || this.CustomListDefinition is null)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditCustomListDataDialog_CustomListWithID_0_IsNotAvailable_PleaseCheckTheWindowsEvent", this.ExtensionID));
                this.Close();
                return;
            }

            this.CustomListText = this.CustomListDefinition.ToFriendlyName(this.Definition) ?? "Extension";

            if (this.CustomListDefinition.PropertyInputPossible)
            {
                this.PropertiesGridPanel.Visibility = Visibility.Visible;
            }

            this._propertyDefaultValues = this.CustomListDefinition.PropertyInputDefaults.ToPropertyInfoCollection();

            this.ExtensionVersion = this.Definition.GetCurrentVersionOrDefault();

            if (this.Editing)
            {
                // Reports the minimum and current versions. The two confirmations differ only in
                // whether the version the list was created with matches the current version.
                if (!ExtensionPackageHelper.CanUseCustomListWithExtension(this._innerElement, this.Definition, out var minimumVersion, out var currentVersion1, out var currentVersion))
                {
                    if (currentVersion1 != currentVersion)
                    {
                        this._upgrade = MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_TheCustomListCannotBeEdited_TheListWasCreatedByVersion_1_The", this.ExtensionID, minimumVersion, currentVersion1, currentVersion));
                    }
                    else
                    {
                        this._upgrade = MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_TheCustomListCannotBeEdited_TheListWasCreatedByVersion_1_The2", this.ExtensionID, minimumVersion, currentVersion));
                    }

                    if (this._upgrade)
                    {
                        // An upgrade discards the old columns, so they must be reloaded through
                        // the load-data button before OK will accept the list.
                        this._innerElement.Columns = new ListElementColumnInfoCollection();
                    }
                    else
                    {
                        this.Close();
                        return;
                    }
                }

                // The working copy is stamped with the extension's current version, whether or not
                // an upgrade was confirmed.
                this._innerElement.ExtensionVersion = this.ExtensionVersion.ToString();

                this.NameTextBox.Text = this._innerElement.Name;
                // The name cannot be changed while editing.
                this.NameTextBox.IsEnabled = false;

                if (this._propertyDefaultValues is not null)
                {
                    // Each default missing from the element is inserted at index 0. This reverses
                    // their order: with missing defaults A then B, the list starts B, A, followed
                    // by the existing properties.
                    foreach (var property in this._propertyDefaultValues)
                    {
                        if (this._innerElement.Properties[property.Name] is null)
                        {
                            this._innerElement.Properties.Insert(0, property);
                        }
                    }

                    // Iterates over an array snapshot so removing items does not change the
                    // collection being enumerated. Names are matched case-insensitively, so a
                    // property whose name differs from a default only in case is kept.
                    foreach (var property in (this._innerElement.Properties?.ToArray() ?? Array.Empty<PropertyInfo>()))
                    {
                        if (this._propertyDefaultValues.FirstOrDefault(i => i.Name.Equals(property.Name, StringComparison.OrdinalIgnoreCase)) is null)
                        {
                            this._innerElement.Properties.Remove(property);
                        }
                    }
                }
            }
            else
            {
                this._innerElement = new CustomListElementInfo();
                this._innerElement.ExtensionID = this.ExtensionID;
                this._innerElement.ExtensionVersion = this.ExtensionVersion.ToString();
                this._innerElement.CustomListID = this.CustomListID;

                // A new list uses the defaults collection instance itself as its property
                // collection.
                this._innerElement.Properties = this._propertyDefaultValues;
            }

            this._elementInfoHelper = new CustomListElementInfoHelper(this._innerElement, this, this.CustomListText);

            this.PreviewGrid.InfoHelper = this._elementInfoHelper;

            // Push-only lists are forced to the Push reload state before the indicator is bound,
            // so the indicator shows that state.
            if (this.CustomListDefinition.SupportsPushOnly)
            {
                if (this._innerElement.ReloadState != ReloadState.Push)
                {
                    this._innerElement.ReloadState = ReloadState.Push;
                }
            }

            this.ReloadIndicator.SetElement(this._innerElement, this.CustomListDefinition.SupportsPushOnly);

            // Preview data is loaded only for an ordinary edit, because an upgrade has just
            // cleared the columns. An ArgumentException is shown as an error and the dialog stays
            // open.
            if (this.Editing && !this._upgrade)
            {
                try
                {
                    this._elementInfoHelper.InitDataTable();
                }
                catch (ArgumentException ex)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_CouldNotLoadPreviewData_PleaseReloadYourDatasource_"), ex);
                }
            }

            // From here on, the Properties property and the working copy refer to the same
            // collection, so grid edits change the working copy.
            this.Properties = this._innerElement.Properties;

            this.NameTextBox.Focus();
        });
    }

    private void OnPropertiesGridNewButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // The working property collection is placed in an ObjectContext scope that lasts until
            // the lambda ends, covering the child dialog's lifetime.
            using var _ = ObjectContext.BeginScope(false);

            ObjectContext.Set(this._innerElement.Properties);

            var dialog = new EditCustomListDataPropertyDialog { Owner = this };

            if (dialog.ShowDialog() ?? false)
            {
                this._innerElement.Properties.Add(dialog.Property);
                this.Properties = this._innerElement.Properties;
                // Selects the new property, which was appended as the last row.
                this.PropertiesGrid.SelectedIndex = this._innerElement.Properties.Count - 1;
            }
        });
    }

    private void OnPropertiesGridEditCommandExecuted(object parameter)
    {
        this.TryRun(() =>
        {
            if (parameter is not null)
            {
                // A parameter that is not a PropertyInfo becomes null here, and that row is then
                // not replaced after the dialog closes.
                var index = this.Properties.IndexOf(parameter as PropertyInfo);

                using var _ = ObjectContext.BeginScope(false);

                ObjectContext.Set(this._innerElement.Properties);

                // The matching property definition is looked up only when the custom list defines
                // input defaults; otherwise the dialog receives null.
                var propertyDefinition = parameter is PropertyInfo propertyInfo && this.CustomListDefinition?.PropertyInputDefaults?.Count > 0 ? this.CustomListDefinition?.PropertyInputDefaults[propertyInfo.Name] : null;
                var dialog = new EditCustomListDataPropertyDialog(propertyDefinition, parameter as PropertyInfo) { Owner = this };

                if (dialog.ShowDialog() ?? false)
                {
                    if (parameter is PropertyInfo)
                    {
                        // Replaces the row in place in the shared collection, so the working copy
                        // sees the edited property.
                        this.Properties[index] = dialog.Property;
                    }

                    this.PropertiesGrid.SelectedIndex = index;
                    this.PropertiesGrid.Focus();
                }
            }
        });
    }

    private void OnPropertiesGridDeleteCommandExecuted(object parameter)
    {
        this.TryRun(() =>
        {
            if (parameter is not null)
            {
                var index = this.Properties.IndexOf(parameter as PropertyInfo);

                // Properties whose default is marked Fixed cannot be deleted; the user sees a
                // message and the list stays unchanged.
                if (parameter is PropertyInfo propertyInfo && this.CustomListDefinition?.PropertyInputDefaults?.Count > 0 && this.CustomListDefinition?.PropertyInputDefaults[propertyInfo.Name]?.Fixed == true)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditCustomListDataDialog_DeleteIsNotAllowed_"));
                    return;
                }

                // The bounds check skips removal when the parameter was not found, which gives an
                // index of -1.
                if (index >= 0 && index < this.Properties.Count)
                {
                    this.Properties.RemoveAt(index);
                }

                // Selects the row before the deleted one, clamped at 0. Deleting index 3 selects
                // 2; deleting index 0 selects 0.
                this.PropertiesGrid.SelectedIndex = Math.Max(0, index - 1);
                this.PropertiesGrid.Focus();
            }
        });
    }

    private async void OnLoadDataButtonClick(object sender, RoutedEventArgs e)
    {
        await this.TryRunWithDispatcherAsync(async () =>
        {
            // The name is validated and cleaned first, because the data check and preview may
            // depend on the working copy's name.
            if (!ConvertHelper.ValidateAndCleanDataSourceName(this.NameTextBox.Text, out var validName))
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                return;
            }

            this.NameTextBox.Text = validName;
            this._innerElement.Name = this.NameTextBox.Text;

            var failed = false;
            (await TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("EditCustomListDataDialog_LoadingData"), async (progress, cancellationToken) =>
            {
                // Loading runs in three stages (check, metadata, items), each with its own
                // progress message. After each stage a delay is awaited, measured from that
                // stage's start time, which is then reset.
                cancellationToken.ThrowIfCancellationRequested();

                var beginTime = DateTime.Now;

                progress.Report(ResourcesHelper.GetValue("EditCustomListDataDialog_CheckingData"));

                if (!await CustomListDataHelper.CheckDataAsync(this._innerElement))
                {
                    // A failed check ends the run with a MessageException, so no metadata or items
                    // are loaded.
                    throw new MessageException(ResourcesHelper.GetValue("EditCustomListDataDialog_CheckingDataFailed"));
                }

                cancellationToken.ThrowIfCancellationRequested();
                await TaskRunner.DelayUntilRemainTimeElapsedAsync(beginTime);

                beginTime = DateTime.Now;

                progress.Report(ResourcesHelper.GetValue("EditCustomListDataDialog_LoadingMetadata"));

                var infos = new ListElementColumnInfoCollection();

                infos = await CustomListDataHelper.GetMetadataAsync(this._innerElement);

                // The columns are cleared and refilled rather than replaced, so the working copy
                // keeps its column collection instance.
                this._innerElement.Columns.Clear();
                this._innerElement.Columns.AddRange(infos);

                cancellationToken.ThrowIfCancellationRequested();
                await TaskRunner.DelayUntilRemainTimeElapsedAsync(beginTime);

                beginTime = DateTime.Now;

                progress.Report(ResourcesHelper.GetValue("EditCustomListDataDialog_LoadingItems"));

                // Preview items are loaded through the helper that was attached to the preview
                // grid in OnLoaded, passing the run's cancellation token.
                await this._elementInfoHelper.GetPreviewDataAsync(cancellationToken);

                await TaskRunner.DelayUntilRemainTimeElapsedAsync(beginTime);
            })).Handle(() =>
            {
                if (failed)
                {
                    return;
                }

                // After the run, the working copy is validated. All error messages are joined
                // under one heading and raised as a single MessageException.
                var results = new ValidationResultCollection();

                this._innerElement.Validate(results);

                if (results.Errors.Count > 0)
                {
                    var sb = new StringBuilder();

                    sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                    sb.AppendLine();

                    foreach (var item in results.Errors)
                    {
                        sb.AppendLine(item.Message);
                    }

                    throw new MessageException(sb.ToString());
                }
            });
        });
    }

    private async void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
        await this.TryRunWithDispatcherAsync(async () =>
        {
            // The same name rule as the load-data button applies, and the cleaned name is written
            // back into the text box.
            if (!ConvertHelper.ValidateAndCleanDataSourceName(this.NameTextBox.Text, out var validName))
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                return;
            }

            this.NameTextBox.Text = validName;

            var data = ObdenixProject.Package.Data;

            if (this.Editing)
            {
                // The element being edited is excluded, so keeping its own name does not count as
                // a duplicate. The comparison ignores case.
                if (!Enumerable.Where(data.Elements, c => !c.Equals(this.Element)).ToList().IsUnique(this.NameTextBox.Text, d => d.Name, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                    return;
                }
            }
            else
            {
                // For a new list, the name is checked with the package elements' name indexer.
                if (data.Elements[this.NameTextBox.Text] is not null)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                    return;
                }
            }

            this._innerElement.Name = this.NameTextBox.Text;

            // A failed data check returns here without showing a message from this method.
            if (!await CustomListDataHelper.CheckDataAsync(this._innerElement))
            {
                return;
            }

            // A list needs at least one column, so OK is refused until data has been loaded.
            if (this._innerElement.Columns.Count == 0)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_YouNeedToDefineAtLeastOneColumnForTheListDataType_"));
                return;
            }

            // For a new list, Element becomes the working copy itself, and the dialog closes with
            // a true result.
            if (!this.Editing)
            {
                this.Element = this._innerElement;

                this.DialogResult = true;
                return;
            }

            // When editing, fields are copied onto the original element. Columns and items are
            // cleared and refilled so the original keeps its collection instances, while
            // Properties is assigned by reference.
            this.Element.Name = this._innerElement.Name;
            this.Element.Columns.Clear();
            this.Element.Columns.AddRange(this._innerElement.Columns);
            this.Element.Items.Clear();
            this.Element.Items.AddRange(this._innerElement.Items);
            this.Element.ReloadInterval = this._innerElement.ReloadInterval;
            this.Element.ReloadState = this._innerElement.ReloadState;
            this.Element.IsEnabled = this._innerElement.IsEnabled;
            this.Element.MaxItems = this._innerElement.MaxItems;
            this.Element.ExtensionID = this._innerElement.ExtensionID;
            this.Element.ExtensionVersion = this._innerElement.ExtensionVersion;
            this.Element.CustomListID = this._innerElement.CustomListID;
            this.Element.Properties = this._innerElement.Properties;
            this.Element.Parameter = this._innerElement.Parameter;
            // Lists with dynamic functions have their definition fetched again for the updated
            // element before the dialog closes.
            if (this.CustomListDefinition.SupportsDynamicFunctions)
            {
                this.CustomListDefinition = MainWindow.Current.ExtensionManager.GetCustomListDefinition(this.Element.CustomListID, true, this.Element);
            }

            this.DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        // Cancelling leaves Element untouched, because all edits were made on the working copy.
        this.DialogResult = false;
    }

    private void OnPreviewGridDataTypeComboboxLoaded(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // Maps the column's data type to the combo box entries: 0 by default, 1 for Number, 2
            // for Boolean.
            var selectedIndex = 0;

            var comboBox = sender as ComboBox;
            // The column is found by comparing its name with the combo box's DataContext text,
            // case-sensitively; when nothing matches, index 0 is kept.
            var column = this._innerElement.Columns.FirstOrDefault(c => c.Name.Equals(comboBox.DataContext.ToString()));

            if (column is not null)

            {
                if (column.DataType == DataElementInfoTypes.Number)
                {
                    selectedIndex = 1;
                }
                else if (column.DataType == DataElementInfoTypes.Boolean)
                {
                    selectedIndex = 2;
                }
            }

            comboBox.SelectedIndex = selectedIndex;
        });
    }

    private void PreviewGrid_OnAutoGeneratingColumn(object sender, AutoGeneratingColumnArgs e)
    {
        if (e.Column is GridNumericColumn)
        {
            e.Column = new GridTextColumn
            {
                MappingName = e.Column.MappingName,
                HeaderText = e.Column.HeaderText
            };
        }
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // Opens the link's absolute URI through ProcessHelper and marks the event handled so WPF
        // does not navigate itself.
        ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
        e.Handled = true;
    }

    #endregion

    #endregion
}
