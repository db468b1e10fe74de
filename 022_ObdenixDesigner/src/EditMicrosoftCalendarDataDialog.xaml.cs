/*
 * Runs a WPF dialog that creates or edits a Microsoft calendar list data element backed by a
 * Microsoft Graph connection. Edits go to a working copy (`_innerElement`) and a cloned
 * connection, not to `Element`. `OnLoaded` must run first: it creates the working objects and the
 * helper, fills the form and loads the connection control. The preview, group-retrieval and OK
 * handlers all call `FormToElement` first, which checks the form and copies its values into the
 * working copy. OK then either makes the working copy the result or copies its values into the
 * edited element, and closes with `DialogResult` true.
 */
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaktionslogik für EditMicrosoftCalendarDataDialog.xaml
    /// </summary>
    public partial class EditMicrosoftCalendarDataDialog : ISharedConnectionDialog
    {
        /// <summary>
        /// Set to true once `OnLoaded` has finished setting up the form.
        /// </summary>
        private bool _init;
        /// <summary>
        /// Working copy that collects form values: a clone of the edited element, or a new element
        /// made in `OnLoaded`; its values reach `Element` only when OK succeeds.
        /// </summary>
        private MicrosoftCalendarList2ElementInfo _innerElement;

        /// <summary>
        /// Working connection that both the helper and the Graph connection control are bound to.
        /// </summary>
        private MicrosoftGraphConnectionInfo _innerConnection;

        /// <summary>
        /// Exposes the working connection as its base type; the setter casts, so assigning any
        /// other connection type throws `InvalidCastException`.
        /// </summary>
        public ConnectionInfo InnerConnection
        {
            get => _innerConnection;
            set => _innerConnection = (MicrosoftGraphConnectionInfo) value;
        }

        /// <summary>
        /// Loads preview data and calendar groups for the working element and connection; built
        /// once, either in `OnLoaded` or in `LoadConnection`.
        /// </summary>
        private MicrosoftCalendarListElementInfoHelper _elementInfoHelper;

        /// <summary>
        /// True only when the element-taking constructor got a non-null element.
        /// </summary>
        internal bool Editing { get; }
        /// <summary>
        /// In edit mode this is the element being edited; in create mode `OnLoaded` sets a blank
        /// placeholder, and OK replaces it with the working copy.
        /// </summary>
        internal MicrosoftCalendarList2ElementInfo Element { get; private set; }

        /// <summary>
        /// Create-mode constructor; the edit constructor chains to it, so both get the same
        /// timezone list.
        /// </summary>
        internal EditMicrosoftCalendarDataDialog()
        {
            InitializeComponent();

            // Data packages get no reload indicator.
            if(ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }

            try
            {
                var timezones = TimeZoneInfo.GetSystemTimeZones()
                    .Select(i => new EditTimeDataDialog.TimeZoneBinding
                    {
                        ID = i.Id,
                        DisplayName = i.DisplayName
                    })
                    .ToList();

                // A "UTC" entry goes first with the localized default label, so index 0 is the
                // default and stores "UTC" as the timezone value.
                string customUTCDescription = "UTC";

                timezones.Insert(0, new EditTimeDataDialog.TimeZoneBinding()
                {
                    ID = customUTCDescription,
                    DisplayName = ResourcesHelper.GetValue("_General_Default_1")
                });

                TimezoneComboBox.ItemsSource = timezones;

                TimezoneComboBox.SelectedIndex = 0;
            }
            catch(Exception exc)
            {
                // A failure here is shown rather than thrown, and the timezone list is left unset.
                MessageBoxHelper.ShowError(MainWindow.Current, exc);
            }
        }

        /// <summary>
        /// A null element leaves the dialog in create mode, with the title unchanged and `Editing`
        /// false.
        /// </summary>
        internal EditMicrosoftCalendarDataDialog(MicrosoftCalendarList2ElementInfo element) : this()
        {
            if(element == null) return;

            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditMicrosoftCalendarDataDialog_EditCalendarData");

            Editing = true;
            Element = element;

            // Cloning means Cancel leaves the original untouched; OK copies the changes back field
            // by field.
            _innerElement = (MicrosoftCalendarList2ElementInfo) Element.Clone();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if(_innerElement == null)
                {
                    _innerElement = new MicrosoftCalendarList2ElementInfo();
                }

                // The connection is cloned too, so edits in the connection control do not touch
                // the element's connection before OK. A missing connection, or one of another
                // type, yields a new one.
                _innerConnection = _innerElement?.Connection?.Clone() as MicrosoftGraphConnectionInfo ??
                                   new MicrosoftGraphConnectionInfo();

                // When the helper already exists, `LoadConnection` below only repoints it at the
                // working connection.
                if(_elementInfoHelper == null)
                {
                    _elementInfoHelper = new MicrosoftCalendarListElementInfoHelper(_innerElement, _innerConnection);
                }

                CalendarGrid.InfoHelper = _elementInfoHelper;

                ReloadIndicator.SetElement(_innerElement);

                // `InitDataTable` runs before the form is filled, and the name box is locked
                // because the name may not change while editing.
                if(Editing)
                {
                    _elementInfoHelper.InitDataTable();
                    NameTextBox.IsEnabled = false;
                    ElementToForm(Element);
                }
                else
                {
                    Element = new MicrosoftCalendarList2ElementInfo();
                    NameTextBox.Focus();
                }

                // Pushes the working connection into the connection control; `_init` is set only
                // after this.
                LoadConnection();
                _init = true;
            });
        }

        /// <summary>
        /// Being `async void`, this handler catches everything itself. Passing true for
        /// `verifyDetails` means a specific calendar must have a group before the preview is
        /// fetched.
        /// </summary>
        private async void OnLoadDataButtonClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                if(!FormToElement(true)) return;

                // `ConfigureAwait(true)` resumes on the UI thread, which the message boxes and
                // control updates below need.
                var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"),
                    async cancellationToken => { await _elementInfoHelper.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true); }).ConfigureAwait(true);

                result.Handle(() =>
                {
                    var results = new ValidationResultCollection();

                    _innerElement.Validate(results);

                    // The message has a header line, a blank line, then one line per validation
                    // error; the preview is cleared so invalid data isn't left displayed.
                    if(results.Errors.Count > 0)
                    {
                        var stringBuilder = new StringBuilder();

                        stringBuilder.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                        stringBuilder.AppendLine();

                        foreach(var error in results.Errors)
                        {
                            stringBuilder.AppendLine(error.Message);
                        }

                        MessageBoxHelper.ShowError(this, stringBuilder.ToString());
                        _elementInfoHelper.ClearPreviewData();
                    }
                    
                }, true, true, true);
            }
            catch(Exception ex)
            {
                // Clears any partial preview before reporting the error.
                _elementInfoHelper.ClearPreviewData();
                
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Checks names in order: uniqueness and form values first, then the name's syntax.
                if(!FormToElement()) return;

                if(!ConvertHelper.IsElementNameValid(NameTextBox.Text))
                {
                    MessageBoxHelper.Show(
                        this,
                        ResourcesHelper.GetValue(
                            "_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                    return;
                }

                _innerElement.Name = NameTextBox.Text;

                // If the package has no connection with this id, or any link in the chain is null,
                // the connection is named from the element name; an existing shared connection
                // keeps its name.
                if(MainWindow.Current?.ViewModel?.Package?.Connections?[InnerConnection.Id] == null)
                {
                    _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                }

                // The chosen group and the fetched group list are written straight to `Element`,
                // not to the working copy.
                var selectedGroup = CalendarGroupsComboBox.SelectedItem as MicrosoftCalendarGroupInfo;
                if(selectedGroup != null)
                {
                    Element.SelectedGroupID = selectedGroup.Id;
                }

                if (CalendarGroupsComboBox.ItemsSource is MicrosoftCalendarGroupInfoCollection microsoftCalendarGroupInfoCollection)
                {
                    Element.MicrosoftCalendarGroupInfoCollection = microsoftCalendarGroupInfoCollection;
                }

                _innerElement.Connection = _innerConnection;

                // In create mode the working copy itself becomes the result.
                if(!Editing)
                {
                    Element = _innerElement;
                    this.DialogResult = true;
                }
                else
                {
                    // In edit mode the existing instance is updated in place, so anything holding
                    // a reference to it sees the new values; `Columns` and `Items` are cleared and
                    // refilled, not reassigned.
                    Element.Columns.Clear();
                    Element.Columns.AddRange(_innerElement.Columns);
                    Element.ReloadInterval = _innerElement.ReloadInterval;
                    Element.ReloadState = _innerElement.ReloadState;
                    Element.IsEnabled = _innerElement.IsEnabled;
                    Element.Name = _innerElement.Name;
                    Element.From = _innerElement.From;
                    Element.To = _innerElement.To;
                    Element.DateOutputFormat = _innerElement.DateOutputFormat;
                    Element.Connection = _innerConnection;
                    Element.BodyAsHtml = _innerElement.BodyAsHtml;
                    Element.SelectTimeframe = _innerElement.SelectTimeframe;
                    Element.SpecificCalendar = _innerElement.SpecificCalendar;
                    Element.Timezone = _innerElement.Timezone;
                    Element.MaxItems = _innerElement.MaxItems;

                    Element.Items.Clear();
                    Element.Items.AddRange(_innerElement.Items);

                    this.DialogResult = true;
                }
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Checks the form and copies it into the working element and connection, returning false
        /// at the first failure. The element fields are written before the connection check, so a
        /// failed connection still leaves them updated.
        /// </summary>
        private bool FormToElement(bool verifyDetails = false)
        {
            DataInfo dataInfo = ObdenixProject.Package.Data;

            if(Editing)
            {
                // Editing: the name must differ, ignoring case, from every other element's name.
                // For example, "cal" is rejected if another element is named "Cal"; the element
                // itself is excluded.
                if(!dataInfo.Elements.Where(e => !e.Equals(Element)).ToList().IsUnique(NameTextBox.Text, e => e.Name, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBoxHelper.Show(this,
                        ResourcesHelper.GetValue(
                            "_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                    return false;
                }
            }
            else
            {
                // Creating: any element found under the typed name rejects it.
                if(dataInfo.Elements[NameTextBox.Text] != null)
                {
                    MessageBoxHelper.Show(this,
                        ResourcesHelper.GetValue(
                            "_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                    return false;
                }
            }

            DateTime startTime = default(DateTime);

            // Text starting with "#{" skips parsing; anything else must match "yyyy-MM-dd
            // HH:mm:ss" exactly, including two-digit hours and seconds.
            if(!FromTextBox.Text.StartsWith("#{", StringComparison.InvariantCulture) && !DateTime.TryParseExact(FromTextBox.Text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None,out startTime))
            {
                MessageBoxHelper.Show(this,
                    ResourcesHelper.GetValue(
                        "_General_InvalidFormatForTheTimeIn_From_PleaseUseAFormatLike_Yyyy_MM_"));
                return false;
            }

            DateTime endTime = default(DateTime);

            // To uses the same rule and the same message key as From.
            if(!ToTextBox.Text.StartsWith("#{", StringComparison.InvariantCulture) && !DateTime.TryParseExact(ToTextBox.Text, "yyyy-MM-dd HH:mm:ss",
                   CultureInfo.InvariantCulture, DateTimeStyles.None,out endTime))
            {
                MessageBoxHelper.Show(this,
                    ResourcesHelper.GetValue(
                        "_General_InvalidFormatForTheTimeIn_From_PleaseUseAFormatLike_Yyyy_MM_"));
                return false;
            }

            // Order is checked only when both values are literal dates; equal times pass.
            if(!ToTextBox.Text.StartsWith("#{", StringComparison.InvariantCulture) &&
               !FromTextBox.Text.StartsWith("#{", StringComparison.InvariantCulture) && endTime < startTime)
            {
                MessageBoxHelper.Show(this,
                    ResourcesHelper.GetValue(
                        "EditMicrosoftCalendarDataDialog_TheTimeIn_To_HasToBeAfterTheTimeIn_From_"));
                return false;
            }

            try
            {
                // Formatting the current time with the entered pattern detects bad patterns
                // through `FormatException`. For example, a single character that is not a
                // standard specifier, such as "Q", throws, while "yyyy" passes.
                DateTime date = DateTime.Now;
                date.ToString(DateOutputFormatTextBox.Text);
            }
            catch (FormatException)
            {
                MessageBoxHelper.Show(this,
                    ResourcesHelper.GetValue(
                        "EditMicrosoftCalendarDataDialog_InvalidDateOutputFormat_"));
                return false;
            }

            // A negative value aborts without a message from this method. The value is stored as
            // an invariant string, and `ElementToForm` parses it back.
            var maxRows = MaxRowsTextBox.MaxRows;
            if (maxRows < 0)
            {
                return false;
            }
            _innerElement.MaxItems = maxRows.ToString(CultureInfo.InvariantCulture);

            _innerElement.SpecificCalendar = SpecificCalendarCheckbox.IsChecked.Value;
            _innerElement.From = FromTextBox.Text;
            _innerElement.To = ToTextBox.Text;
            _innerElement.DateOutputFormat = DateOutputFormatTextBox.Text;
            _innerElement.BodyAsHtml = BodyAsHtmlCheckBox.IsChecked.Value;
            _innerElement.SelectTimeframe = SelectTimeframeCheckbox.IsChecked.Value;
            // Stores the `ID` of the chosen timezone entry, for example "UTC" for the first entry.
            _innerElement.Timezone = TimezoneComboBox.SelectedValue as string;
            
            // The control returns the updated connection, or null when its input is invalid; a
            // non-null result replaces the working connection through the casting setter.
            var connection = this.MicrosoftGraphConnectionControl.FormToElement(_innerConnection);
            if(connection == null)
            {
                return false;
            }

            this.InnerConnection = connection;

            // Only the preview path requires a group for a specific calendar; OK and group
            // retrieval skip this check.
            if (verifyDetails)
            {
                if (_innerElement.SpecificCalendar && _innerElement.SelectedGroupID == null)
                {
                    MessageBoxHelper.Show(this,
                        ResourcesHelper
                            .GetValue("EditMicrosoftCalendarDataDialog_Please_Select_A_Calendar_Group"));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fills the controls from `Element` and the working copy, which hold the same values right
        /// after cloning.
        /// </summary>
        private void ElementToForm(MicrosoftCalendarList2ElementInfo element)
        {
            NameTextBox.Text = Element.Name;

            // The group box is filled and enabled only when groups were saved with the element.
            if (_innerElement.MicrosoftCalendarGroupInfoCollection != null && _innerElement.MicrosoftCalendarGroupInfoCollection.Count > 0)
            {
                CalendarGroupsComboBox.IsEnabled = true;
                this.CalendarGroupsComboBox.ItemsSource = _innerElement.MicrosoftCalendarGroupInfoCollection;
                // Reselects the stored group by id; if that id is no longer in the list, nothing
                // is selected.
                this.CalendarGroupsComboBox.SelectedItem = ((MicrosoftCalendarGroupInfoCollection)this.CalendarGroupsComboBox.ItemsSource).FirstOrDefault(x => x.Id == _innerElement.SelectedGroupID);
            }

            SpecificCalendarCheckbox.IsChecked = Element.SpecificCalendar;
            FromTextBox.Text = Element.From;
            ToTextBox.Text = Element.To;
            DateOutputFormatTextBox.Text = Element.DateOutputFormat;
            BodyAsHtmlCheckBox.IsChecked = Element.BodyAsHtml;
            SelectTimeframeCheckbox.IsChecked = Element.SelectTimeframe;
            
            TimezoneComboBox.SelectedValue = _innerElement.Timezone;

            // A `MaxItems` that is not an integer shows as 0.
            var maxRows = int.TryParse(_innerElement.MaxItems, out var mRow) ? mRow : 0;
            MaxRowsTextBox.MaxRows = maxRows;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link target externally and marks the event handled, so WPF does not
            // navigate itself.
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        private void SelectTimeframeCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // The grid may still be null if the check box fires during `InitializeComponent`,
            // before the grid field is assigned.
            if (TimeframeGrid != null)
            {
                TimeframeGrid.Visibility = Visibility.Visible;
            }
        }

        private void SelectTimeframeCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (TimeframeGrid != null)
            {
                TimeframeGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Loads the working connection into the connection control and keeps the helper pointed at
        /// the current working connection, creating the helper if needed.
        /// </summary>
        public void LoadConnection()
        {
            MicrosoftGraphConnectionControl.LoadConnection(_innerConnection);

            if(_elementInfoHelper == null)
            {
                _elementInfoHelper = new MicrosoftCalendarListElementInfoHelper(_innerElement, _innerConnection);
            }
            else
            {
                _elementInfoHelper.Connection = _innerConnection;
            }
        }

        /// <summary>
        /// Checks the form without requiring a group, clears the group list, then asks the helper
        /// for groups and reads them from the working element's collection.
        /// </summary>
        private async void RetrieveCalendarGroups_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!FormToElement())
                    return;

                // Clearing first means a failed or empty fetch leaves no stale groups to pick.
                CalendarGroupsComboBox.ItemsSource = null;

                var result = await TaskRunner
                    .RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"),
                        _elementInfoHelper.GetCalendarGroups)
                    .ConfigureAwait(true);

                result.Handle(null, true, true, true);

                // The box is enabled only when at least one group came back.
                if (_innerElement.MicrosoftCalendarGroupInfoCollection is { Count: > 0 })
                {
                    CalendarGroupsComboBox.IsEnabled = true;
                    CalendarGroupsComboBox.ItemsSource = _innerElement.MicrosoftCalendarGroupInfoCollection;
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void CalendarGroupsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A cleared selection (null) keeps the previously stored group id.
                var selectedGroup = CalendarGroupsComboBox.SelectedItem as MicrosoftCalendarGroupInfo;
                if (selectedGroup != null)
                {
                    _innerElement.SelectedGroupID = selectedGroup.Id;
                }
            }
            catch (Exception exception)
            {
                MessageBoxHelper.ShowError(this, exception);
            }
        }

        private void SpecificCalendarCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // Same null guard as the timeframe grid, for events raised during initialization.
            if (SpecificCalendarGrid != null)
            {
                SpecificCalendarGrid.Visibility = Visibility.Visible;
            }
        }

        private void SpecificCalendarCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (SpecificCalendarGrid != null)
            {
                SpecificCalendarGrid.Visibility = Visibility.Collapsed;
            }
        }
    }
}
