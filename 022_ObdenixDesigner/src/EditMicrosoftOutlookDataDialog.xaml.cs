/*
 * A WPF dialog that creates a new Outlook list data element or edits an existing one, together
 * with the Microsoft Graph connection it uses. When editing, the element is cloned into
 * _innerElement and its connection is cloned too, so the form only changes these copies.
 * FormToElement validates the form and copies it into the copies. OK then either hands the new
 * copy back or copies its fields onto the original Element. The loading steps for folders and
 * preview data both run FormToElement first and then call the helper created in OnLoaded, so they
 * depend on the dialog having been loaded.
 */
using Obdenix.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Localization;
using CheckBox = System.Windows.Controls.CheckBox;
using DateTime = System.DateTime;
using Separator = System.Windows.Controls.Separator;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditMicrosoftOutlookDataDialog.xaml
    /// </summary>
    public partial class EditMicrosoftOutlookDataDialog : ObdenixWindow, ISharedConnectionDialog
    {
        #region private Properties

        private bool _init;
        private MicrosoftOutlookListElementInfo _innerElement;
        /// <summary>
        /// Working copy of the Graph connection; it is cloned from the element in OnLoaded and
        /// replaced by the connection control's result in FormToElement.
        /// </summary>
        private MicrosoftGraphConnectionInfo _innerConnection;

        /// <summary>
        /// Created once in OnLoaded (or LoadConnection) and bound to _innerElement; it fetches
        /// folders and preview data and is shared with OutlookGrid.
        /// </summary>
        private MicrosoftOutlookListElementInfoHelper _elementInfoHelper;

        #endregion private Properties

        #region Properties

        public ConnectionInfo InnerConnection
        {
            get => _innerConnection;
            // The cast means assigning any ConnectionInfo that is not a
            // MicrosoftGraphConnectionInfo throws an InvalidCastException.
            set => _innerConnection = (MicrosoftGraphConnectionInfo) value;
        }

        internal bool Editing { get; }
        internal MicrosoftOutlookListElementInfo Element { get; private set; }

        #endregion Properties

        #region Constructors

        internal EditMicrosoftOutlookDataDialog()
        {
            InitializeComponent();

            // The reload indicator is hidden for packages of the Data type.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }

            try
            {
                // One binding per system time zone, keyed by its Id, for the timezone picker.
                var timeZoneBindings = TimeZoneInfo.GetSystemTimeZones().Select(i => new EditTimeDataDialog.TimeZoneBinding { ID = i.Id, DisplayName = i.DisplayName}).ToList();
                
                var utcId = "UTC";
                // A UTC entry with the localized default label goes first and is preselected, so a
                // new element starts on UTC.
                timeZoneBindings.Insert(0, new EditTimeDataDialog.TimeZoneBinding { ID = utcId, DisplayName = ResourcesHelper.GetValue("_General_Default_1")});

                TimezoneComboBox.ItemsSource = timeZoneBindings;
                TimezoneComboBox.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // A failure while listing time zones only shows an error; the dialog still opens
                // without a filled timezone list.
                MessageBoxHelper.ShowError(MainWindow.Current, ex);
            }
        }
        
        internal EditMicrosoftOutlookDataDialog(MicrosoftOutlookListElementInfo element) : this()
        {
            // A null element leaves the dialog in create mode, the same as the parameterless
            // constructor.
            if (element == null)
                return;

            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditMicrosoftOutlookDataDialog_EditOutlookData");

            Editing = true;
            Element = element;
            // Edits go to this clone; the original Element is only changed field by field in
            // OnOKButtonClick.
            _innerElement = (MicrosoftOutlookListElementInfo) Element.Clone();
        }
        
        #endregion Constructors

        #region Events

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                _innerElement ??= new MicrosoftOutlookListElementInfo();
                // The connection is cloned as well, so canceling leaves the element's own
                // connection unchanged; a missing or non-Graph connection becomes a new empty one.
                _innerConnection = _innerElement?.Connection?.Clone() as MicrosoftGraphConnectionInfo ?? new MicrosoftGraphConnectionInfo();

                _elementInfoHelper ??= new MicrosoftOutlookListElementInfoHelper(_innerElement, _innerConnection);
                    
                OutlookGrid.InfoHelper = _elementInfoHelper;

                ReloadIndicator.SetElement(_innerElement);

                if (Editing)
                {
                    // Only an existing element has data to show in the grid, so the data table is
                    // set up only when editing.
                    _elementInfoHelper.InitDataTable();

                    // The name is locked while editing.
                    NameTextBox.IsEnabled = false;
                    ElementToForm();
                }
                else
                {
                    // In create mode Element is a fresh placeholder until OK replaces it with
                    // _innerElement.
                    Element = new MicrosoftOutlookListElementInfo();
                    NameTextBox.Focus();
                }

                // This runs after the helper exists, so LoadConnection only repoints the helper at
                // _innerConnection instead of creating a second one.
                LoadConnection();

                _init = true;
            });
        }

        private async void OnLoadDataButtonClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing true makes a selected folder mandatory before a preview is loaded.
                if (!FormToElement(true))
                    return;

                // Die geladenen Daten müssen noch geprüft und evtl. bereinigt werden
                (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"), _elementInfoHelper.GetPreviewDataAsync).ConfigureAwait(true)).Handle(() =>
                {
                    // The freshly loaded element is validated; if there are any errors, they are
                    // joined into one message and the preview is discarded.
                    var results = new ValidationResultCollection();
                    _innerElement.Validate(results);

                    if (results.Errors.Count <= 0) return;
                    var sb = new StringBuilder();
                    sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                    sb.AppendLine();

                    foreach (var error in results.Errors)
                        sb.AppendLine(error.Message);

                    MessageBoxHelper.ShowError(this, sb.ToString());
                    _elementInfoHelper.ClearPreviewData();
                }, true, true, true);
            }
            catch (Exception exception)
            {
                // A thrown exception also discards any partial preview, so the grid never shows
                // half-loaded data.
                _elementInfoHelper.ClearPreviewData();
                MessageBoxHelper.ShowError(this, exception);
            }
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Form auf Element mappen (Anzeige -> Element -> LiveData)
                if (!FormToElement()) 
                    return;

                // Name geeignet zum Verwenden?
                if (!ConvertHelper.IsElementNameValid(NameTextBox.Text))
                {
                    // This check runs after FormToElement, so duplicate names and bad times are
                    // reported before a badly formed name.
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                    return;
                }

                // Name zuweisen 
                _innerElement.Name = NameTextBox.Text;

                // If the package does not know this connection Id yet (or there is no current
                // window or package), the connection gets a name derived from the element name.
                if (MainWindow.Current?.ViewModel?.Package?.Connections?[InnerConnection.Id] == null)
                    _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);

                // The folder chosen in the combo box and its list are written onto Element.
                if (OutlookFoldersComboBox.SelectedItem is MicrosoftOutlookFolderInfo item)
                {
                    Element.SelectedFolderID = item.Id;
                }

                if (OutlookFoldersComboBox.ItemsSource is MicrosoftOutlookFolderInfoCollection collection)
                {
                    Element.MicrosoftOutlookFolderInfoCollection = collection;
                }
                
                // The connection from the form is attached to the working copy.
                _innerElement.Connection = _innerConnection;

                if (!Editing)
                {
                    // A new element is handed back as the working copy itself.
                    Element = _innerElement;
                    DialogResult = true;
                    return;
                }

                #region Ergebnis aus Dialog holen (Element)

                // Columns and Items are cleared and refilled instead of reassigned, so the
                // original Element keeps its own collection objects while taking over the edited
                // contents.
                Element.Columns.Clear();
                Element.Columns.AddRange(_innerElement.Columns);
                Element.ReloadInterval = _innerElement.ReloadInterval;
                Element.ReloadState = _innerElement.ReloadState;
                Element.IsEnabled = _innerElement.IsEnabled;
                Element.Name = _innerElement.Name;

                Element.From = _innerElement.From;
                Element.To = _innerElement.To;
                Element.BodyAsHtml = _innerElement.BodyAsHtml;
                Element.SelectTimeframe = _innerElement.SelectTimeframe;
                Element.Timezone = _innerElement.Timezone;

                Element.Items.Clear();
                Element.Items.AddRange(_innerElement.Items);
                #endregion

                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Cancel discards the working copies; Element stays as it was.
            DialogResult = false;
        }
        #endregion Events

        #region Methods
        /// <summary>
        /// Validates the form and copies it into _innerElement and _innerConnection; it returns
        /// false after showing a message on the first failed check. verifyDetails additionally
        /// requires a selected folder.
        /// </summary>
        private bool FormToElement(bool verifyDetails = false)
        {
            // Name prüfen
            if (Editing)
            {
                // When editing, the element being edited is left out, so keeping its current name
                // is allowed; the name check ignores case.
                var list = ObdenixProject.Package.Data.Elements.Where(e => !e.Equals(Element)).ToList();
                if (!list.IsUnique(NameTextBox.Text, e => e.Name, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                    return false;
                }
            }
            else
            {
                // When creating, any existing element found under this name blocks it.
                if (ObdenixProject.Package.Data.Elements[NameTextBox.Text] != null)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                    return false; 
                }
            }

            DateTime from = new DateTime();
            // A value starting with "#{" is not parsed and is accepted as it is; any other text
            // must match the pattern yyyy-MM-dd HH:mm:ss exactly, so a missing seconds part or a
            // different separator fails.
            if (!FromTextBox.Text.StartsWith("#{", StringComparison.InvariantCulture) &&
                !DateTime.TryParseExact(FromTextBox.Text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out from))
            {
                MessageBoxHelper.Show(this,
                    ResourcesHelper.GetValue("_General_InvalidFormatForTheTimeIn_From_PleaseUseAFormatLike_Yyyy_MM_"));
                return false;
            }


            DateTime to = new DateTime();
            // The To field gets the same check, and it shows the same message as the From field.
            if (!ToTextBox.Text.StartsWith("#{", StringComparison.InvariantCulture) &&
                !DateTime.TryParseExact(ToTextBox.Text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out to))
            {
                MessageBoxHelper.Show(this,
                    ResourcesHelper.GetValue("_General_InvalidFormatForTheTimeIn_From_PleaseUseAFormatLike_Yyyy_MM_"));
                return false;
            }

            // The order of the two times is only compared when both are literal times, because a
            // "#{" value leaves its DateTime at the default.
            if (!ToTextBox.Text.StartsWith("#{", StringComparison.InvariantCulture) &&
                !FromTextBox.Text.StartsWith("#{", StringComparison.InvariantCulture) &&
                to < from)
            {
                MessageBoxHelper.Show(this,
                    ResourcesHelper.GetValue("EditMicrosoftCalendarDataDialog_TheTimeIn_To_HasToBeAfterTheTimeIn_From_"));
                return false;
            }

            // Anzeige -> Element
            _innerElement.From = FromTextBox.Text;
            _innerElement.To = ToTextBox.Text;
            // .Value throws if a checkbox is in its indeterminate (null) state.
            _innerElement.BodyAsHtml = BodyAsHtmlCheckBox.IsChecked.Value;
            _innerElement.SelectTimeframe = SelectTimeframeCheckbox.IsChecked.Value;
            _innerElement.Timezone = TimezoneComboBox.SelectedValue as string;
            
            // A null result means the connection control rejected its input, and the whole form is
            // refused.
            var result = MicrosoftGraphConnectionControl.FormToElement(_innerConnection);

            if (result == null)
            {
                return false;
            }
            
            InnerConnection = result;
            
            if (verifyDetails)
            {
                // SelectedFolderID is kept current by OutlookFoldersComboBox_SelectionChanged, so
                // this checks the combo box choice.
                if (_innerElement.SelectedFolderID == null)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditMicrosoftOutlookDataDialog_Please_Select_A_Folder"));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fills the controls from the element being edited; it is called only in edit mode from
        /// OnLoaded.
        /// </summary>
        private void ElementToForm()
        {
            NameTextBox.Text = Element.Name;

            // The folder combo box stays as it is unless folders were stored earlier; a stored Id
            // with no matching folder leaves nothing selected.
            if (_innerElement.MicrosoftOutlookFolderInfoCollection != null &&
                _innerElement.MicrosoftOutlookFolderInfoCollection.Count > 0)
            {
                OutlookFoldersComboBox.IsEnabled = true;
                OutlookFoldersComboBox.ItemsSource = _innerElement.MicrosoftOutlookFolderInfoCollection;
                OutlookFoldersComboBox.SelectedItem = ((MicrosoftOutlookFolderInfoCollection)OutlookFoldersComboBox.ItemsSource)
                    .FirstOrDefault(x => x.Id == _innerElement.SelectedFolderID);
            }

            FromTextBox.Text = Element.From;
            ToTextBox.Text = Element.To;
            BodyAsHtmlCheckBox.IsChecked = Element.BodyAsHtml;
            SelectTimeframeCheckbox.IsChecked = Element.SelectTimeframe;
            // Selecting by value depends on each binding's ID matching a stored zone Id such as
            // "UTC".
            TimezoneComboBox.SelectedValue = _innerElement.Timezone;
        }
        #endregion Methods

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The link is opened through ProcessHelper and marked as handled, so WPF does not also
            // try to navigate.
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        private async void OnRetrieveOutlookFoldersClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing false lets folders load before any folder has been chosen; only the
                // name, times and connection are checked.
                if (!FormToElement(false))
                    return;

                (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"), _elementInfoHelper.GetOutlookFolders).ConfigureAwait(true)).Handle(null, true, true, true);

                // The result is read back from _innerElement; the combo box is only enabled and
                // filled if at least one folder came back.
                if (_innerElement.MicrosoftOutlookFolderInfoCollection != null &&
                    _innerElement.MicrosoftOutlookFolderInfoCollection.Count > 0)
                {
                    OutlookFoldersComboBox.IsEnabled = true;
                    OutlookFoldersComboBox.ItemsSource = _innerElement.MicrosoftOutlookFolderInfoCollection;
                }
            }
            catch (Exception exception)
            {
                MessageBoxHelper.ShowError(this, exception);
            }
        }

        private void OutlookFoldersComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing the selection keeps the old SelectedFolderID.
                if (OutlookFoldersComboBox.SelectedItem is MicrosoftOutlookFolderInfo item)
                {
                    _innerElement.SelectedFolderID = item.Id;
                }
            }
            catch (Exception exception)
            {
                MessageBoxHelper.ShowError(this, exception);
            }
        }

        private void SelectTimeframeCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // The guard covers the handler running before TimeframeGrid has been assigned while
            // the window is still loading.
            if (TimeframeGrid != null)
            {
                TimeframeGrid.Visibility = Visibility.Visible;
            }
        }

        private void SelectTimeframeCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            TimeframeGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Pushes _innerConnection into the connection control and makes sure the helper uses it,
        /// creating the helper if it does not exist yet.
        /// </summary>
        public void LoadConnection()
        {
            MicrosoftGraphConnectionControl.LoadConnection(_innerConnection);

            if (_elementInfoHelper == null)
            {
                _elementInfoHelper = new MicrosoftOutlookListElementInfoHelper(_innerElement, _innerConnection);
                return;
            }

            _elementInfoHelper.Connection = _innerConnection;
        }
    }
}
