/*
 * Dialog that creates or edits a HUB files data source. Edits happen on _innerElement, a clone of
 * the given element or a new blank one. Element only receives the values when OK succeeds, so
 * Cancel leaves the original untouched. OnLoaded builds the preview helper over the clone. Load
 * data copies the form into the clone and runs the preview query, and OK stays enabled only while
 * the preview has data. The HUB button checks the HUB version before offering a resource picker.
 * OnClosed unhooks and disposes the helper.
 */
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using System;
using System.Globalization;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace Obdenix.Designer.Views.Data
{
    /// <summary>
    /// Interaction logic for EditObdenixHUBFilesDataDialog.xaml
    /// </summary>
    public partial class EditObdenixHUBFilesDataDialog : INotifyPropertyChanged
    {
        #region Fields

        private ObdenixHUBFilesListElementInfo _innerElement;
        private ObdenixHUBFilesListElementInfoHelper _elementInfoHelper;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Set only by the element constructor, and selects editing behaviour in OnLoaded,
        /// FormToElement and OnOkButtonClick.
        /// </summary>
        private bool Editing { get; }

        internal ObdenixHUBFilesListElementInfo Element { get; private set; }

        /// <summary>
        /// Reassigned by every constructed dialog, so it refers to the most recently created one.
        /// </summary>
        public static EditObdenixHUBFilesDataDialog Current { get; private set; }

        #endregion Properties

        #region Constructors

        internal EditObdenixHUBFilesDataDialog(object elementItem = null)
        {
            DataContext = this;

            Current = this;
            InitializeComponent();
            
            // The reload indicator is hidden for Data packages.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The object constructor runs first, so Current is set and the XAML initialised before the
        /// null check here.
        /// </summary>
        internal EditObdenixHUBFilesDataDialog(ObdenixHUBFilesListElementInfo element) : this(element as object)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", ResourcesHelper.GetValue("_General_ElementMustNotBeNull_UseTheZeroArgumentConstructorInstead_"));
            }
            // Set UI to editing mode
           
            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, Window.TitleProperty), "_General_EditData");

            // Set state to editing
            Editing = true;

            // clone
            _innerElement = (ObdenixHUBFilesListElementInfo)element.Clone();
            // Element keeps the caller's instance, which is updated in place on OK.
            Element = element;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// PropertyChanged Event Member
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
             
                // No clone exists when creating a new source, so an empty element is used instead.
                if (_innerElement == null) { _innerElement = new ObdenixHUBFilesListElementInfo(); }

                _elementInfoHelper = new ObdenixHUBFilesListElementInfoHelper(_innerElement);
                PreviewDataGrid.InfoHelper = _elementInfoHelper;
                _elementInfoHelper.PropertyChanged += ElementInfoHelperOnPropertyChanged;

                ReloadIndicator.SetElement(_innerElement);

                if (Editing)
                {
                    _elementInfoHelper.InitDataTable();

                    NameTextBox.Text = Element.Name;
                    // In editing mode the name cannot be changed, and FormToElement skips the
                    // duplicate-name check for it.
                    NameTextBox.IsEnabled = false;

                    PreviewDataGrid.InfoHelper = _elementInfoHelper;

                    //Obdenix HUB specific
                    int maxItems;
                    // A MaxItems value that does not parse becomes 0, which the preview helper
                    // treats as no own row limit.
                    MaxRowsTextBox.MaxRows = int.TryParse(_innerElement.MaxItems, out maxItems) ? maxItems : 0;
                    HubPathTextBox.Text = _innerElement.HubPath;
                    // Selects the item whose Tag text matches the enum name. If none matches,
                    // FirstOrDefault gives null and nothing is selected.
                    DocumentTypeComboBox.SelectedItem = DocumentTypeComboBox.Items.OfType<System.Windows.Controls.ComboBoxItem>().FirstOrDefault(item => item.Tag?.ToString() == _innerElement.DocumentType.ToString());
                    CheckSubfoldersCheckbox.IsChecked = _innerElement.CheckSubfolders;
                }
                else
                {
                    NameTextBox.Focus();
                }
                PreviewDataGrid.InfoHelper = _elementInfoHelper;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex.ToString());
            }
        }

        private void ElementInfoHelperOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The update is posted to the dialog's dispatcher, so it runs on the UI thread
            // whichever thread raises the event.
            this.Dispatcher.InvokeAsync(() =>
            {
                // OK is enabled only after a preview that returned data.
                OkButton.IsEnabled = _elementInfoHelper.LastPreviewData != null && _elementInfoHelper.LastPreviewData.HasData();
            });
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // .. get and validate form values
                FormToElement();

                // The columns come from loading data, so OK is refused until a preview has been
                // run.
                if (_innerElement.Columns.Count == 0)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
                    return;
                }

                // If Element is null, it is a new element created
                if (Element == null)
                {
                    // For a new source the clone itself becomes the result.
                    Element = _innerElement;
                    DialogResult = true;
                    return;
                }

                // If we are here, we are editing
                Element.Name = _innerElement.Name;
                // Columns and Items are cleared and refilled on the existing instance rather than
                // replaced, so holders of Element see the new contents.
                Element.Columns.Clear();
                Element.Columns.AddRange(_innerElement.Columns);
                Element.ReloadInterval = _innerElement.ReloadInterval;
                Element.ReloadState = _innerElement.ReloadState;
                Element.IsEnabled = _innerElement.IsEnabled;

                Element.MaxItems = _innerElement.MaxItems;

                Element.DocumentType = _innerElement.DocumentType;
                Element.HubPath = _innerElement.HubPath;
                Element.CheckSubfolders = _innerElement.CheckSubfolders;

                Element.Items.Clear();
                Element.Items.AddRange(_innerElement.Items);
                Element.Value = _innerElement.Value;

                DialogResult = true;
            }
            catch (Exception ex)
            {
                // Validation failures from FormToElement arrive here as MessageException and are
                // shown to the user.
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private async void OnLoadDataButtonClick(object sender, RoutedEventArgs e)
        {
            // Without a HUB URL no query can run, so the user is warned first.
            if (MainWindow.Current.ViewModel.Package.ObdenixHubInfo.HubUrl.IsNullOrEmpty())
            {
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("EditObdenixHUBDataDialog_FirstConnectToHub"));
                return;
            }

            await this.TryRunAsync(
                async () =>
                {
                    // The preview helper reads its settings from _innerElement, so the current
                    // form values must be copied in before the query.
                    FormToElement();
                    // New Task Runner
                    var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_QueryingData"),
                        async () => { await _elementInfoHelper.GetPreviewDataAsync(CancellationToken.None).ConfigureAwait(true); }).ConfigureAwait(true);

                    // Only the inner exception's message is shown for a faulted run.
                    if (result.IsFaulted) { MessageBoxHelper.ShowError(this, result.Error?.InnerException?.Message); }
                });
        }

        private void OnClosed(object sender, EventArgs args)
        {
            try
            {
                // If OnLoaded failed before creating the helper, the exception raised here is
                // logged instead of thrown.
                _elementInfoHelper.PropertyChanged -= ElementInfoHelperOnPropertyChanged;
                _elementInfoHelper.Dispose();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        #endregion Methods

        #region [Helper Methods]

        /// <summary>
        /// Collects and validates the current dialog values before processing it in
        /// the calling method.
        /// </summary>
        private void FormToElement()
        {
            // ... Validate and clean Name
            string cleanedName;

            // The trimmed name must pass the cleaning rule. After cleaning it must be at least two
            // characters long, and for a new source it must not be taken yet.
            if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text.Trim(), out cleanedName))
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
            }

            _innerElement.Name = cleanedName;

            if (cleanedName.Length < 2)
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas"));
            }

            var data = ObdenixProject.Package.Data;
            if (!Editing && data.Elements[cleanedName] != null)
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
            }

            // get all needed infos for the FilesObdenixHub
            _innerElement.MaxItems = MaxRowsTextBox.MaxRows.ToString(CultureInfo.InvariantCulture);
            _innerElement.HubPath = HubPathTextBox.Text;
            // With no selection the empty string reaches Enum.Parse, which throws an
            // ArgumentException. The calling handler then catches it.
            _innerElement.DocumentType = (DocumentType)Enum.Parse(typeof(DocumentType), (DocumentTypeComboBox.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as string ?? String.Empty);
            // Reading .Value assumes the checkbox is not in the indeterminate (null) state.
            _innerElement.CheckSubfolders = CheckSubfoldersCheckbox.IsChecked.Value;
        }

        #endregion [Helper Methods]

        private async void OnHubButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRunAsync(async () =>
            {
                try
                {
                    ObdenixHubInfo hubInfo = MainWindow.Current.ViewModel.Package.ObdenixHubInfo;

                    if (hubInfo.HubUrl.IsNullOrEmpty())
                    {
                        MessageBoxHelper.ShowError(MainWindow.Current, string.Format(ResourcesHelper.GetValue("_General_NoHubConnectionSet"), "1.22.0.0"));

                        return;
                    }

                    // Version 1.0.0.0.0 marks a version not yet read, so it is fetched from the
                    // HUB. A version already known is used as is.
                    if (hubInfo.Version == new ProductVersion(1, 0, 0, 0, 0)) //checking not needed, if HUB version is already higher than minimum from beginning
                    {
                        try
                        {
                            await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_QueryingData"),
                                async () =>
                                {
                                    string hubversion = await ObdenixHUBHelper.GetHubVersionAsync(hubInfo.HubUrl, hubInfo.UserGroupKey, CancellationToken.None);
                                    hubInfo.Version = new ProductVersion(hubversion);
                                });
                        }
                        catch
                        {
                            // If the fetch fails, the version stays 1.0.0.0.0, so the check below
                            // also fails and the version error follows.
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ObdenixHubIsNotReachable"));
                        }
                    }

                    // The resource picker is offered only for HUB versions above 1.21.3.
                    if (hubInfo.Version.GreaterThan(new ProductVersion(1, 21, 3, 0, 0)))
                    {
                        var dlg = new ObdenixHubResourceDialog(true, false, null, true) { Owner = this };
                        if (dlg.ShowDialog() == true)
                        {
                            // The chosen resource's full path becomes the HUB path used by the
                            // next preview query.
                            if (dlg.Resource != null)
                            { HubPathTextBox.Text = dlg.Resource.FullPath; }
                        }

                    }
                    else
                    {
                        MessageBoxHelper.ShowError(MainWindow.Current, string.Format(ResourcesHelper.GetValue("_General_ObdenixHubVersion"), "1.22.0.0"));
                    }
                }
                catch
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ObdenixHubIsNotReachable"));
                }
            });
        }
    }

}
