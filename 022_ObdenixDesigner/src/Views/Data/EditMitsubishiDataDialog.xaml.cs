/*
 * Creates or edits a Mitsubishi data source by editing a working copy of the element and touching
 * the caller's element only when OK succeeds. OnLoaded wraps the working copy in an element-info
 * helper, fills the form and loads the variable grid. OnLoadData and OnOkClick both call
 * FormToElement first, so the working copy matches the form before a preview query or a commit. OK
 * is refused until a preview has returned data; it then returns the working copy as a new element
 * or copies chosen properties onto the original. Closing the window cancels any running query and
 * disposes the helper.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.PreviewHelpers;
using Obdenix.Designer.Helpers.PreviewHelpers.Mitsubishi;
using Obdenix.Localization;
using Obdenix.Slmp;

namespace Obdenix.Designer.Views.Data;

/// <summary>
///     Interaction logic for the EditMitsubishiDataDialog.xaml
/// </summary>
public partial class EditMitsubishiDataDialog : ObdenixWindow
{
    /// <summary>
    /// Working copy written by FormToElement: a clone of the edited element, or a new element
    /// created in OnLoaded, so Cancel leaves the caller's element unchanged.
    /// </summary>
    private MitsubishiListElementInfo _innerElement;
    /// <summary>
    /// Built in OnLoaded around the working copy; it serves the preview grid, runs the preview
    /// query, holds LastPreviewData and is disposed in OnClosed.
    /// </summary>
    private MitsubishiElementInfoHelper _elementInfoHelper;
    /// <summary>
    /// Its token goes to the preview query, and OnClosed cancels it so a query still running is
    /// told to stop when the window closes.
    /// </summary>
    private CancellationTokenSource _cts;
    /// <summary>
    /// Bound to the variable grid and changed by the add and delete handlers; it reaches the
    /// working copy only through FormToElement.
    /// </summary>
    private ObservableCollection<MitsubishiVariableInfo> Variables { get; }

    /// <summary>
    ///     Used to bind and set the delete command for the properties grid
    /// </summary>
    public ICommand PropertiesGridDeleteCommand { get; set; }

    /// <summary>
    ///     Determines whether the element is currently being edited
    /// </summary>
    private bool Editing { get; }

    /// <summary>
    ///     Gets the currently edited mitsubishi element
    /// </summary>
    internal MitsubishiListElementInfo Element { get; private set; }

    /// <summary>
    ///     Initializes a new instance of the EditMitsubishiDataDialog class
    /// </summary>
    public EditMitsubishiDataDialog()
    {
        InitializeComponent();
        // For data-type packages the reload indicator and its separator are hidden, and Hidden
        // keeps their layout space.
        if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
        {
            ReloadIndicator.Visibility = Visibility.Hidden;
            ReloadIndicatorSeparator.Visibility = Visibility.Hidden;
        }

        _cts = new CancellationTokenSource();
        Variables = new ObservableCollection<MitsubishiVariableInfo>();
    }

    /// <summary>
    ///     Initializes a new instance of the EditMitsubishiDataDialog class
    /// </summary>
    /// <param name="element">The element to be edited</param>
    internal EditMitsubishiDataDialog(MitsubishiListElementInfo element)
        : this()
    {
        if (element == null)
        {
            throw new ArgumentNullException(nameof(element),
                ResourcesHelper.GetValue("_General_ElementMustNotBeNull_UseTheZeroArgumentConstructorInstead_"));
        }

        LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "_General_EditData");
        // Editing makes OnLoaded fill the form from the element and lock the name, and makes
        // FormToElement skip its duplicate-name check.
        Editing = true;
        // The clone takes all edits, while Element keeps the original reference that OnOkClick
        // updates field by field.
        _innerElement = (MitsubishiListElementInfo)element.Clone();
        Element = element;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // In the create case no clone exists yet, so a fresh element becomes the working copy
            // and Element stays null, which OnOkClick uses to tell creating from editing.
            _innerElement ??= new MitsubishiListElementInfo();

            _elementInfoHelper = new MitsubishiElementInfoHelper(_innerElement);
            PreviewGrid.InfoHelper = _elementInfoHelper;

            ReloadIndicator.SetElement(_innerElement);

            PropertiesGridDeleteCommand = new RelayCommand(OnPropertiesGridDeleteCommandExecuted);

            if (Editing)
            {
                // Only an existing element gets its data table initialised and the form filled
                // from it; the name is locked because FormToElement relies on it not changing when
                // editing.
                _elementInfoHelper.InitDataTable();
                NameTextBox.Text = _innerElement.Name;
                NameTextBox.IsEnabled = false;
                IpTextBox.Text = _innerElement.IpAddress.ToString();
                PortTextBox.Text = _innerElement.Port.ToString(CultureInfo.InvariantCulture);
            }

            MemLocationComboBox.SelectedIndex = 0;
            VariableGrid.ItemsSource = Variables;

            // A new element has no variables, so the grid starts empty.
            if (_innerElement.Variables.Count == 0)
            {
return;
            }

            Variables.AddRange(_innerElement.Variables);
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(this, ex);
        }
    }

    private async void OnLoadData(object sender, RoutedEventArgs e)
    {
        try
        {
            // A validation failure throws a MessageException here, so no query runs and the
            // message is shown by the catch below.
            FormToElement();

            TaskRunnerResult result = await TaskRunner.RunAsync(this,
                ResourcesHelper.GetValue("_General_QueryingData"), async () =>
                {
                    // The shared token ties the query to the window's lifetime through OnClosed.
                    await _elementInfoHelper.GetPreviewDataAsync(_cts.Token).ConfigureAwait(true);
                }).ConfigureAwait(true);

            result.Handle();
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(this, ex);
        }
    }

    private void OnPropertiesGridDeleteCommandExecuted(object parameter)
    {
        if (parameter == null)
        {
            return;
        }

        try
        {
            // Parameters that are not variable rows are ignored.
            if (!(parameter is MitsubishiVariableInfo item))
            {
                return;
            }

            Variables.Remove(item);
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(this, ex);
        }
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        try
        {
            FormToElement();

            // LastPreviewData stays null until a preview has been loaded, so OK also needs a
            // successful load, not only valid fields.
            if (_elementInfoHelper.LastPreviewData == null || !_elementInfoHelper.LastPreviewData.HasData())
            {
                MessageBoxHelper.Show(this,
                    ResourcesHelper.GetValue(
                        "_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));

                return;
            }

            // A null Element means the create case: the working copy itself becomes the result.
            if (Element == null)
            {
                Element = _innerElement;
                DialogResult = true;

                return;
            }

            // The edit case copies values onto the original object so existing references to it
            // see the changes; Name is not copied because it is locked when editing.
            Element.Columns = _innerElement.Columns;
            Element.Items = _innerElement.Items;
            Element.Variables = _innerElement.Variables;
            Element.IpAddress = _innerElement.IpAddress;
            Element.Port = _innerElement.Port;

            Element.ReloadInterval = _innerElement.ReloadInterval;
            Element.ReloadState = _innerElement.ReloadState;
            Element.IsEnabled = _innerElement.IsEnabled;
            Element.MaxItems = _innerElement.MaxItems;
            DialogResult = true;
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(this, ex);
        }
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void OnClosed(object sender, EventArgs e)
    {
        try
        {
            _cts.Cancel();

            _elementInfoHelper.Dispose();
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Checks the fields in a fixed order and throws a MessageException at the first failure; the
    /// working copy is written only after every check passes, so a failed call leaves it unchanged.
    /// </summary>
    private void FormToElement()
    {
        if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text.Trim(),
                out string cleanedName))
        {
            throw new MessageException(ResourcesHelper.GetValue(
                "_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
        }

        // The cleaned name must have at least two characters, so a one-character name fails here
        // even if it is otherwise valid.
        if (cleanedName.Length < 2)
        {
            throw new MessageException(ResourcesHelper.GetValue(
                "_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas"));
        }

        DataInfo data = ObdenixProject.Package.Data;

        // Only a new source checks for a name clash; any non-null lookup result for the cleaned
        // name counts as taken.
        if (!Editing && data.Elements[cleanedName] != null)
        {
            throw new MessageException(ResourcesHelper.GetValue(
                "_General_TheDefinedObjectNameIsAlreadyDefined_"));
        }

        string ipText = IpTextBox.Text;
        if (string.IsNullOrWhiteSpace(ipText))
        {
            throw new MessageException(ResourcesHelper.GetValue("EditMitsubishiDataDialog_PleaseSpecifyAnIPAddress"));
        }

        // The port must parse as a ushort, so values from 0 to 65535 pass and "70000" or "-1"
        // fail.
        if (!ushort.TryParse(PortTextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out ushort port))
        {
            throw new MessageException(ResourcesHelper.GetValue("EditMitsubishiDataDialog_PleaseSpecifyAnValidPort"));
        }

        if (Variables.Count == 0)
        {
            throw new MessageException(ResourcesHelper.GetValue("EditMitsubishiDataDialog_AddAtLeastOneVariable"));
        }

        // Only the text before the first colon is parsed, so a host:port entry keeps the host and
        // the port still comes from the port box.
        if (!IPAddress.TryParse(ipText.Split(':')[0], out IPAddress ipAddress))
        {
            throw new MessageException(ResourcesHelper.GetValue("EditMitsubishiDataDialog_IpAddressInvalid"));
        }

        _innerElement.Name = cleanedName;
        _innerElement.IpAddress = ipAddress;
        _innerElement.Port = port;
        // The list is replaced as a whole so that rows deleted in the grid are removed from the
        // element too.
        _innerElement.Variables.Clear();
        _innerElement.Variables.AddRange(Variables);
    }

    /// <summary>
    /// A variable is added only if its name is non-empty, starts with a letter and is not already
    /// used (exact, case-sensitive match), and its address together with the chosen memory location
    /// is not already taken.
    /// </summary>
    private void OnAddVariable(object sender, RoutedEventArgs e)
    {
        try
        {
            string name = VariableNameTextBox.Text.Trim();

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new MessageException(ResourcesHelper.GetValue(
                    "EditMitsubishiDataDialog_VariableNameMustNotBeEmpty"));
            }

            if (!char.IsLetter(name[0]))
            {
                throw new MessageException(ResourcesHelper.GetValue(
                    "EditMitsubishiDataDialog_VariableNameMustBeginWithALetter"));
            }

            foreach (MitsubishiVariableInfo var in Variables)
            {
                if (var.Name == name)
                {
                    throw new MessageException(ResourcesHelper.GetValue(
                        "EditMitsubishiDataDialog_AVariableWithThisNameExistsAlready"));
                }
            }

            // The uint parse rejects negative and non-numeric input but accepts 0.
            if (!uint.TryParse(AddressTextBox.Text, NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out uint address))
            {
                throw new MessageException(ResourcesHelper.GetValue(
                    "EditMitsubishiDataDialog_VariableAddressMustBeAPositiveInteger"));
            }

            var memLocation = (EnumerationMember)MemLocationComboBox.SelectedItem;
            foreach (MitsubishiVariableInfo var in Variables)
            {
                // The same address may appear more than once if each use has a different memory
                // location.
                if (var.Address == address && var.MemLocation == (MemLocation)memLocation.Value)
                {
                    throw new MessageException(ResourcesHelper.GetValue(
                        "EditMitsubishiDataDialog_AVariableWithThisAddressDoesAlreadyExist"));
                }
            }

            Variables.Add(new MitsubishiVariableInfo
            {
                Address = address,
                MemLocation = (MemLocation)memLocation.Value,
                Name = name
            });

            // Preview becomes available once at least one variable exists.
            if (Variables.Count > 0)
            {
                PreviewBlock.IsEnabled = true;
            }
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(this, ex);
        }
    }

    private void OnVariableSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            if (!(VariableGrid.SelectedItem is MitsubishiVariableInfo variable))
            {
                return;
            }

            // Selecting a row prefills the next entry: a variable "Speed" at address 10 gives
            // "Speed_" at 11, which speeds up entering consecutive addresses.
            VariableNameTextBox.Text = variable.Name + '_';
            AddressTextBox.Text = (variable.Address + 1).ToString(CultureInfo.InvariantCulture);
            MemLocationComboBox.SelectedValue = variable.MemLocation;
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(this, ex);
        }
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        ProcessHelper.OpenPath(e.Uri.AbsoluteUri);

        // Marking the event handled stops the hyperlink from also trying to navigate on its own.
        e.Handled = true;
    }
}
