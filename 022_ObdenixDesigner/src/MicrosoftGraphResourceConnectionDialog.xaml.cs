/*
 * Edits a Microsoft Graph connection in a modal window. A constructor picks or creates the
 * MicrosoftGraphConnectionInfo held in _connectionInfo, OnLoaded builds a data-source dropdown
 * from it, and the embedded MicrosoftGraphConnectionControl carries the remaining fields. The
 * dropdown and the control share the data-source type through _connectionInfo, which each
 * selection change updates before forwarding it to the control. On OK the control copies the form
 * into a connection, and the dialog closes with a true result only if that produced one; Cancel
 * closes with false.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;

namespace Obdenix.Designer;

public partial class MicrosoftGraphResourceConnectionDialog : ObdenixWindow, ISharedConnectionDialog
{
    /// <summary>
    /// Exposed as InnerConnection and read by CreateDropdown, the selection handler and the OK
    /// handler.
    /// </summary>
    private MicrosoftGraphConnectionInfo _connectionInfo;

    internal MicrosoftGraphResourceConnectionDialog()
    {
        WindowExtensions.TryRun(this, () =>
        {
            InitializeComponent();
            _connectionInfo = new MicrosoftGraphConnectionInfo();
            MicrosoftGraphConnectionControl.TenantType = MicrosoftGraphTenant.Multitenant;
        });
    }

    /// <summary>
    /// Editing path: fills the form from the given connection instead of forcing the multitenant
    /// default used by the other two constructors.
    /// </summary>
    internal MicrosoftGraphResourceConnectionDialog(MicrosoftGraphConnectionInfo microsoftGraphConnectionInfo)
    {
        WindowExtensions.TryRun(this, () =>
        {
            InitializeComponent();
            _connectionInfo = microsoftGraphConnectionInfo;
            LoadConnection();
        });
    }

    /// <summary>
    /// Preselects the data-source type, which CreateDropdown later maps to a dropdown index.
    /// </summary>
    internal MicrosoftGraphResourceConnectionDialog(MicrosoftGraphDatasourceType datasourceType)
    {
        WindowExtensions.TryRun(this, () =>
        {
            InitializeComponent();
            _connectionInfo = new MicrosoftGraphConnectionInfo();
            _connectionInfo.DatasourceType = datasourceType;
            MicrosoftGraphConnectionControl.TenantType = MicrosoftGraphTenant.Multitenant;
        });
    }

    public ConnectionInfo InnerConnection
    {
        get => _connectionInfo;
        // The cast throws InvalidCastException for a connection of any other type; null passes
        // through.
        set => _connectionInfo = (MicrosoftGraphConnectionInfo)value;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        CreateDropdown();
        if (InnerConnection == null)
        {
            _connectionInfo = new MicrosoftGraphConnectionInfo();
        }
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            DialogResult = false;
        });
    }

    private void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var connection = MicrosoftGraphConnectionControl.FormToElement(_connectionInfo);
            // A null result leaves DialogResult unset, so the window stays open for the user to
            // correct the form.
            if (connection == null)
            {
                return;
            }

            InnerConnection = connection;
            DialogResult = true;
        });
    }

    public void LoadConnection()
    {
        MicrosoftGraphConnectionControl.LoadConnection(_connectionInfo);
    }

    private void CreateDropdown()
    {
        var resourcesComboBox = new ComboBox
        {
            Width = double.NaN,
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        resourcesComboBox.Items.Add(new ComboBoxItem
        {
            Content = ResourcesHelper.GetValue(((DisplayAttribute)EnumHelper.GetAttributeOfType<DisplayAttribute>(MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary)).Name),
            Tag = MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary
        });
        resourcesComboBox.Items.Add(new ComboBoxItem
        {
            Content = ResourcesHelper.GetValue(((DisplayAttribute)EnumHelper.GetAttributeOfType<DisplayAttribute>(MicrosoftGraphDatasourceType.MicrosoftOneDrive)).Name),
            Tag = MicrosoftGraphDatasourceType.MicrosoftOneDrive
        });
        resourcesComboBox.SelectionChanged += ComboBox_SelectionChanged;

        // Setting SelectedIndex after the handler is attached fires ComboBox_SelectionChanged, so
        // the type is written back: any type other than OneDrive selects index 0 and becomes
        // MicrosoftSharepointLibrary.
        if (_connectionInfo.DatasourceType == MicrosoftGraphDatasourceType.MicrosoftOneDrive)
        {
            resourcesComboBox.SelectedIndex = 1;
        }
        else
        {
            resourcesComboBox.SelectedIndex = 0;
        }

        // Two equal star columns with the combo box in column 0 keep it at half the group's width.
        var resourceTypeGrid = new Grid();
        resourceTypeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        resourceTypeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(resourcesComboBox, 0);
        resourceTypeGrid.Children.Add(resourcesComboBox);
        Office365ResourcesRadioButtonGroup.Children.Add(resourceTypeGrid);
        MicrosoftGraphConnectionControl.DatasourceType = _connectionInfo.DatasourceType;
    }

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ComboBox comboBox)
        {
            if (comboBox.SelectedItem is ComboBoxItem selectedItem)
            {
                // Tag holds the enum value set in CreateDropdown; the control gets the same type
                // so its form follows the selection.
                _connectionInfo.DatasourceType = (MicrosoftGraphDatasourceType)selectedItem.Tag;
                MicrosoftGraphConnectionControl.DatasourceType = _connectionInfo.DatasourceType;
            }
        }
    }
}
