/*
 * A modal WPF dialog that creates a new SharePoint list data source or edits an existing one. In
 * edit mode the constructor clones the caller's element, and all form edits, column renaming and
 * preview loading act on that clone. The caller's object is only overwritten in OkButtonClick,
 * after every check passes. OkButtonClick and LoadDataButtonClick both rely on OnLoaded having
 * created the inner element and its helper. Both buttons first copy the form values onto the clone
 * through FormToElement.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Navigation;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Localization;

namespace Obdenix.Designer;

/// <summary>
/// Interaction logic for EditSharepointListDataDialog.xaml
/// </summary>
public partial class EditSharepointListDataDialog : ObdenixWindow, IComponentConnector
{
    private SharepointListElementInfo _innerElement;
    private SharepointListElementInfoHelper _elementInfoHelper;
 
    /// <summary>
    /// Choices for the version combo box; the selected text is stored in
    /// SharepointInstallationType.
    /// </summary>
    public string[] SharepointVersionBoxList { get; } = { "Online", "OnPremise" };

    /// <summary>
    /// True only when the dialog was built with a non-null element; Element then refers to the
    /// caller's object.
    /// </summary>
    internal bool Editing { get; }
    internal SharepointListElementInfo Element { get; private set; }

    public EditSharepointListDataDialog()
    {
        InitializeComponent();
            
        // For data packages the reload indicator and its separator are hidden.
        if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
        {
            ReloadIndicator.Visibility = Visibility.Collapsed;
            ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
        }
    }

    internal EditSharepointListDataDialog(SharepointListElementInfo element) : this()
    {
        // A null element leaves the dialog in create mode, the same as the parameterless
        // constructor.
        if (element is null) return;
        
        LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditSharepointListDataDialog_EditSharepointList");

        Editing = true;
        Element = element;
        // Working on a clone means Cancel discards every edit without touching the caller's
        // element.
        _innerElement = (SharepointListElementInfo)Element.Clone();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // The link opens outside the dialog, and marking the event handled keeps WPF from
        // navigating itself.
        ProcessHelper.OpenPath((e.Uri.AbsoluteUri));
        e.Handled = true;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // In create mode no element exists yet, so an empty one is created here.
            if (_innerElement == null)
            {
                _innerElement = new SharepointListElementInfo();
            }
         
            // Each column name is turned into a valid name and made unique among the other
            // columns' names. The result is written to both Name and ElementName. Other columns
            // are identified by ElementName, so columns sharing an ElementName are left out of
            // each other's comparison.
            foreach (var column in _innerElement.Columns)
            {
                var newName = NameHelper.CreateUniqueName(ConvertHelper.ConvertToValidName(column.Name),
                    _innerElement.Columns.Where(val => val.ElementName != column.ElementName)
                        .Select(n => n.Name).ToArray());
                    
                column.Name = newName;
                column.ElementName = newName;
            }
            
            // The helper is created once and reused if OnLoaded runs again.
            if (_elementInfoHelper == null)
            {
                _elementInfoHelper = new SharepointListElementInfoHelper(_innerElement);
            }

            FeedListColumnsGrid.InfoHelper = _elementInfoHelper;
            ReloadIndicator.SetElement(_innerElement);

            if (Editing)
            {
                // In edit mode the helper's data table is initialized before the form fields are
                // filled from the element.
                _elementInfoHelper.InitDataTable();
                    
                NameTextBox.Text = Element.Name;
                // The name cannot be changed while editing.
                NameTextBox.IsEnabled = false;

                // MaxItems is stored as a string. An unparsable value falls back to 20, so "50"
                // shows 50 and "abc" shows 20.
                var isValid = int.TryParse(Element.MaxItems, out var max);
                if (isValid)
                {
                    MaxItemsTextBox.Text = max.ToString();
                }
                else
                {
                    MaxItemsTextBox.Text = "20";
                }

                SharePointSiteTextBox.Text = _innerElement.SharePointSiteUrl;
                SharePointListNameTextBox.Text = _innerElement.SharepointListName;
                SharePointEmailTextBox.Text = _innerElement.EmailAddress;
                SharePointPasswordTextBox.Password = _innerElement.Password;
                SharepointVersionComboBox.Text = _innerElement.SharepointInstallationType;
                    
            }
            else
            {
                NameTextBox.Focus();
            }
        });
    }

    private void OkButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out string error))
            {
                MessageBoxHelper.Show(this,
                    NameTextBox.Text.Trim().Length < 2
                        ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas")
                        : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
                return;
            }

            NameTextBox.Text = error;

            var data = ObdenixProject.Package.Data;
            // The duplicate-name check runs only in create mode, since the name box is disabled
            // while editing.
            if (!Editing && data.Elements[NameTextBox.Text] != null)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
                return;
            }

            // Passing false makes FormToElement require at least one column.
            if (!FormToElement(false))
                return;

            // LastPreviewData must hold data, so OK is refused until a load has succeeded.
            if (_elementInfoHelper.LastPreviewData is null || !_elementInfoHelper.LastPreviewData.HasData())
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
                return;
            }
                
            if (Editing == false)
            {
                // In create mode the inner element itself becomes the result.
                Element = _innerElement;

                DialogResult = true;

                return;
            }

            // The caller's object is updated in place rather than replaced, so existing references
            // to it see the new values.
            Element.Columns.Clear();
            Element.Columns.AddRange(_innerElement.Columns);
            Element.Items.Clear();
            Element.Items.AddRange(_innerElement.Items);
            Element.Name = _innerElement.Name;
            Element.EmailAddress = _innerElement.EmailAddress;
            Element.Password = _innerElement.Password;
            Element.SharePointSiteUrl = _innerElement.SharePointSiteUrl;
            Element.SharepointListName = _innerElement.SharepointListName;
            Element.SharepointInstallationType = _innerElement.SharepointInstallationType;
            Element.ReloadInterval = _innerElement.ReloadInterval;
            Element.ReloadState = _innerElement.ReloadState;
            Element.IsEnabled = _innerElement.IsEnabled;
            Element.MaxItems = _innerElement.MaxItems;
                
            // Once all values are copied, the element refreshes its items list for control
            // binding.
            Element.UpdateWithNewItemsListForControlBinding();
            DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        // No values are copied, so the caller's element stays as it was.
        DialogResult = false;
    }

    private async void LoadDataButtonClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // The fields are checked in order, and the first empty one shows its message and stops
            // the load.
            if (string.IsNullOrEmpty(SharePointSiteTextBox.Text))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSharepointListDataDialog_PleaseEnterALinkToYourSharepointSite_"));
                return;
            }
            if (string.IsNullOrEmpty(SharePointListNameTextBox.Text))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSharepointListDataDialog_PleaseEnterTheNameOfYourSharepointList_"));
                return;
            }
            if (string.IsNullOrEmpty(SharePointEmailTextBox.Text))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSharepointListDataDialog_PleaseEnterTheEmailAddressOfYourSharepointAccount_"));
                return;
            }
            if (string.IsNullOrEmpty(SharePointPasswordTextBox.Password))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSharepointListDataDialog_PleaseEnterThePasswordOfYourSharepointAccount_"));
                return;
            }

            // Passing true skips the column-count check, since this call is what loads the
            // columns.
            if (!FormToElement(true))
                return;

            // The preview runs through TaskRunner with a localized progress text, and the helper
            // receives the cancellation token. ConfigureAwait(true) resumes on the UI thread,
            // which the message boxes and helper calls after the await require.
            var loadingResult = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditSharepointListDataDialog_LoadingSharepointListData_"),
                async cancellationToken => await _elementInfoHelper.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true)).ConfigureAwait(true);

            // On errors the inner exception is shown and the preview is cleared, so OK cannot
            // accept the failed load.
            if (loadingResult.Errors != null && loadingResult.Errors.Count > 0)
            {
                MessageBoxHelper.ShowError(this, loadingResult.Error!.InnerException);
                _elementInfoHelper.ClearPreviewData();
                return;
            }
            loadingResult.Handle();
        }
        catch (Exception error)
        {
            // As an async void handler, this method must catch its own exceptions, or they would
            // escape to the dispatcher. The preview is cleared here too.
            _elementInfoHelper.ClearPreviewData();
            MessageBoxHelper.ShowError(this, error);
        }
    }

    private bool FormToElement(bool loadColumns)
    {
        // Max rows must parse as an int and is stored back through ToString. For example, " 50" is
        // saved as "50".
        if (!int.TryParse(MaxItemsTextBox.Text, out var maxRows))
        {
            MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_YouNeedToDefineAValidValueAsMax_RowsToRetrieveForTheListData"));
            return false;
        }
        // The column check applies only when columns are not about to be loaded.
        if (loadColumns == false) 
            if (_innerElement.Columns.Count == 0)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_YouNeedToDefineAtLeastOneColumnForTheListDataType_"));
                return false;
            }

        // The form values are written onto the clone only after both checks pass, so a false
        // return leaves the clone unchanged.
        _innerElement.Name = NameTextBox.Text;
        _innerElement.SharePointSiteUrl = SharePointSiteTextBox.Text;
        _innerElement.SharepointListName = SharePointListNameTextBox.Text;
        _innerElement.EmailAddress = SharePointEmailTextBox.Text;
        _innerElement.Password = SharePointPasswordTextBox.Password;
        _innerElement.SharepointInstallationType = SharepointVersionComboBox.Text;
        _innerElement.SharepointListName = SharePointListNameTextBox.Text;
        _innerElement.MaxItems = maxRows.ToString();
        return true;
    }
}
