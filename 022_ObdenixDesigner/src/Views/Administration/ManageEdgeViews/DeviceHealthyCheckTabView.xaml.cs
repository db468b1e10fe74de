/*
 * Runs a set of health checks for the selected edge device and shows the results as states and
 * texts on a DeviceHealthyCheckTabViewModel. LoadData marks everything as loading, then runs the
 * service-health check and the cloud-connection check concurrently. It then grades the component
 * versions and sets an overall state from the four service states. A single
 * CancellationTokenSource is shared by the load and by the tab and device events, which cancel it,
 * replace it or clear it. The same file holds a converter that shows or hides state buttons for a
 * given DeviceHealthState.
 */
using System;
using System.Data;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageEdge;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews;

/// <summary>
/// Interaction logic for DeviceHealthyCheckTabView.xaml
/// </summary>
public partial class DeviceHealthyCheckTabView : EdgeSettingsTabView
{
    /// <summary>
    /// Shared by LoadData and both check methods; OnDeviceStateChanged can set it to null while a
    /// load is running.
    /// </summary>
    private CancellationTokenSource? _cts;

    /// <summary>
    /// Localized texts loaded once in the constructor and returned by GetTextForState.
    /// </summary>
    private readonly string _cantCheckText;
    private readonly string _notAvailableText;
    private readonly string _connectedText;

    internal DeviceHealthyCheckTabViewModel ViewModel
    {
        get;
        private set;
    }

    /// <summary>
    /// Starts as true, so a "running" notification reloads the data only after a "stopped"
    /// notification has set it to false.
    /// </summary>
    private bool _isLoaded = true;

    internal DeviceHealthyCheckTabView()
    {
        InitializeComponent();

        Unloaded += TabView_Unloaded;

        ViewModel = new DeviceHealthyCheckTabViewModel(this);
        DataContext = ViewModel;

        _cantCheckText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Can_tCheck_");
        _notAvailableText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_NotAvailable");
        _connectedText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Connected");
    }

    public override async Task LoadDataAsync()
    {
        await LoadData().ConfigureAwait(false);
    }

    /// <summary>
    /// The tab only shows diagnostics, so it has nothing to save.
    /// </summary>
    public override bool IsSavableTab => false;

