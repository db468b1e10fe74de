/*
 * Lets the user create or edit a BACnet list data source. Every form change goes into a clone,
 * _innerElement, made in the edit constructor or in WindowLoaded, and the caller's element is only
 * updated when OK succeeds. A helper wrapping the clone loads the preview data that OK requires. A
 * single-device subscription reads IP, port and device ID from the form, while a multi-device one
 * uses objects marked in a separate subscription dialog, whose tree cache and selection this
 * window keeps between openings. WindowLoaded creates the helper that the buttons rely on.
 */
using Obdenix.Common.DataReload;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.DataClients.BacNet.TreeViewDemo;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Obdenix.Designer
{
    public partial class EditBacNetDataDialog : ObdenixWindow
    {
        /// <summary>
        /// Indicates whether the dialog will add a new element to the resource package or edit an existing element.
        /// </summary>
        internal bool Editing { get; }

        /// <summary>
        /// Gets the resulting DataElementInfo object from the input of the dialog.
        /// </summary>
        internal BacNetListElementInfo Element { get; private set; }
        /// <summary>
        /// Edits go into this copy first, so cancelling the dialog leaves the caller's element
        /// unchanged.
        /// </summary>
        private BacNetListElementInfo _innerElement; // internal clone of the Element object
        /// <summary>
        /// Tree of devices and objects handed to the subscription dialog, so a reopened dialog
        /// starts from the earlier tree and marks.
        /// </summary>
        private ObservableCollection<TreeViewBacNetObjectNode> _bacNetTreeCache = new ObservableCollection<TreeViewBacNetObjectNode>();
        
        /// <summary>
        /// References picked in the subscription dialog; a non-empty list is needed before a
        /// multi-device preview can start.
        /// </summary>
        private List<BacNetObjectReference> _selectedBacNetReferences = new List<BacNetObjectReference>();

        private BacNetElementInfoHelper _elementInfoHelper;
        SelectBacNetSubscriptionDialog _selectBacNetSubscriptionDialog;

        /// <summary>
        /// Constructor of class for creating new element.
        /// </summary>
        public EditBacNetDataDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor of class for editing latest element.
        /// </summary>
        /// <param name="element">The element to edit.</param>
        internal EditBacNetDataDialog(BacNetListElementInfo element) : this()
        {
            // With a null element the dialog stays in create mode: Editing stays false and
            // WindowLoaded makes a new element.
            if (element == null)
            {
                return;
            }

            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditBacNetDataDialog_AddBacNetData");
            // The original changes only through CopyTo on OK; the clone's tree cache is taken over
            // so the subscription dialog shows it.
            _innerElement = (BacNetListElementInfo)element.Clone();
            _bacNetTreeCache = _innerElement.BacNetTreeCache;
            Element = element;
            Editing = true;
        }

        #region Event Handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(WindowLoaded);
        }

        
        private async void LoadDataButtonClickAsync(object sender, RoutedEventArgs e)
        {
            // SelectionBoxItem is the item shown in the combo box; when nothing is selected it is
            // not a BacNetSubscriptionType and the click does nothing.
            var subscriptionType = SubscriptionComboBox.SelectionBoxItem;
            if (subscriptionType is BacNetSubscriptionType)
            {
                BacNetSubscriptionType comboBoxSelection = (BacNetSubscriptionType)subscriptionType;
                
                if (comboBoxSelection == BacNetSubscriptionType.SingleDevice)
                {
                    // For a single device the form is first copied into the clone; an invalid
                    // device ID or port stops here, and a message has already been shown.
                    if (FormToElement())
                    {
                        await RunPreviewAsync(BacNetSubscriptionType.SingleDevice);
                    }
                    else
                    {
                        return;
                    }
                }
                if (comboBoxSelection == BacNetSubscriptionType.MultipleDevices)
                {
                    // The stored selection only gates this path; the objects actually previewed
                    // come from the marks in the tree below.
                    if (_selectedBacNetReferences == null || !_selectedBacNetReferences.Any())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditBacNetDataDialog_SelectObjectFirst"));
                        return;
                    }

                    var properties = new List<BacNetObjectReference>();
                    // Collects marked Object nodes that sit directly under top-level Device nodes,
                    // ignoring deeper or unmarked nodes. If none are marked, no preview runs and
                    // no message is shown.
                    foreach (var node in _bacNetTreeCache)
                    {
                        if (node.Type == BacNetNodeType.Device)
                        {
                            foreach (var device in node.Children)
                            {
                                if (device.Type == BacNetNodeType.Object && device.IsMarked)
                                {
                                    properties.Add(device.Reference);
                                }
                            }
                        }
                    }

                    if (properties.Any())
                    {
                        _innerElement.SelectedProperties = properties;
                        _elementInfoHelper.SelectedObjects = properties;
                        await RunPreviewAsync(BacNetSubscriptionType.MultipleDevices);
                    }
                }
            }
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Without a selected reload state the click is ignored without a message.
                var selectedItem = ReloadIndicator.ReloadStateComboBox.SelectedItem;
                if (!(selectedItem is ReloadState selectedState))
                    return;

                // The message depends on length: a trimmed name shorter than two characters gets
                // the too-short text, and any other rejected name gets the invalid-characters
                // text. On success the box shows the cleaned name, which FormToElement then writes
                // into the clone.
                if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var cleanName))
                {
                    MessageBoxHelper.Show(this, 
                        NameTextBox.Text.Trim().Length < 2 ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas")
                        : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
                    return;
                }
                NameTextBox.Text = cleanName;

                if (!FormToElement())
                {
                    return;
                }

                // OK requires a preview with data, so the user must have loaded data from the
                // source before saving.
                if (_elementInfoHelper.LastPreviewData == null
                    || !_elementInfoHelper.LastPreviewData.HasData())
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
                    return;
                }

                // In create mode the clone itself becomes Element; in edit mode its values are
                // copied into the caller's object, which stays the same instance.
                if (!Editing)
                {
                    Element = _innerElement;
                    DialogResult = true;
                    return; // success
                }

                _innerElement.CopyTo(Element, selectedState);
                // CopyTo leaves the selection out, so the chosen subscriptions are copied here.
                Element.SelectedProperties = _innerElement.SelectedProperties;
                DialogResult = true;
                return; // success
            });
        }

        private void OnSubscriptionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                var subscriptionType = comboBox.SelectedItem;
                // A single device shows the IP and device ID inputs and hides the subscription
                // button, and multiple devices do the reverse; Hidden keeps the space of the
                // hidden part in the layout.
                if (subscriptionType is BacNetSubscriptionType)
                {
                    switch (subscriptionType)
                    {
                        case BacNetSubscriptionType.SingleDevice:
                            this.IpAndDeviceInputs.Visibility = Visibility.Visible;
                            this.ManageSubscriptionsBtn.Visibility = Visibility.Hidden;
                            break;
                        case BacNetSubscriptionType.MultipleDevices:
                            this.IpAndDeviceInputs.Visibility = Visibility.Hidden;
                            this.ManageSubscriptionsBtn.Visibility = Visibility.Visible;
                            break;
                    }
                }
            }
        }

        private async void OnManageSubscriptionsButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunWithDispatcherAsync(async () =>
            {
                // The port is passed to the subscription dialog, so a non-numeric port stops here
                // with a message before the dialog opens.
                if (!int.TryParse(PortTextBox.Text, out var port))
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidPort_"));
                    return;
                }

                _selectBacNetSubscriptionDialog = new SelectBacNetSubscriptionDialog(_bacNetTreeCache, _selectedBacNetReferences, port);
                var dialogResult = _selectBacNetSubscriptionDialog.ShowDialog();
                // Cancelling, or confirming with no references, leaves the earlier selection and
                // tree cache in place.
                if (dialogResult == true)
                {
                    if (_selectBacNetSubscriptionDialog.SelectedReferences != null && _selectBacNetSubscriptionDialog.SelectedReferences.Any())
                    {
                        _selectedBacNetReferences = _selectBacNetSubscriptionDialog.SelectedReferences.ToList();
                        // The dialog's tree cache replaces the local one and the clone's, so the
                        // marks set there are what the multi-device preview reads.
                        _bacNetTreeCache = _selectBacNetSubscriptionDialog._treeCache;
                        _innerElement.BacNetTreeCache = _bacNetTreeCache;

                        // The inner element's selection list is updated right away; the caller's
                        // Element only changes when OK is pressed.
                        _innerElement.SelectedProperties = _selectedBacNetReferences;
                    }
                }
            }, DispatcherPriority.Background).ConfigureAwait(false);
        }

        #endregion

        #region Auxiliar Methods

        /// <summary>
        /// Fills the form from the element; in create mode a new element is made first.
        /// </summary>
        private void WindowLoaded()
        {
            // The combo box is filled with the enum values in declaration order.
            foreach (BacNetSubscriptionType subscriptionType in Enum.GetValues(typeof(BacNetSubscriptionType)))
            {
                SubscriptionComboBox.Items.Add(subscriptionType);
            }

            // Create mode builds the element here, sharing the tree cache field.
            if (_innerElement == null)
            {
                _innerElement = new BacNetListElementInfo { BacNetTreeCache = _bacNetTreeCache };
            }

            // The helper, the columns grid and the reload indicator all receive the clone, so it
            // must exist first.
            _elementInfoHelper = new BacNetElementInfoHelper(_innerElement);
            BacNetListColumnsGrid.InfoHelper = _elementInfoHelper;
            ReloadIndicator.SetElement(_innerElement);

            // An edited element's existing subscriptions become the current selection, so a
            // multi-device preview can start without reopening the subscription dialog.
            if (_innerElement.SelectedProperties != null)
            {
                _selectedBacNetReferences = _innerElement.SelectedProperties.ToList();
            }

            // When editing, the name cannot be changed and the helper sets up its data table; when
            // creating, the name box takes focus.
            if (Editing)
            {
                NameTextBox.IsEnabled = false;
                _elementInfoHelper.InitDataTable();
            }
            else
            {
                NameTextBox.Focus();
            }

            NameTextBox.Text = _innerElement.Name;
            PortTextBox.Text = _innerElement.Port.ToString();
            IpAddressTextBox.Text = _innerElement.IpAddress;
            DeviceIdTextBox.Text = _innerElement.DeviceId.ToString();
            // Raises OnSubscriptionSelectionChanged, which shows the inputs of the selected type.
            SubscriptionComboBox.SelectedItem = _innerElement.SubscriptionType;
        }

        private bool FormToElement()
        {
            // When no subscription type is shown in the combo box, nothing is copied and true is
            // still returned.
            var subscriptionType = SubscriptionComboBox.SelectionBoxItem;
            if (subscriptionType is BacNetSubscriptionType)
            {
                BacNetSubscriptionType selectedSubscription = (BacNetSubscriptionType)subscriptionType;
                // Only a single-device subscription reads the device ID. uint parsing rejects
                // input such as "-1" or "12a", and that ends with a message and false.
                if (selectedSubscription == BacNetSubscriptionType.SingleDevice)
                {
                    // Fill the singleDevice, custom input fields
                    if (!uint.TryParse(DeviceIdTextBox.Text, out var deviceId))
                    {
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_OneInputFormatIsInvalid_"));
                        return false;
                    }
                    _innerElement.DeviceId = deviceId;
                }

                // Data for both single and multi device subscriptions below this point

                if (!int.TryParse(PortTextBox.Text, out var port))
                {
                    // A bad port returns false after a single-device ID may already have been
                    // written into the clone.
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidPort_"));
                    return false;
                }

                // The remaining values are copied only once both numbers have parsed, and the IP
                // text is stored as typed. The selection and tree cache fields are written as
                // well, overwriting what the clone held before.
                _innerElement.Name = NameTextBox.Text;
                _innerElement.Port = port;
                _innerElement.IpAddress = IpAddressTextBox.Text;
                _innerElement.SubscriptionType = selectedSubscription;
                _innerElement.SelectedProperties = _selectedBacNetReferences;
                _innerElement.BacNetTreeCache = _bacNetTreeCache;
            }
            return true;
        }

        private async Task RunPreviewAsync(BacNetSubscriptionType subscriptionType)
        {
            // The subscription type is set on the helper before the load starts.
            _elementInfoHelper.BacNetSubscriptionType = subscriptionType;    
            (await TaskRunner
                .RunAsync(this, ResourcesHelper.GetValue("EditBacNetDataDialog_LoadingBacNetData_"), async cancellationToken =>
                {
                    await _elementInfoHelper.GetPreviewDataAsync(default).ConfigureAwait(true);
                })
                .ConfigureAwait(true))
                .Handle(() =>
                {
                    // In the callback given to Handle, the clone is validated. Any errors are
                    // listed one per line under a heading in an error box, and the helper's
                    // preview data is then cleared.
                    var validationResults = new ValidationResultCollection();
                    _innerElement.Validate(validationResults);
                    if (validationResults.Errors.Count > 0)
                    {
                        var message = new StringBuilder();
                        message.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                        message.AppendLine();
                        foreach (var error in validationResults.Errors)
                        {
                            message.AppendLine(error.Message);
                        }
                        MessageBoxHelper.ShowError(this, message.ToString());

                        _elementInfoHelper.ClearPreviewData();
                    }
                });
        }
        #endregion
    }
}
