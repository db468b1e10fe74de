/*
 * Runs a WPF dialog that creates or edits a Microsoft Teams data source and its Microsoft Graph
 * connection. Edits go into a working element (`_innerElement`) and a working connection
 * (`_innerConnection`). A shared `MicrosoftTeamsListElementInfoHelper` uses these two objects to
 * fetch teams, channels and preview data. `OnLoaded` must run before the other handlers, because
 * it creates the working objects and the helper and only then sets `_init`. OK copies the working
 * values into `Element` or replaces `Element` with the working copy, and Cancel discards them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Controls;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Globalization;
using Obdenix.Designer.ConnectionManager;
using System.Text;
using Obdenix.Localization;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Designer.Controls;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditMicrosoftTeamsDataDialog.xaml
    /// </summary>
    public partial class EditMicrosoftTeamsDataDialog : ObdenixWindow,ISharedConnectionDialog
    {
        /// <summary>
        /// Stays false until `OnLoaded` has filled the form, so that team selection events raised
        /// while combo boxes are being populated do not start channel requests.
        /// </summary>
        bool _init;

        /// <summary>
        /// Working copy that the form and the helper change; in edit mode it is a clone, so
        /// `Element` stays untouched until OK.
        /// </summary>
        MicrosoftTeamsListElementInfo _innerElement;

        /// <summary>
        /// Working Graph connection, cloned from the element's connection or newly created in
        /// `OnLoaded`, and passed to the connection control and the helper.
        /// </summary>
        MicrosoftGraphConnectionInfo _innerConnection;


        /// <summary>
        /// Created once and shared by the data grid and every fetch, so it must point at the same
        /// `_innerElement` the form writes into.
        /// </summary>
        MicrosoftTeamsListElementInfoHelper _elementInfoHelper;

      

        /// <summary>
        /// Exposes the working connection through the shared-connection interface; the setter's
        /// explicit cast throws `InvalidCastException` for any other connection type.
        /// </summary>
        public ConnectionInfo InnerConnection
        {
            get { return _innerConnection; }
            set { _innerConnection = (MicrosoftGraphConnectionInfo)value; }
        }
        /// <summary>
        /// True only when the constructor received a non-null element; it selects between copying
        /// back into `Element` and replacing it on OK.
        /// </summary>
        internal bool Editing { get; }

        internal MicrosoftTeamsListElementInfo Element { get; private set; }

        /// <summary>
        /// Builds the form for a new data source and fills the time zone list; a failure while
        /// reading system time zones is shown as an error instead of stopping the dialog.
        /// </summary>
        internal EditMicrosoftTeamsDataDialog()
        {
            InitializeComponent();


            // For packages of type Data the reload indicator and its separator are hidden but
            // still take up their layout space.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Hidden;
                ReloadIndicatorSeparator.Visibility = Visibility.Hidden;
            }

            try
            {
                // Projects every system time zone into a binding object that holds its ID and its
                // display name.
                var timezones = (from i in TimeZoneInfo.GetSystemTimeZones() select new EditTimeDataDialog.TimeZoneBinding { ID = i.Id, DisplayName = i.DisplayName }).ToList();
                var unset = "UTC";

                // Puts a "UTC" entry with the localized default label at index 0 and selects it,
                // so a new element starts with UTC unless the user picks another zone.
                timezones.Insert(0, new EditTimeDataDialog.TimeZoneBinding { ID = unset, DisplayName = ResourcesHelper.GetValue("_General_Default_1") });
                TimezoneComboBox.ItemsSource = timezones;
                TimezoneComboBox.SelectedIndex = 0;

            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ex);
            }

        }
        /// <summary>
        /// Edit-mode constructor; with a null element it returns early and behaves like the
        /// parameterless one, with Editing false.
        /// </summary>
        internal EditMicrosoftTeamsDataDialog(MicrosoftTeamsListElementInfo element)
            : this()
        {

            if (element == null)
            {
                return;
            }

            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditMicrosoftTeamsDataDialog_EditTeamsData");

            Editing = true;
            Element = element;
            // Cloning keeps form edits off the original element, so Cancel needs no rollback.
            _innerElement = (MicrosoftTeamsListElementInfo)Element.Clone();
        }
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The setup runs inside `TryRun`, so an exception during loading is handled by that
            // helper rather than escaping the Loaded event.
            this.TryRun(() =>
            {
                
                // `_innerElement` is still null in create mode, because only the edit constructor
                // clones one.
                if (_innerElement == null)
                {
                    _innerElement = new MicrosoftTeamsListElementInfo();
                }

                // Clones the element's connection so that connection edits also stay local; when
                // there is no element or no connection, it starts from a new empty connection.
                _innerConnection = _innerElement?.Connection?.Clone() as MicrosoftGraphConnectionInfo ?? new MicrosoftGraphConnectionInfo();

                if (_elementInfoHelper == null)
                {
                    _elementInfoHelper = new MicrosoftTeamsListElementInfoHelper(_innerElement, _innerConnection);
                }

                TeamsGrid.InfoHelper = _elementInfoHelper;

                ReloadIndicator.SetElement(_innerElement);

                // In edit mode the helper's data table is set up before the form is filled; in
                // create mode `Element` gets an empty placeholder that OK later replaces with
                // `_innerElement`.
                if (Editing)
                {
                    _elementInfoHelper.InitDataTable();
                    ElementToForm(Element);
                }
                else
                {
                    Element = new MicrosoftTeamsListElementInfo();
                    NameTextBox.Focus();
                }
                // Pushes the working connection into the connection control and hands it to the
                // helper; it must run after `_innerConnection` has been assigned above.
                LoadConnection();

                _init = true;


                       
            });
        }


        /// <summary>
        /// Validates the form with the team and channel checks, then loads preview data through the
        /// helper behind a loading indicator; on an exception the preview is cleared and the error
        /// is shown.
        /// </summary>
        async void OnLoadDataButtonClickAsync(object sender, RoutedEventArgs e)
     {

            try
            {
                if (!FormToElement(true))
                {
                    return;
                }

               (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"), _elementInfoHelper.GetPreviewDataAsync).ConfigureAwait(true))
                .Handle(() =>
                {
                    // The lambda passed to `Handle` validates the working element and joins every
                    // error message, one per line, below a heading into a single message box; the
                    // preview is then cleared so that it does not show data for an invalid
                    // configuration.
                    var result = new ValidationResultCollection();
                    _innerElement.Validate(result);

                    if (result.Errors.Count > 0)
                    {
                        var value = new StringBuilder();
                        value.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                        value.AppendLine();
                        foreach (var error in result.Errors)
                        {
                            value.AppendLine(error.Message);
                        }
                       
                         MessageBoxHelper.ShowError(this, value.ToString());
                       
                        _elementInfoHelper.ClearPreviewData();
                    }

                });


            }
            catch (Exception ex)
            {
                _elementInfoHelper.ClearPreviewData();
                MessageBoxHelper.ShowError(this, ex);
            }
     }

        /// <summary>
        /// Commits the dialog: the form values are checked without the team and channel checks, the
        /// name must pass the element-name rule, and the values are then moved into `Element`.
        /// </summary>
        void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
             {
                 if (!FormToElement())
                 {
                     return;
                 }

                 if (!ConvertHelper.IsElementNameValid(NameTextBox.Text))
                 {
                     MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                     return;
                 }

                 _innerElement.Name = NameTextBox.Text;

                // Only a connection whose ID is not yet in the package's connection list gets a
                // name derived from the element name; an existing shared connection keeps its
                // name.
                if (MainWindow.Current?.ViewModel?.Package?.Connections?[InnerConnection.Id] == null)
                {
                    _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                }

              
                // Speichere die ausgewählten Werte in das Datenobjekt.
                if (TeamsMetadataComboBox.SelectedItem is MicrosoftTeamsMetadataInfo selectedTeam1)
                {
                    // Selections and the loaded team and channel lists are stored on `Element`, so
                    // that `ElementToForm` can restore the combo boxes when the dialog is opened
                    // again.
                    Element.SelectedTeamsID = selectedTeam1.Id;
                }

                if (TeamsChannelComboBox.SelectedItem is MicrosoftTeamsChannelInfo selectedChannel3)
                {
                    Element.SelectedChannelID = selectedChannel3.Id;
                }
                // Setze die Datenobjekte Collection für die ComboBoxen.
                if (TeamsMetadataComboBox.ItemsSource is MicrosoftTeamsMetadataInfoCollection teamsList)
                {
                    Element.MicrosoftTeamsMetadataInfoCollection = teamsList;
                }
                if (TeamsChannelComboBox.ItemsSource is MicrosoftTeamsChannelInfoCollection channelList)
                {
                    Element.MicrosoftTeamsChannelInfoCollection = channelList;
                }

                // When no mode item is selected, or its tag does not parse as a
                // `TeamsMessageMode`, the mode falls back to `Replies`.
                Element.MessageRetrievalMode = Enum.TryParse(((ComboBoxItem)MessageRetrievalModeComboBox.SelectedItem)?.Tag?.ToString(), out TeamsMessageMode modeInput) ? modeInput : TeamsMessageMode.Replies;
                Element.MessageID = MessageIDTextBox.Text;
                _innerElement.Connection = _innerConnection;

                // Create mode copies the mode and message ID into the working element and makes it
                // the result. Edit mode copies field by field onto the original instance, so that
                // existing references to `Element` see the changes.
                if (!Editing)
                {

                    _innerElement.MessageRetrievalMode = Element.MessageRetrievalMode;
                    _innerElement.MessageID = Element.MessageID;
                    Element = _innerElement;
                    DialogResult = true;

                }
            
                else
                {
                    // Columns and items are replaced completely rather than merged, so the edited
                    // element ends up with exactly the working copy's entries.
                    Element.Columns.Clear();
                    Element.Columns.AddRange(_innerElement.Columns);
                    Element.ReloadInterval = _innerElement.ReloadInterval;
                    Element.ReloadState = _innerElement.ReloadState;
                    Element.IsEnabled = _innerElement.IsEnabled;
                    Element.Name = _innerElement.Name;
                    Element.From = _innerElement.From;
                    Element.To = _innerElement.To;
                    Element.SelectTimeframe = _innerElement.SelectTimeframe;
                    Element.Timezone = _innerElement.Timezone;
                    Element.Items.Clear();
                    Element.Items.AddRange(_innerElement.Items);
                    DialogResult = true;
                }
            });

        }

        void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


        /// <summary>
        /// Validates and copies the common form fields into the working element and the connection.
        /// It returns false after showing a message at the first problem. With `verifyDetails` set,
        /// it also requires a selected team and channel and stores the mode and message ID.
        /// </summary>
        bool FormToElement(bool verifyDetails=false)
        {
            var dataInfo = ObdenixProject.Package.Data;

            if (Editing)
            {
                // In edit mode the element being edited is left out of the comparison, so keeping
                // its own name passes; the case-insensitive check means names such as "Teams" and
                // "teams" collide.
                if (!dataInfo.Elements.Where(e => !e.Equals(Element)).ToList().IsUnique(NameTextBox.Text, e => e.Name, StringComparison.OrdinalIgnoreCase))
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                    return false;
                }
            }
            else
            {
                // In create mode the lookup is by name in the package's data elements; any
                // existing element with that name blocks the new one.
                if (dataInfo.Elements[NameTextBox.Text] != null)
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                    return false;
                }
            }
            DateTime from = default;

            // Text that begins with "#{" is accepted without parsing. Any other text must match
            // "yyyy-MM-dd HH:mm:ss" exactly under the invariant culture, so a time written with a
            // one-digit hour or without seconds is rejected.
            if (!FromTextBox.Text.StartsWith("#{", StringComparison.InvariantCulture) && !DateTime.TryParseExact(FromTextBox.Text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out from))
            {
                Obdenix.Designer.Helpers.MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidFormatForTheTimeIn_From_PleaseUseAFormatLike_Yyyy_MM_"));
                return false;
            }

            DateTime to = default;

            // The To field is checked the same way and shows the same message text as the From
            // field.
            if (!ToTextBox.Text.StartsWith("#{", StringComparison.InvariantCulture) && !DateTime.TryParseExact(ToTextBox.Text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out to))
            {
                Obdenix.Designer.Helpers.MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidFormatForTheTimeIn_From_PleaseUseAFormatLike_Yyyy_MM_"));
                return false;
            }

            // The order check runs only when both values were parsed as dates; equal times pass,
            // because only a To value strictly earlier than From is rejected.
            if (!ToTextBox.Text.StartsWith("#{", StringComparison.InvariantCulture) && !FromTextBox.Text.StartsWith("#{", StringComparison.InvariantCulture))
            {
                if (to < from)
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditMicrosoftCalendarDataDialog_TheTimeIn_To_HasToBeAfterTheTimeIn_From_"));
                    return false;
                }
            }
            // The raw text is stored rather than the parsed date, which keeps any "#{" value
            // intact.
            _innerElement.From = FromTextBox.Text;
            _innerElement.To = ToTextBox.Text;
            _innerElement.SelectTimeframe = SelectTimeframeCheckbox.IsChecked.Value;
            _innerElement.Timezone = TimezoneComboBox.SelectedValue as string;

            // The connection control validates its own fields and returns null on failure, which
            // fails the whole form.
            var connection = MicrosoftGraphConnectionControl.FormToElement(_innerConnection);
            if (connection == null)
            {
                return false;
            }

            InnerConnection = connection;

            if (verifyDetails)
            {
                
                // Überprüfen Sie, ob eine Auswahl getroffen wurde
                if (_innerElement.SelectedTeamsID == null)
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditMicrosoftTeamsDataDialog_Please_Select_A_Team"));
                    return false;
                }
              
                // Überprüfen Sie, ob eine Auswahl getroffen wurde
                if (_innerElement.SelectedChannelID == null)
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditMicrosoftTeamsDataDialog_Please_Select_A_Channel"));
                    return false;
                }
                // Unlike the OK handler, this uses `Enum.Parse` directly on the selected item's
                // tag, with no fallback value.
                _innerElement.MessageRetrievalMode=(TeamsMessageMode)Enum.Parse(typeof(TeamsMessageMode), ((ComboBoxItem)MessageRetrievalModeComboBox.SelectedItem).Tag.ToString());
                _innerElement.MessageID = MessageIDTextBox.Text;
            }
            return true;
        }

        /// <summary>
        /// Fills the controls from the element being edited. The team and channel combo boxes are
        /// enabled and populated only when their stored lists are non-empty, and an item is
        /// selected only if its ID matches the stored ID.
        /// </summary>
        void ElementToForm(MicrosoftTeamsListElementInfo element)
        {
            NameTextBox.Text = Element.Name;

            if (_innerElement.MicrosoftTeamsMetadataInfoCollection!=null && _innerElement.MicrosoftTeamsMetadataInfoCollection.Count>0)
            {
                TeamsMetadataComboBox.IsEnabled = true;
                TeamsMetadataComboBox.ItemsSource = _innerElement.MicrosoftTeamsMetadataInfoCollection;
                TeamsMetadataComboBox.SelectedItem = ((MicrosoftTeamsMetadataInfoCollection)TeamsMetadataComboBox.ItemsSource).FirstOrDefault(x => x.Id == _innerElement.SelectedTeamsID);
            }

            if (_innerElement.MicrosoftTeamsChannelInfoCollection != null && _innerElement.MicrosoftTeamsChannelInfoCollection.Count > 0)
            {
                TeamsChannelComboBox.IsEnabled = true;
                TeamsChannelComboBox.ItemsSource = _innerElement.MicrosoftTeamsChannelInfoCollection;
                TeamsChannelComboBox.SelectedItem = ((MicrosoftTeamsChannelInfoCollection)TeamsChannelComboBox.ItemsSource).FirstOrDefault(x => x.Id == _innerElement.SelectedChannelID);
            }

            FromTextBox.Text = Element.From;
            ToTextBox.Text = Element.To;
            SelectTimeframeCheckbox.IsChecked = Element.SelectTimeframe;
            TimezoneComboBox.SelectedValue = _innerElement.Timezone;
            // The mode item is matched by comparing its tag text with the enum name; the message
            // ID panel is shown only for the `Replies` mode.
            MessageRetrievalModeComboBox.SelectedItem = MessageRetrievalModeComboBox.Items
                  .OfType<ComboBoxItem>()
                  .FirstOrDefault(item => item.Tag?.ToString() == _innerElement.MessageRetrievalMode.ToString());
            
            MessageIDTextBox.Text = _innerElement.MessageID;
            MessageIDStackPanel.Visibility = _innerElement.MessageRetrievalMode == TeamsMessageMode.Replies ? Visibility.Visible : Visibility.Collapsed;

        }

        /// <summary>
        /// Opens the link target through the process helper and marks the navigation as handled, so
        /// the hyperlink does not try to navigate itself.
        /// </summary>
        void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        /// <summary>
        /// Loads the working connection into the connection control and either creates the helper
        /// or points the existing helper at this connection.
        /// </summary>
        public void LoadConnection()
        {

            MicrosoftGraphConnectionControl.LoadConnection(_innerConnection);
            if (_elementInfoHelper == null)
            {
                _elementInfoHelper = new MicrosoftTeamsListElementInfoHelper(_innerElement, _innerConnection);
            }
            else
            {
                _elementInfoHelper.Connection = _innerConnection;
            }
        }

        /// <summary>
        /// Checks the form, fetches the teams list through the helper, then fills the team combo
        /// box and selects the team that was chosen before, if it is still present.
        /// </summary>
        async void OnRetrieveTeamsDataClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!FormToElement())
                {
                    return;
                }

                // Führen Sie die Methode in einem Task aus, um die Benutzeroberfläche nicht zu blockieren.
                (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"),
                    _elementInfoHelper.GetTeamsMetadata)).Handle();

               
                // Setze unsere Collection als ItemsSource für die ComboBox.
                if (_innerElement.MicrosoftTeamsMetadataInfoCollection != null && _innerElement.MicrosoftTeamsMetadataInfoCollection.Count > 0)
                {
                    TeamsMetadataComboBox.IsEnabled = true;
                    TeamsMetadataComboBox.ItemsSource = _innerElement.MicrosoftTeamsMetadataInfoCollection;
                }

                var previousTeam = _innerElement.MicrosoftTeamsMetadataInfoCollection?
                    .FirstOrDefault(item => item.Id == _innerElement.SelectedTeamsID);

                // Setting `SelectedItem` to a different team raises the team selection handler,
                // which then loads that team's channels.
                if (previousTeam != null)
                {
                    TeamsMetadataComboBox.SelectedItem = previousTeam;
                }


            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }


        /// <summary>
        /// Stores the chosen team's ID, then loads its channels and selects the previously chosen
        /// channel again if it is still in the new list.
        /// </summary>
        private async void TeamsMetadataComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Skips events raised before `OnLoaded` finishes, for example when `ElementToForm`
                // sets `ItemsSource` and `SelectedItem`.
                if (!_init)
                {
                    return;
                }

                // The form is checked again before each channel fetch, so that the helper works
                // with the current connection values.
                if (!FormToElement())
                {
                    return;
                }

                // A selection change that yields no team, such as a cleared selection, keeps the
                // previously stored team ID.
                if (TeamsMetadataComboBox.SelectedItem is MicrosoftTeamsMetadataInfo selectedTeam)
                {
                    _innerElement.SelectedTeamsID = selectedTeam.Id;
                }
                (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"), _elementInfoHelper.GetTeamsChannels)
                    .ConfigureAwait(true)).Handle();

                if (_innerElement.MicrosoftTeamsChannelInfoCollection != null && _innerElement.MicrosoftTeamsChannelInfoCollection.Count > 0)
                {
                    TeamsChannelComboBox.IsEnabled = true;
                    TeamsChannelComboBox.ItemsSource = _innerElement.MicrosoftTeamsChannelInfoCollection;
                    var previousChannel = _innerElement.MicrosoftTeamsChannelInfoCollection
                        .FirstOrDefault(channel => channel.Id == _innerElement.SelectedChannelID);

                    if (previousChannel != null)
                    {
                        TeamsChannelComboBox.SelectedItem = previousChannel;
                    }
                }



            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }

        }

        /// <summary>
        /// Only records the chosen channel's ID; a cleared selection keeps the old ID.
        /// </summary>
        private void TeamsChannelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                if (TeamsChannelComboBox.SelectedItem is MicrosoftTeamsChannelInfo selectedChannel)
                {
                    _innerElement.SelectedChannelID = selectedChannel.Id;
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }

        }
    
        /// <summary>
        /// `TimeframeGrid` can be null here, so the check avoids a `NullReferenceException`.
        /// </summary>
        void SelectTimeframeCheckbox_Checked(object sender, RoutedEventArgs e)
        {
	        if (TimeframeGrid != null)
	        {

		        TimeframeGrid.Visibility = Visibility.Visible;
	        }
        }

        /// <summary>
        /// Hides the time frame fields when the option is turned off; their text stays and is still
        /// checked by `FormToElement`.
        /// </summary>
        void SelectTimeframeCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            TimeframeGrid.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Shows the message ID field only when the selected mode is `Replies`. The panel may not
        /// exist yet, so its visibility is set only after a null check.
        /// </summary>
        private async void MessageRetrievalModeComboBox_SelectionChanged(object sender, RoutedEventArgs args)
        {
            var comboBox = MessageRetrievalModeComboBox.SelectedItem as ComboBoxItem;
            if (comboBox != null)
            {
                // Der Tag-Wert enthält den Enum-Namen (z. B. "Replies").
                if ((TeamsMessageMode)Enum.Parse(typeof(TeamsMessageMode), comboBox.Tag.ToString()) == TeamsMessageMode.Replies)
                {
                    if (MessageIDStackPanel != null)
                    {
                        MessageIDStackPanel.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (MessageIDStackPanel != null)
                    {
                        MessageIDStackPanel.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

	}
}