    private async Task LoadData()
    {
        // Cancels any load still in progress before starting a new one, so an older check stops on
        // its token.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();

        ViewModel.GeneralState = DeviceHealthState.Loading;
        ViewModel.VersionDesignerState = DeviceHealthState.Loading;
        ViewModel.VersionEdgeServiceState = DeviceHealthState.Loading;
        ViewModel.VersionManagementServiceState = DeviceHealthState.Loading;
        ViewModel.VersionWebServiceState = DeviceHealthState.Loading;

        // The version texts are filled in right away, while their states stay Loading until the
        // grading below.
        ViewModel.VersionDesignerStateText = Obdenix.Designer.Core.Versioning.CurrentVersion.Version.ToString();
        ViewModel.VersionEdgeServiceStateText = Device.EdgeServiceVersion;
        ViewModel.VersionManagementServiceStateText = Device.ManagementServiceVersion;
        ViewModel.VersionWebServiceStateText = Device.WebServiceVersion;

        // Both checks must finish before the overall state is computed, because that computation
        // reads the service states the health check sets.
        await Task.WhenAll(GetDeviceHealthInfoAsync(), GetDeviceCloudConnectionInfoAsync());

        // A version that parses is Running if it is at least 1.0.0.0.0 and Warning if it is lower.
        // Text that does not parse gives CanNotCheck. The same rule is used for the management and
        // web services.
        if(Obdenix.Common.Core.Versioning.ProductVersion.TryParse(Device.EdgeServiceVersion, out var edgeServiceProductVersion))
        {
            ViewModel.VersionEdgeServiceState = edgeServiceProductVersion >= new Obdenix.Common.Core.Versioning.ProductVersion(1, 0, 0, 0, 0) ? DeviceHealthState.Running : DeviceHealthState.Warning;
        }
        else
        {
            ViewModel.VersionEdgeServiceState = DeviceHealthState.CanNotCheck;
        }

        if (Obdenix.Common.Core.Versioning.ProductVersion.TryParse(Device.ManagementServiceVersion, out var managementServiceProductVersion))
        {
            ViewModel.VersionManagementServiceState = managementServiceProductVersion >= new Obdenix.Common.Core.Versioning.ProductVersion(1, 0, 0, 0, 0) ? DeviceHealthState.Running : DeviceHealthState.Warning;
        }
        else
        {
            ViewModel.VersionManagementServiceState = DeviceHealthState.CanNotCheck;
        }

        if (Obdenix.Common.Core.Versioning.ProductVersion.TryParse(Device.WebServiceVersion, out var webServiceProductVersion))
        {
            ViewModel.VersionWebServiceState = webServiceProductVersion >= new Obdenix.Common.Core.Versioning.ProductVersion(1, 0, 0, 0, 0) ? DeviceHealthState.Running : DeviceHealthState.Warning;
        }
        else
        {
            ViewModel.VersionWebServiceState = DeviceHealthState.CanNotCheck;
        }
        
        // The null test is needed because OnDeviceStateChanged sets _cts to null when the device
        // stops during the checks.
        if (_cts is null or { IsCancellationRequested: true })
        {
            return;
        }
        
        // If no required version comes back, the designer version is CanNotCheck. Otherwise the
        // current version is compared against it.
        var (requiredDesignerVersion, _) = await EdgeHelper.GetRequiredDesignerVersionAsync(Device, _cts.Token);
        if (requiredDesignerVersion != null)
        {
            ViewModel.VersionDesignerState = Obdenix.Designer.Core.Versioning.CurrentVersion.Version >= requiredDesignerVersion ? DeviceHealthState.Running : DeviceHealthState.Warning;
        }
        else
        {
            ViewModel.VersionDesignerState = DeviceHealthState.CanNotCheck;
        }

        // Only the four service states count here; the cloud connection and the versions do not.
        // For example, if just the data server is Failed, the overall state is Failed and its text
        // is the "not available" text.
        if (ViewModel.EdgeServiceState == DeviceHealthState.Running &&
            ViewModel.DataServerState == DeviceHealthState.Running &&
            ViewModel.ManagementServiceState == DeviceHealthState.Running &&
            ViewModel.WebServiceState == DeviceHealthState.Running)
        {
            ViewModel.GeneralState = DeviceHealthState.Running;
        }
        else
        {
            ViewModel.GeneralState = DeviceHealthState.Failed;
        }

        ViewModel.GeneralStateText = GetTextForState(ViewModel.GeneralState);
    }

    /// <summary>
    /// Sets the four service states from the device's health response, or sets all four to Failed
    /// if the request throws. A cancellation returns without changes, leaving the states at
    /// Loading.
    /// </summary>
    private async Task GetDeviceHealthInfoAsync()
    {
        EdgeHelper.EdgeHealthInfoResponse healthInfo;
        try
        {
            // Also sets GeneralState to Loading; SetStateText then keeps the old overall text
            // because Loading has no text.
            SetState(DeviceHealthState.Loading);
            healthInfo = await EdgeHelper.GetDeviceHealthInfoAsync(Device, ParentWindow.UserHubInfo, _cts.Token).ConfigureAwait(false);
        }
        catch (TaskCanceledException)
        {
            return;
        }
        catch
        {
            // Any failure other than cancellation marks every service Failed, so the overall state
            // later becomes Failed.
            ViewModel.EdgeServiceState = ViewModel.DataServerState = ViewModel.ManagementServiceState = ViewModel.WebServiceState = DeviceHealthState.Failed;
            SetStateText();
            return;
        }

        ViewModel.EdgeServiceState = healthInfo.EdgeServiceRunning ? DeviceHealthState.Running : DeviceHealthState.Failed;
        ViewModel.DataServerState = healthInfo.DataServerRunning ? DeviceHealthState.Running : DeviceHealthState.Failed;
        ViewModel.ManagementServiceState = healthInfo.ManagementServiceRunning ? DeviceHealthState.Running : DeviceHealthState.Failed;
        ViewModel.WebServiceState = healthInfo.WebServiceRunning ? DeviceHealthState.Running : DeviceHealthState.Failed;

        SetStateText();

        // After ConfigureAwait(false) this code may run off the UI thread, so the requery is sent
        // through the Dispatcher to update command states.
        Dispatcher.Invoke(() => System.Windows.Input.CommandManager.InvalidateRequerySuggested());
    }

