/*
 * Drives a WPF dialog that creates or edits an MQTT list data source, working on copies of the
 * element and its connection so the caller's element changes only when OK succeeds. Loading fills
 * the form from those copies and builds a helper over them that produces the tester grid's tables
 * and runs the preview listener. Grid edits, message type changes and subscription additions or
 * removals rebuild the tester columns and stop any running listener. Both the enable-listener path
 * and OK run FormToElement first, which validates the form and writes it into the copies; OK then
 * settles connection sharing in UpdateConnection and copies the working values onto Element field
 * by field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Localization;
using Syncfusion.UI.Xaml.Grid;
using MessageBox = System.Windows.MessageBox;
using System.Net.Http;
using System.Windows.Navigation;
using System.Security.Cryptography.X509Certificates;
using Obdenix.Designer.Core.X509Certificates;
using MQTTnet.Protocol;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

namespace Obdenix.Designer
{
    public partial class EditMqttDataDialog : ObdenixWindow, ISharedConnectionDialog
    {
        /// <summary>
        /// Working copies that the form edits. For a new element they are created in the
        /// constructor; for an existing one they are cloned in OnLoaded, so until then they are
        /// null unless InnerConnection is set.
        /// </summary>
        private MqttListElementInfo _innerElement;
        private MqttConnectionInfo _innerConnection;
        /// <summary>
        /// Built in OnLoaded over the two working copies and disposed when the window closes. It
        /// stays null before load, which is why the InnerConnection setter and the close handler
        /// check it first.
        /// </summary>
        private MqttListElementInfoHelper _elementInfoHelper = null;

        /// <summary>
        /// Holds a subscription's Title or TopicFilter as it was when a cell edit began, so
        /// OnSubscriptionCellEndEdit can put it back when the new title is blank or already used.
        /// </summary>
        private string _oldSubscriptionCellValue = string.Empty;

        /// <summary>
        /// True only when an existing element was passed to the constructor; it locks the name box
        /// and switches FormToElement to the uniqueness check that skips the element itself.
        /// </summary>
        internal bool Editing { get; }

        /// <summary>
        /// The setter casts to MqttConnectionInfo, so any other ConnectionInfo type throws
        /// InvalidCastException. A new connection is passed on to the helper as well if the helper
        /// already exists.
        /// </summary>
        public ConnectionInfo InnerConnection
        {
            get { return _innerConnection; }
            set
            {
                _innerConnection = (MqttConnectionInfo)value;

                if (_elementInfoHelper != null) _elementInfoHelper.InnerConnection = _innerConnection;
            }
        }

        /// <summary>
        /// The element returned to the caller: the edited one, or a fresh instance for a new data
        /// source. Its fields are written only in OnOKButtonClick, after every check there has
        /// passed.
        /// </summary>
        internal MqttListElementInfo Element { get; private set; }

        #region [ctor]

        /// <summary>
        /// With no element, the dialog opens in create mode.
        /// </summary>
        internal EditMqttDataDialog() : this(null)
        { }

        /// <summary>
        /// A non-null element switches to edit mode and retitles the window, but cloning waits for
        /// OnLoaded. A null element gets blank working copies right away.
        /// </summary>
        internal EditMqttDataDialog(MqttListElementInfo element)
        {
            InitializeComponent();

            if (element != null)
            {
                Element = element;

                LocalizationManager.SetResourceValue(LocalizationManager.Property(this, Window.TitleProperty), "EditMqttDataDialog_EditMQTTData");
                Editing = true;
            }
            else
            {
                Element = new MqttListElementInfo();

                _innerElement = new MqttListElementInfo();
                _innerConnection = new MqttConnectionInfo();
            }
        }

        #endregion



        #region [Window/Element Intiaiize]

        /// <summary>
        /// Fills the controls from the working copies. Order matters here: the helper is created
        /// before LoadMessageType, which rebuilds the tester table through it. The Datapath
        /// checkbox handlers are attached only after its starting state is set, so setting that
        /// state does not trigger a reload.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (Editing)
                {
                    // The form edits these clones; Element keeps its values until OnOKButtonClick
                    // copies the working ones onto it.
                    _innerElement = (MqttListElementInfo)Element.Clone();
                    _innerConnection = (MqttConnectionInfo)_innerElement.Connection.Clone();

                    // The Datapath option starts checked if any subscription already has a
                    // datapath; the loop stops at the first one found.
                    foreach (var sub in _innerElement.Subscriptions)
                    {
                        if (!string.IsNullOrEmpty(sub.Datapath))
                        {
                            DatapathCheckBox.IsChecked = true;
                            break;
                        }
                    }
                    
                    // An existing data source cannot be renamed here, and OnNameTextBoxLostFocus
                    // also ignores the box while editing.
                    NameTextBox.IsEnabled = false;
                }
                else NameTextBox.Focus();

                TriggeringFlowsIndicator.SetElement(_innerElement);

                IsEnabledCheckBox.IsChecked = _innerElement.IsEnabled;
                _elementInfoHelper = new MqttListElementInfoHelper(_innerElement, _innerConnection);

                NameTextBox.Text = _innerElement.Name;

                // Adds one item per enum name, so LoadConnection can later select the connection's
                // type from these values.
                foreach (string name in Enum.GetNames(typeof(MqttAuthenticationType)))
                {
                    AuthenticationComboBox.Items.Add(Enum.Parse(typeof(MqttAuthenticationType), name));
                }

                // Invariant culture keeps the number free of culture-specific group separators,
                // matching the int.TryParse in FormToElement.
                QueueSizeTextBox.Text = _innerElement.QueueSize.ToString(CultureInfo.InvariantCulture);

                // The grid is bound straight to the working element's subscription collection, so
                // cell edits change the clone and not Element.
                SubscriptionsGrid.ItemsSource = _innerElement.Subscriptions;
                DatapathCheckBox.Checked += OnDatapathCheckBoxChanged;
                DatapathCheckBox.Unchecked += OnDatapathCheckBoxChanged;

                LoadConnection();

                MessageTypeComboBox.Items.Add(MqttMessageType.Simple);
                MessageTypeComboBox.Items.Add(MqttMessageType.Dynamic);
                MessageTypeComboBox.Items.Add(MqttMessageType.Advanced);

                MessageTypeComboBox.SelectedItem = _innerElement.MessageType;
                LoadMessageType();

                // Restores stored items into the tester table that LoadMessageType has just built,
                // clearing any blank row it added first. Each item's values fill the row by
                // position in ValueOfType order; for example, an item with values a and b fills
                // columns 0 and 1 and leaves the rest empty. Items are read from Element, not from
                // the clone.
                DataTable dt = MqttTesterGrid.ItemsSource as DataTable;

                if (dt != null && Element.Items != null)
                {
                    dt.Rows.Clear();

                    foreach (ObjectElementInfo item in Element.Items)
                    {
                        DataRow row = dt.NewRow();

                        int valueIndex = 0;

                        foreach (DataElementInfo value in item.ValueOfType)
                        {
                            row[valueIndex++] = value.Value;
                        }

                        dt.Rows.Add(row);
                    }
                }
            });
        }

        /// <summary>
        /// The helper is disposed only if load created it; a window closed before OnLoaded has
        /// nothing to release.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs args)
        {
            if (_elementInfoHelper != null) _elementInfoHelper.Dispose();
        }

        #endregion

        #region [Events]

        /// <summary>
        /// For a new data source, the typed name reaches the working element as soon as the box
        /// loses focus; FormToElement writes it again on OK and before previewing.
        /// </summary>
        private void OnNameTextBoxLostFocus(object sender, RoutedEventArgs args)
        {
            if (!this.Editing) _innerElement.Name = this.NameTextBox.Text;
        }

        /// <summary>
        /// The Datapath column's visibility depends on the checkbox, so the whole message type
        /// layout and the tester columns are redone.
        /// </summary>
        private void OnDatapathCheckBoxChanged(object sender, RoutedEventArgs args)
        {
            this.LoadMessageType();
        }

        /// <summary>
        /// Any change to the broker settings stops a running preview listener, so the preview does
        /// not keep showing data from settings that no longer match the form.
        /// </summary>
        private void OnConnectionInformationChanged(object sender, RoutedEventArgs args)
        {
            DisableListener();
        }

        private void OnConnectionInformationLostFocus(object sender, RoutedEventArgs args)
        {
            DisableListener();
        }

        /// <summary>
        /// Stores the chosen type on the working element. An item that is not an MqttMessageType
        /// shows an error, but titles and layout are still refreshed for the type already stored.
        /// </summary>
        private void OnMessageTypeChanged(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (sender is ComboBox comboBox && comboBox.SelectedItem is MqttMessageType messageType)
                {
                    _innerElement.MessageType = messageType;
                }
                else
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditMqttDataDialog_ComboboxItemDoesNotMatchType_0_", typeof(MqttMessageType).Name));
                }
                
                // Titles are regenerated before LoadMessageType rebuilds the tester columns, which
                // are built from the subscriptions.
                _innerElement.GenerateEmptySubscriptionTitles();
                LoadMessageType();
            });
        }

        /// <summary>
        /// Shows only the credential fields the chosen type uses: username and password for Basic,
        /// the certificate panel for Certificate, and all three for BasicCertificate. FormToElement
        /// clears whatever this hides, so hidden values are never saved.
        /// </summary>
        private void OnAuthenticationSelectionChanged(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (AuthenticationComboBox.SelectedItem is MqttAuthenticationType authenticationType)
                {
                    switch (authenticationType)
                    {
                        case MqttAuthenticationType.None:
                            UsernameStackPanel.Visibility = Visibility.Collapsed;
                            PasswordStackPanel.Visibility = Visibility.Collapsed;
                            CertificateStackPanel.Visibility = Visibility.Collapsed;
                            break;

                        case MqttAuthenticationType.Basic:
                            UsernameStackPanel.Visibility = Visibility.Visible;
                            PasswordStackPanel.Visibility = Visibility.Visible;
                            CertificateStackPanel.Visibility = Visibility.Collapsed;
                            break;

                        case MqttAuthenticationType.Certificate:
                            UsernameStackPanel.Visibility = Visibility.Collapsed;
                            PasswordStackPanel.Visibility = Visibility.Collapsed;
                            CertificateStackPanel.Visibility = Visibility.Visible;
                            break;

                        case MqttAuthenticationType.BasicCertificate:
                            UsernameStackPanel.Visibility = Visibility.Visible;
                            PasswordStackPanel.Visibility = Visibility.Visible;
                            CertificateStackPanel.Visibility = Visibility.Visible;
                            break;
                    }
                }

                // The certificate button text is refreshed with every selection change as well.
                UpdateCertificateButtons();
            });
        }

        /// <summary>
        /// Opens the certificate manager limited to the personal (My) store, preselecting the
        /// current certificate's thumbprint when there is one. Only a confirmed dialog replaces the
        /// connection's certificate; cancelling leaves it unchanged.
        /// </summary>
        private void OnLoadCertificateButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                StoreName storeName = StoreName.My;

                ManageX509CertificatesDialog dlg = new ManageX509CertificatesDialog(CertificateType.MQTT, new List<StoreName> { storeName }, new Tuple<string, StoreName>(_innerConnection?.Certificate?.Thumbprint, storeName), false, true)
                {
                    Owner = this
                };

                if (dlg.ShowDialog() == true)
                {
                    _innerConnection.Certificate = dlg.Certificate;
                }

                UpdateCertificateButtons();
            });
        }

        private void OnSubscriptionCellBeginEdit(object sender, CurrentCellBeginEditEventArgs args)
        {
            this.TryRun(() =>
            {
                // Grid row indexes include the header row, so the row is shifted down by one to
                // index Subscriptions; grid column indexes start after the row header, if shown.
                // For example, the first data row in the Title column arrives as (1, 1) and maps to
                // Subscriptions[0] and Columns[1].
                int rowIndex = args.RowColumnIndex.RowIndex - 1;
                int columIndex = args.RowColumnIndex.ColumnIndex - GridIndexResolver.ResolveToStartColumnIndex(SubscriptionsGrid);

                // Columns are matched against the named column objects, because their positions
                // vary with which columns are hidden. Edits in other columns leave the previously
                // remembered value in place.
                if (SubscriptionsGrid.Columns[columIndex].Equals(SubscriptionsTitleColumn))
                {
                    _oldSubscriptionCellValue = _innerElement.Subscriptions[rowIndex].Title;
                }
                else if (SubscriptionsGrid.Columns[columIndex].Equals(SubscriptionsTopicColumn))
                {
                    _oldSubscriptionCellValue = _innerElement.Subscriptions[rowIndex].TopicFilter;
                }
            });
        }


        /// <summary>
        /// Checks the committed cell. A blank title is reverted, and a title that matches another
        /// subscription ignoring case is reported and reverted. A topic edit gives an untitled
        /// subscription a generated unique title, but only when the collection validates cleanly.
        /// Afterwards the selection is cleared and the tester columns are rebuilt from the updated
        /// subscriptions.
        /// </summary>
        private void OnSubscriptionCellEndEdit(object sender, CurrentCellEndEditEventArgs e)
        {
            this.TryRun(() =>
            {
                int rowIndex = e.RowColumnIndex.RowIndex - 1;
                int columIndex = e.RowColumnIndex.ColumnIndex - GridIndexResolver.ResolveToStartColumnIndex(SubscriptionsGrid);

                if (SubscriptionsGrid.Columns[columIndex].Equals(SubscriptionsTitleColumn))
                {
                    string newTitle = _innerElement.Subscriptions[rowIndex].Title;
                    // The edited row counts itself, so 2 or more means another subscription
                    // already has the title; for example, editing a title to temp next to an
                    // existing Temp gives a count of 2.
                    int count = 0;

                    if (String.IsNullOrWhiteSpace(newTitle))
                    {
                        _innerElement.Subscriptions[rowIndex].Title = _oldSubscriptionCellValue;
                    }
                    else
                    {
                        foreach (var sub in _innerElement.Subscriptions)
                        {
                            count += sub.Title.Equals(newTitle, StringComparison.InvariantCultureIgnoreCase) ? 1 : 0;
                        }

                        if (count >= 2)
                        {
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditMqttDataDialog_SubscriptionTitleMustBeUnique_"));
                            _innerElement.Subscriptions[rowIndex].Title = _oldSubscriptionCellValue;
                        }
                    }
                }
                else if (SubscriptionsGrid.Columns[columIndex].Equals(SubscriptionsTopicColumn))
                {
                    ValidationResultCollection vrc = new ValidationResultCollection();
                    _innerElement.Subscriptions.Validate(vrc);

                    // A title is generated only when validation finds no errors and this row has
                    // no title yet, so an invalid topic never produces a title.
                    if (vrc.Errors.Count <= 0 && string.IsNullOrEmpty(_innerElement.Subscriptions[rowIndex].Title))
                    {
                        // Example: if CreateTitle gives T and the existing titles are T and T_0,
                        // the loop tries T_0, then T_1, and assigns T_1. If T is free it is used
                        // as is.
                        string newTitle = _innerElement.Subscriptions[rowIndex].CreateTitle();
                        uint uniquifier = 0;

                        // Lazy query over the live collection, evaluated again on each Contains
                        // call; the current row is left out while its title is still empty.
                        IEnumerable<string> existingTitles = _innerElement.Subscriptions
                            .Where(s => !String.IsNullOrEmpty(s.Title))
                            .Select(s => s.Title);

                        string proposedTitle = String.Empty;

                        if (!existingTitles.Contains(newTitle))
                        {
                            proposedTitle = newTitle;
                        }

                        // An empty proposal forces at least one pass, which is how a base title
                        // that is already taken gets its numeric suffix.
                        while (proposedTitle.IsNullOrEmpty() || existingTitles.Contains(proposedTitle))
                        {
                            // The check comes before the increment, so the counter never wraps
                            // back to 0 and the loop cannot run forever.
                            if (uniquifier == uint.MaxValue)
                            {
                                throw new ArgumentOutOfRangeException(
                                    ResourcesHelper.GetValue("_General_CouldNotGenerateUniqueTitle_MaxAmountOfTitles_0_Reached_", uint.MaxValue));
                            }

                            proposedTitle = newTitle + "_" + (uniquifier++).ToString(CultureInfo.InvariantCulture);
                        }

                        _innerElement.Subscriptions[rowIndex].Title = proposedTitle;
                    }
                }

                // Titles and topics define the tester columns, so they are rebuilt after every
                // committed edit.
                SubscriptionsGrid.ClearSelections(false);

                LoadTesterColumns();
            });
        }

        /// <summary>
        /// Moves the caret to the end of the text when the grid's edit box appears, and only if the
        /// box actually took focus.
        /// </summary>
        private void OnSubscriptionEditTextBoxLoaded(object sender,
            RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    if (textBox.Focus()) textBox.SelectionStart = textBox.Text.Length;
                }

            });
        }

        /// <summary>
        /// Asks before the grid deletes rows; answering No cancels the deletion.
        /// </summary>
        public void OnSubscriptionRowsDeleting(object sender, RecordDeletingEventArgs args)
        {
            this.TryRun(() =>
            {
                if (!MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_AreYouSureYouWantToDeleteThisSubscription_"), MessageBoxButton.YesNo)) args.Cancel = true;
            });
        }



        /// <summary>
        /// Fills a row's QoS box when it loads, adding the three levels in ascending order.
        /// </summary>
        private void QosComboBoxInitSource(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                ComboBox comboBox = sender as ComboBox;

                if (comboBox != null)
                {
                    // update QOS values if mqttqualityofservicelevel is extended.
                    comboBox.Items.Add(MqttQualityOfServiceLevel.AtMostOnce);
                    comboBox.Items.Add(MqttQualityOfServiceLevel.AtLeastOnce);
                    comboBox.Items.Add(MqttQualityOfServiceLevel.ExactlyOnce);

                    // The bound QoS is read again now that the items exist. Index 0 is used only
                    // when nothing could be selected from the binding.
                    comboBox.GetBindingExpression(ComboBox.SelectedItemProperty)?.UpdateTarget();
                    if (comboBox.SelectedIndex < 0) comboBox.SelectedIndex = 0;
                }

            });
        }

        /// <summary>
        /// Only a change made with the drop-down open clears the grid selection; changes made
        /// without opening it, such as from the binding, leave the selection as it is.
        /// </summary>
        private void OnSubscriptionsQosComboBoxSelectionChanged(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                ComboBox comboBox = sender as ComboBox;
                if (comboBox != null)
                {
                    if (comboBox.IsDropDownOpen)
                    {
                        SubscriptionsGrid.ClearSelections(false);
                    }
                }
            });
        }

        /// <summary>
        /// Handles the Click event of the addSubscriptionButton control.
        /// Adds a new mqtt subscription and put the new element in grid edit mode.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnAddSubscriptionButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                // Adding rebuilds the tester columns before the new row is put into edit mode
                // below.
                this.AddSubscription(new MqttListElementSubscriptionTopicInfo());

                // Every listed message type opens the Topic column. Only an unlisted type falls
                // back to the first visible column, and IndexOf gives -1 when there is none.
                int columnOffset;

                switch (_innerElement.MessageType)
                {
                    case MqttMessageType.Simple:
                        columnOffset = SubscriptionsGrid.Columns.IndexOf(SubscriptionsTopicColumn);
                        break;

                    case MqttMessageType.Dynamic:
                        columnOffset = SubscriptionsGrid.Columns.IndexOf(SubscriptionsTopicColumn);
                        break;

                    case MqttMessageType.Advanced:
                        columnOffset = SubscriptionsGrid.Columns.IndexOf(SubscriptionsTopicColumn);
                        break;

                    default:
                        columnOffset = SubscriptionsGrid.Columns.IndexOf(SubscriptionsGrid.Columns.FirstOrDefault(c => c.IsHidden == false));
                        break;
                }

                // Grid column indexes start after the row header, if shown; see
                // OnSubscriptionCellBeginEdit.
                int columnIndex = columnOffset + GridIndexResolver.ResolveToStartColumnIndex(SubscriptionsGrid);

                if (columnIndex == -1)
                {
                    LogHelper.Error(ResourcesHelper.GetValue("EditMqttDataDialog_InternalError_CouldNotFindAVisibleColumnToOpenEditmode_Colum"));
                    return;
                }

                // The row index equals the new count because grid rows begin with the header.
                // After a third subscription is added, the count is 3, which is grid row 3 and
                // Subscriptions[2].
                var index = new Syncfusion.UI.Xaml.ScrollAxis.RowColumnIndex(_innerElement.Subscriptions.Count, columnIndex);

                // UpdateLayout makes the grid create the new row before the current cell moves to
                // it and editing begins.
                SubscriptionsGrid.UpdateLayout();
                SubscriptionsGrid.MoveCurrentCell(index);
                SubscriptionsGrid.SelectionController.CurrentCellManager.BeginEdit();

                InputScrollViewer.ScrollToBottom();
            });
        }

        /// <summary>
        /// Deletes the subscription bound to the clicked row's button, after confirmation; a button
        /// without a subscription parameter does nothing.
        /// </summary>
        private void OnDeleteSubscriptionButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                Button button = sender as Button;

                if (button != null)
                {
                    MqttListElementSubscriptionTopicInfo element = button.CommandParameter as MqttListElementSubscriptionTopicInfo;

                    if (element != null)
                    {
                        if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_AreYouSureYouWantToDeleteThisSubscription_"), MessageBoxButton.YesNo))
                        {
                            this.RemoveSubscription(element);
                        }
                    }
                }
            });
        }


        /// <summary>
        /// Starts a preview listener with the current form values. FormToElement must succeed
        /// first, because the helper works over the working copies it fills. The connection gets
        /// five seconds; on timeout the message names the broker and port, evaluating a scripted
        /// server so the resolved host is shown. Other exceptions reach TryRunAsync, and the
        /// buttons switch only on success.
        /// </summary>
        private async void OnEnableListenerButtonClick(object sender, RoutedEventArgs args)
        {
            await this.TryRunAsync(async () =>
            {
                //Ensure that the form is filled correctly
                //Don't change the element because on error the dialog remains open with the changed properties in fields.
                if (!this.FormToElement())
                    return;

                using CancellationTokenSource cts = new CancellationTokenSource(5000);

                try
                {
                    // ConfigureAwait(true) resumes on the UI thread, which the button and grid
                    // updates that follow need.
                    await _elementInfoHelper.GetPreviewDataAsync(cts.Token).ConfigureAwait(true);
                    DisableListenerButton.Visibility = Visibility.Visible;
                    EnableListenerButton.Visibility = Visibility.Collapsed;
                    // The tester grid switches from the empty layout table to the table the helper
                    // filled with preview data.
                    this.MqttTesterGrid.ItemsSource = _elementInfoHelper.LastPreviewData.DataTable;
                }
                catch (OperationCanceledException)
                {
                    string server = _innerConnection.Server;
                    server = ScriptHelper.ContainsCode(server) ? ScriptHelper.EvalText(server) : server;
                    throw new MessageException(ResourcesHelper.GetValue("EditMqttDataDialog_CouldNotConnectToBrokerOn_0_1_", server, _innerConnection.Port));
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Stops the preview listener; DisableListener switches the buttons back once it has
        /// disconnected.
        /// </summary>
        private async void OnDisableListenerButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRunAsync(async () =>
            {
                await DisableListener().ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Empties the tester table. Simple keeps one blank row, matching the layout
        /// LoadTesterColumns builds.
        /// </summary>
        private void OnTesterClearButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                DataTable dt = this.MqttTesterGrid?.ItemsSource as DataTable;
                if (dt != null)
                {
                    dt.Rows.Clear();

                    if (_innerElement.MessageType == MqttMessageType.Simple)
                    {
                        dt.Rows.Add(dt.NewRow());
                    }
                }
            });
        }

        /// <summary>
        /// Commits the dialog: the name is cleaned and shown, the form is validated into the
        /// working copies, connection sharing is settled, and only then are the working values
        /// copied onto Element. If any step fails, the method returns with the dialog open and no
        /// Element field written.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var cleanDataSourceName))
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                    return;
                }

                //Visualize the cleaned data source name
                this.NameTextBox.Text = cleanDataSourceName;

                //Ensure that the form is filled correctly
                //Don't change the element because on error the dialog remains open with the changed properties in fields.
                if (!this.FormToElement())
                    return;

                // A false result means the user cancelled the shared-connection prompt.
                if (!UpdateConnection(this.Element, this._innerConnection)) 
                    return;

                // The helper saves its items before Columns and Items are copied from the working
                // element further down.
                _elementInfoHelper.SaveItemsToListElement();

                Element.Name = NameTextBox.Text;
                Element.QueueSize = _innerElement.QueueSize;
                // Element takes the working connection object itself, so a name or Id change made
                // in UpdateConnection goes with it.
                Element.Connection = _innerConnection;
                Element.MessageType = _innerElement.MessageType;
                Element.Subscriptions = _innerElement.Subscriptions;
                Element.IsEnabled = _innerElement.IsEnabled;

                // With the Datapath option unchecked, every subscription's datapath is cleared; an
                // indeterminate checkbox counts as checked and keeps them.
                if (!this.DatapathCheckBox.IsChecked.GetValueOrDefault(true))
                {
                    foreach (MqttListElementSubscriptionTopicInfo sub in Element.Subscriptions)
                    {
                        sub.Datapath = string.Empty;
                    }
                }

                Element.Columns = _innerElement.Columns;
                Element.Items = _innerElement.Items;

                DialogResult = true;
            });
        }

        /// <summary>
        /// Cancelling leaves Element as it was, since only the working copies were edited.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion

        /// <summary>
        /// Re-raises the wheel event on the sender's parent (a panel's parent first, otherwise a
        /// control's), so an outer container can scroll while the pointer is over an inner control.
        /// The original event is marked handled so it is forwarded only once.
        /// </summary>
        private void HandoverMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (!e.Handled)
                {
                    e.Handled = true;
                    var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = MouseWheelEvent, Source = sender };
                    (((sender as Panel)?.Parent as UIElement) ?? ((sender as Control)?.Parent as UIElement)).RaiseEvent(eventArg);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// User dialog-specific method to initialize controls
        /// </summary>
        public void LoadConnection()
        {
            this.TryRun(() =>
            {
                // A missing connection shows an error and leaves all the connection fields at
                // their defaults.
                if (_innerConnection == null)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_CouldNotLoadConnection_ConnectionNotFound_"));
                    return;
                }

                // Pasted certificates are processed before the fields are filled and before the
                // authentication type is read from the connection below.
                _innerConnection.ProcessPastedCertificates();

                MqttBrokerCodeTextBox.Text = _innerConnection.Server;
                MqttBrokerPortTextBox.Text = _innerConnection.Port.ToString(CultureInfo.InvariantCulture);
                KeepAliveTextBox.Text = _innerConnection.KeepAlive.ToString(CultureInfo.InvariantCulture);
                ClientIdCodeTextBox.Text = _innerConnection.ClientID;
                UseCleanSessionCheckBox.IsChecked = _innerConnection.CleanSession;
                UseTlsCheckBox.IsChecked = _innerConnection.UseTls;

                UsernameTextBox.Text = _innerConnection.UserName ?? string.Empty;
                PasswordPasswordBox.Password = _innerConnection.Password ?? string.Empty;

                // The selection comes from GetAuthenticationType on the connection; FormToElement
                // later decides which credentials to keep from this selection.
                AuthenticationComboBox.SelectedItem = _innerConnection.GetAuthenticationType();
            });
        }

        /// <summary>
        /// Validates the form and writes it into the working copies, showing a message and
        /// returning false at the first failure. When editing, the name must be unique ignoring
        /// case among the other data sources; a new name must not be found by the package's
        /// indexer. Port and keep-alive must parse as non-negative integers, with an empty port
        /// meaning 0. Fields written before the final validation stay on the working copies even if
        /// that validation fails.
        /// </summary>
        private bool FormToElement()
        {
            var package = ObdenixProject.Package;
            var dataInfo = package.Data;

            if (Editing)
            {
                if (!dataInfo.Elements.Where(e => !e.Equals(Element)).ToList().IsUnique(NameTextBox.Text, e => e.Name, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                    return false;
                }
            }
            else if (dataInfo.Elements[NameTextBox.Text] != null)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                return false;
            }

            string mqttBrokerServer = MqttBrokerCodeTextBox.Text ?? string.Empty;

            int mqttBrokerPort;
            if (!int.TryParse(string.IsNullOrEmpty(MqttBrokerPortTextBox.Text) ? "0" : MqttBrokerPortTextBox.Text, out mqttBrokerPort) || mqttBrokerPort < 0)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidPort_"));
                return false;
            }

            // Default queue size for Simple and Dynamic, whose layouts hide the queue size box;
            // only Advanced parses the box.
            int messageQueueSize = 15;

            switch (_innerElement.MessageType)
            {
                case MqttMessageType.Advanced:
                    if (!int.TryParse(QueueSizeTextBox.Text, out messageQueueSize))
                    {
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidQueueSize_"));
                        return false;
                    }
                    break;
            }

            int keepAlive;

            // A null text box counts as 60, while empty text fails to parse and is rejected.
            if (!int.TryParse(KeepAliveTextBox?.Text ?? "60", out keepAlive) || keepAlive < 0)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditMqttDataDialog_TheInsertedValueForKeepAliveIsNotValid_HasToBeANumberGreater"));
                return false;
            }

            _innerElement.IsEnabled = IsEnabledCheckBox.IsChecked.GetValueOrDefault(true);

            _innerConnection.Server = mqttBrokerServer;
            _innerConnection.Port = mqttBrokerPort;

            // An authentication type must be selected, because SelectedItem is unboxed directly
            // here and below.
            if ((MqttAuthenticationType)AuthenticationComboBox.SelectedItem == MqttAuthenticationType.Basic || (MqttAuthenticationType)AuthenticationComboBox.SelectedItem == MqttAuthenticationType.BasicCertificate)
            {
                _innerConnection.UserName = UsernameTextBox.Text ?? string.Empty;
                _innerConnection.Password = PasswordPasswordBox.Password ?? string.Empty;
            }
            else
            {
                _innerConnection.UserName = string.Empty;
                _innerConnection.Password = string.Empty;
            }

            // Types without a certificate drop both the certificate and its thumbprint.
            if ((MqttAuthenticationType)AuthenticationComboBox.SelectedItem != MqttAuthenticationType.Certificate &&
                (MqttAuthenticationType)AuthenticationComboBox.SelectedItem != MqttAuthenticationType.BasicCertificate)
            {
                _innerConnection.Certificate = null;
                _innerConnection.CertificateThumbprint = null;
            }

            _innerConnection.KeepAlive = keepAlive;

            _innerConnection.ClientID = ClientIdCodeTextBox.Text;
            _innerConnection.CleanSession = UseCleanSessionCheckBox.IsChecked.GetValueOrDefault();
            _innerConnection.UseTls = UseTlsCheckBox.IsChecked.GetValueOrDefault();

            // Connection and element errors go into one collection, so every issue is listed in a
            // single message.
            ValidationResultCollection vrs = new ValidationResultCollection();

            _innerConnection.Validate(vrs);

            _innerElement.QueueSize = messageQueueSize;
            _innerElement.Name = this.NameTextBox.Text;

            _innerElement.Validate(vrs);

            if (vrs.Errors.Any())
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                builder.AppendLine();

                foreach (var error in vrs.Errors)
                {
                    builder.AppendLine(error.Message);
                }

                MessageBoxHelper.ShowError(this, builder.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disconnects the preview listener, then shows the enable button again; the UI thread is
        /// kept after the await because the button updates follow it.
        /// </summary>
        private async Task DisableListener()
        {
            await _elementInfoHelper.DisconnectAsync().ConfigureAwait(true);
            EnableListenerButton.Visibility = Visibility.Visible;
            DisableListenerButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Decides how a changed connection that other data sources may share gets saved. When the
        /// connection is new or unchanged, it is only renamed after this data source. When other
        /// data sources reference it, the user chooses Update all (name and Id stay), Create new
        /// (new name, Id cleared) or Cancel (returns false).
        /// </summary>
        private bool UpdateConnection(ListElementInfo listElement, ConnectionManager.ConnectionInfo innerConnection)
        {
            var affectedDatasources = ConnectionManagerHelper.GetDatasourceReferences(innerConnection.Id);

            // Only consider the connection modified if the values changed for the existing one, not for a new one
            if (MainWindow.Current?.ViewModel?.Package?.Connections?[innerConnection.Id] is ConnectionManager.ConnectionInfo oldConnection && 
                oldConnection.Equals(innerConnection) == false)
            {
                // Example: if data sources A and B reference the connection while A is being
                // edited, the count is 2 and the prompt appears. If only A references it, the
                // count is 1 and includes the name, so the connection is just renamed.
                if ((!affectedDatasources.Contains(listElement.Name) && affectedDatasources.Count > 0) || affectedDatasources.Count > 1)
                {
                    string message = "";
                    foreach (var affectedDatasource in affectedDatasources)
                    {
                        message += "\r\n" + affectedDatasource;
                    }

                    int decision = MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + message, new Dictionary<string, int>
                    {
                        {ResourcesHelper.GetValue("_General_UpdateAll"), 1 },
                        {ResourcesHelper.GetValue("_General_CreateNew"), 2 },
                        {ResourcesHelper.GetValue("_General_Cancel"), 0 },
                    });

                    // Zero or less, including the Cancel choice, stops OK. Choice 1 keeps the
                    // shared name and Id, so every listed data source sees the change.
                    if (decision <= 0)
                    {
                        return false;
                    }
                    else if (decision == 2)
                    {
                        innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                        // Clearing the Id and giving the connection a name based on this data
                        // source separates it from the shared connection's Id.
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

            return true;
        }

        /// <summary>
        /// Sets the layout for the message type. Simple and Dynamic show the Datapath option and
        /// the Title column, with the Datapath column following the checkbox. Advanced shows the
        /// queue size instead and hides both columns. Any other value leaves the layout alone but
        /// still rebuilds the tester columns.
        /// </summary>
        private void LoadMessageType()
        {
            switch (_innerElement.MessageType)
            {
                case MqttMessageType.Simple:
                    QueueSizeStackPanel.Visibility = Visibility.Collapsed;
                    DatapathStackPanel.Visibility = Visibility.Visible;
                    SubscriptionsTitleColumn.IsHidden = false;
                    SubscriptionsDatapathColumn.IsHidden = !(DatapathCheckBox.IsChecked.GetValueOrDefault());
                    break;

                case MqttMessageType.Dynamic:
                    QueueSizeStackPanel.Visibility = Visibility.Collapsed;
                    DatapathStackPanel.Visibility = Visibility.Visible;
                    SubscriptionsTitleColumn.IsHidden = false;
                    SubscriptionsDatapathColumn.IsHidden = !(DatapathCheckBox.IsChecked.GetValueOrDefault());
                    break;

                case MqttMessageType.Advanced:
                    QueueSizeStackPanel.Visibility = Visibility.Visible;
                    DatapathStackPanel.Visibility = Visibility.Collapsed;
                    SubscriptionsTitleColumn.IsHidden = true;
                    SubscriptionsDatapathColumn.IsHidden = true;
                    break;

                default:
                    break;
            }

            LoadTesterColumns();
        }

        /// <summary>
        /// Rebuilds the tester table from the current subscriptions after stopping any listener.
        /// Simple gets one empty row for values. Dynamic gets one row per subscription with its
        /// title in the Title column; for example, subscriptions Temp and Hum give two rows.
        /// Advanced starts empty, and a table without columns gets no rows.
        /// </summary>
        private void LoadTesterColumns()
        {
            DisableListener();

            // Columns are recreated on the working element before the helper's empty table is
            // requested.
            _innerElement.CreateColumnsFromSubscriptions(true);

            MqttTesterGrid.ItemsSource = _elementInfoHelper.GetEmptyDataTable();

            if (MqttTesterGrid.ItemsSource is DataTable dt && dt.Columns.Count > 0)
            {
                switch (_innerElement.MessageType)
                {
                    case MqttMessageType.Simple:
                        dt.Rows.Add(dt.NewRow());
                        break;

                    case MqttMessageType.Dynamic:
                        var titleColumn = dt.Columns["Title"];

                        foreach (MqttListElementSubscriptionTopicInfo sub in _innerElement.Subscriptions)
                        {
                            DataRow row = dt.NewRow();
                            row[titleColumn] = sub.Title;

                            dt.Rows.Add(row);
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Adds the subscription unless that same instance is already present, then rebuilds the
        /// tester columns in either case.
        /// </summary>
        private void AddSubscription(MqttListElementSubscriptionTopicInfo subscription)
        {
            if (subscription == null)
            {
                throw new ArgumentNullException("subscription");
            }

            if (!_innerElement.Subscriptions.Contains(subscription))
            {
                _innerElement.Subscriptions.Add(subscription);
            }

            this.LoadTesterColumns();
        }

        /// <summary>
        /// Returns true only if the subscription was present and was removed; the tester columns
        /// are rebuilt in every case.
        /// </summary>
        private bool RemoveSubscription(MqttListElementSubscriptionTopicInfo subscription)
        {
            bool result = false;

            if (subscription == null)
            {
                throw new ArgumentNullException("subscription");
            }

            if (_innerElement.Subscriptions.Contains(subscription))
            {
                result = _innerElement.Subscriptions.Remove(subscription);
            }

            this.LoadTesterColumns();

            return result;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI through ProcessHelper, then marks the event handled.
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        /// <summary>
        /// The button text shows whether the working connection currently has a certificate; a null
        /// connection counts as having none.
        /// </summary>
        private void UpdateCertificateButtons()
        {
            if (_innerConnection?.Certificate == null)
            {
                LoadCertificateButton.Content = ResourcesHelper.GetValue("_General_LoadCertificate");
            }
            else
            {
                LoadCertificateButton.Content = ResourcesHelper.GetValue("EditMqttDataDialog_UpdateCertificate"); 
            }
        }
    }
}