    /// <summary>
    /// Sets the cloud-connection state and text. An AzureServiceBus connection counts as active
    /// without a network check; any other type is checked through MessageBrokerService.
    /// </summary>
    private async Task GetDeviceCloudConnectionInfoAsync()
    {
        try
        {
            bool isConnectionActive;
            try
            {
                // If the state still has the enum's default value, the method returns and leaves
                // it unchanged.
                if (ViewModel.CloudConnectionState == default)
                {
                    return;
                }
                ViewModel.CloudConnectionState = DeviceHealthState.Loading;

                // The || short-circuits, so CheckConnectionAsync is called only for
                // non-AzureServiceBus connections.
                isConnectionActive = Device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus ||
                                     await MessageBrokerService.CheckConnectionAsync(Device, Device.Username, Device.Password, null, null, ParentWindow.UserHubInfo, _cts.Token).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch
            {
                // Any error other than cancellation counts as an inactive connection.
                isConnectionActive = false;
            }

            if (isConnectionActive)
            {
                ViewModel.CloudConnectionState = DeviceHealthState.Running;
                ViewModel.CloudConnectionStateText = Device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus ? ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Connected") : ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Available");
            }
            else
            {
                // For a Running or ResponseAwaited device, an empty CloudId gives CanNotCheck
                // ("Disabled") and a set CloudId gives Failed. A device in any other state always
                // gives Failed ("Disconnected").
                ViewModel.CloudConnectionState = Device.State == ObdenixDeviceStates.Running || Device.State == ObdenixDeviceStates.ResponseAwaited ? (
                                                    !string.IsNullOrEmpty(Device.CloudId) ? DeviceHealthState.Failed : DeviceHealthState.CanNotCheck) : DeviceHealthState.Failed;
                ViewModel.CloudConnectionStateText = ViewModel.CloudConnectionState == DeviceHealthState.CanNotCheck ? ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Disabled") : ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Disconnected");
            }
            
            Dispatcher.Invoke(() => System.Windows.Input.CommandManager.InvalidateRequerySuggested());
        }
        catch (Exception e)
        {
            // A NullReferenceException ends here with the state set to Failed. Any other exception
            // is set to Failed and then rethrown.
            ViewModel.CloudConnectionState = DeviceHealthState.Failed;
            if (e is not NullReferenceException)
            {
                throw;
            }
        }
    }

    private void SetState(DeviceHealthState healthState)
    {
        // Used before the health request so that the overall state and all four service rows show
        // Loading.
        ViewModel.GeneralState = ViewModel.EdgeServiceState = ViewModel.ManagementServiceState = ViewModel.DataServerState = ViewModel.WebServiceState = healthState;
    }

    /// <summary>
    /// Updates each service text from its state. States without text (Loading, Warning, Info) keep
    /// the previous text.
    /// </summary>
    private void SetStateText()
    {
        ViewModel.GeneralStateText = GetTextForState(ViewModel.GeneralState) ?? ViewModel.GeneralStateText;
        ViewModel.EdgeServiceStateText = GetTextForState(ViewModel.EdgeServiceState) ?? ViewModel.EdgeServiceStateText;
        ViewModel.ManagementServiceStateText = GetTextForState(ViewModel.ManagementServiceState) ?? ViewModel.ManagementServiceStateText;
        ViewModel.WebServiceStateText = GetTextForState(ViewModel.WebServiceState) ?? ViewModel.WebServiceStateText;
        ViewModel.DataServerStateText = GetTextForState(ViewModel.DataServerState) ?? ViewModel.DataServerStateText;
    }

    private void SetStateText(string stateText)
    {
        ViewModel.GeneralStateText = ViewModel.EdgeServiceStateText = ViewModel.ManagementServiceStateText = ViewModel.DataServerStateText = ViewModel.WebServiceStateText = stateText;
    }

    /// <summary>
    /// Maps CanNotCheck, Failed and Running to the cached texts; every other state maps to null.
    /// </summary>
    private string? GetTextForState(DeviceHealthState state)
    {
        return state switch {
            DeviceHealthState.CanNotCheck => _cantCheckText,
            DeviceHealthState.Failed => _notAvailableText,
            DeviceHealthState.Running => _connectedText,
            _ => null
        };
    }

    public override void OnTabActivated()
    {
        // Puts a new, uncancelled token source in place when the tab becomes active.
        _cts = new CancellationTokenSource();
    }

    public override async void OnDeviceStateChanged(bool isRunning)
    {
        // When the device stops, pending checks are cancelled and the tab is marked for a reload.
        // When it runs again, the data is loaded only if such a stop came first.
        if (!isRunning)
        {
            _isLoaded = false;
            
            if (_cts != null)
            {
                _cts.Cancel();
                _cts = null;
            }
            return;
        }

        if (!_isLoaded)
        {
            _cts = new CancellationTokenSource();
            _isLoaded = true;
            await LoadDataAsync().ConfigureAwait(false);
        }
    }

    public override async void OnDeviceConnectionTypeChanged(ObdenixDeviceConnectionTypes connectionType)
    {
        // Reloads everything because the cloud check depends on MainConnectionType.
        await LoadDataAsync().ConfigureAwait(false);
    }

    private void TabView_Unloaded(object sender, RoutedEventArgs e)
    {
        ParentWindow.TryRun(() =>
        {
            // Cancels running checks when the view leaves the visual tree.
            _cts?.Cancel();
        });
    }

    /// <summary>
    /// Writes the shown state texts and versions as two labelled sections of comma-separated lines.
    /// The file goes to the Downloads folder, and Explorer opens with the file selected.
    /// </summary>
    private void OnExportButtonClick(object sender, RoutedEventArgs e)
    {
        var csvHealthyData = new StringBuilder();

        csvHealthyData.AppendLine("System:");
        csvHealthyData.AppendLine("Edge service," + ViewModel.EdgeServiceStateText);
        csvHealthyData.AppendLine("Data server," + ViewModel.DataServerStateText);
        csvHealthyData.AppendLine("Management service," + ViewModel.ManagementServiceStateText);
        csvHealthyData.AppendLine("Web service," + ViewModel.WebServiceStateText);
        csvHealthyData.AppendLine("Cloud connection," + ViewModel.CloudConnectionStateText);

        csvHealthyData.AppendLine("Software Version:");
        csvHealthyData.AppendLine("Version Designer," + ViewModel.VersionDesignerStateText);
        csvHealthyData.AppendLine("Version Edge Service," + ViewModel.VersionEdgeServiceStateText);
        csvHealthyData.AppendLine("Version Management Service," + ViewModel.VersionManagementServiceStateText);
        csvHealthyData.AppendLine("Version Web Service," + ViewModel.VersionWebServiceStateText);


        // The file name is the device name, "_Health State_" and a local timestamp in the
        // invariant culture, using a 12-hour clock with hundredths of a millisecond and an AM/PM
        // marker.
        string filePathDes = KnownFoldersHelper.GetPath(KnownFolder.Downloads) + "\\" + Device.Name + "_Health State_" + DateTime.Now.ToString("MM-dd-yyyy hh-mm-ss.ffff tt", CultureInfo.InvariantCulture) + ".csv";
        File.WriteAllText(filePathDes, csvHealthyData.ToString());

        // The /select switch makes Explorer open the folder with the new file highlighted.
        var args = "/select, \"" + filePathDes + "\"";
        Process.Start("explorer.exe", args);
    }
}

/// <summary>
/// Shows or hides state buttons. Everything is hidden while no device is selected. With the
/// "version" parameter a button is shown only for Info; with any other parameter it is shown only
/// for Failed.
/// </summary>
[ValueConversion(typeof(DeviceHealthState), typeof(Visibility))]
public class DeviceHealthyStateButtonsToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// A shared instance that bindings can reference instead of creating a new converter.
    /// </summary>
    public static DeviceHealthyStateButtonsToVisibilityConverter Instance = new DeviceHealthyStateButtonsToVisibilityConverter();

    public object? Convert(object? value, Type targetType, object parameter, System.Globalization.CultureInfo? culture)
    {
        if (ObdenixEdgeManageDialog.Current.ViewModel.SelectedDevice == null)
        {
            return Visibility.Collapsed;
        }

        var healthState = (DeviceHealthState)value!;
        var parameterM = (string)parameter;

        if (parameterM == "version")
        {
            if (healthState == DeviceHealthState.Info)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
        else
        {
            if (healthState == DeviceHealthState.Failed )
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }

    public object ConvertBack(object? value, Type targetType, object parameter, System.Globalization.CultureInfo? culture)
    {
        // The binding only works one way; turning a visibility back into a state is not supported.
        throw new NotSupportedException();
    }
}
