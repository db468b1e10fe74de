/*
 * Exposes a device health check as bindable pairs of a status value and its display text, plus a
 * command that switches a device between allowing and denying its unsecure channel. Nothing in
 * this class computes the states. Apart from CloudConnectionState, which the constructor sets to
 * None, they change only through their setters. OnDenyUnsecureChannelCommandCanExecuted enables
 * the command from the device passed as its parameter and from the current certificate state. When
 * the command runs, the handler flips the device's flag through DeviceHelper inside TaskRunner,
 * then saves all devices listed by ObdenixBoxManageDialog.Current, showing any failure other than
 * cancellation in that dialog.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels.ManageBox;
using Obdenix.Designer.Views.Administration.ManageBoxViews;

namespace Obdenix.Designer.Views.ViewModels.ManageBox;

internal class DeviceHealthyCheckTabViewModel : ViewModelBase
{
    #region Fields

    /// <summary>
    /// Each state field has a matching text field; the resolution one is _resolutionText. The four
    /// port checks also carry a fail-reason string, but the certificate check has none.
    /// </summary>
    private DeviceHealthState _runtimeState;
    private string _runtimeStateText;
    private string _managementServiceStateText;
    private string _webServerStateText;
    private string _timeServerStateText;
    private string _obdenixHubStateText;
    private string _port40405CertificateStateText;
    private string _port40409StateText;
    private string _port40404StateText;
    private string _port40405StateText;
    private string _port40408StateText;
    private string _wifiConnectionStateText;
    private string _lanConnectionStateText;
    private string _internetConnectionStateText;
    private string _versionRuntimeStateText;
    private string _versionDesignerStateText;
    private string _boxStateText;
    private string _resolutionText;
    private string _resolutionWarningText;
    private string _cloudConnectionStateText;
    private string _timeServerLocalTime;
    private DeviceHealthState _versionRuntimeState;
    private DeviceHealthState _versionDesignerState;
    private DeviceHealthState _wifiConnectionState;
    private DeviceHealthState _lanConnectionState;
    private DeviceHealthState _internetConnectionState;
    private DeviceHealthState _port40405CertificateState;
    private DeviceHealthState _port40409State;
    private DeviceHealthState _port40408State;
    private DeviceHealthState _port40405State;
    private DeviceHealthState _port40404State;
    private DeviceHealthState _obdenixHubState;
    private DeviceHealthState _timeServerState;
    private DeviceHealthState _webServerState;
    private DeviceHealthState _managementServiceState;
    private DeviceHealthState _boxState;
    private DeviceHealthState _resolutionState;
    private DeviceHealthState _cloudConnectionState;
    private string _port40409FailReason;
    private string _port40408FailReason;
    private string _port40404FailReason;
    private string _port40405FailReason;

    #endregion

    #region Properties

    /// <summary>
    /// The command's parameter is expected to be an ObdenixDevice. Any other value leaves the
    /// command disabled.
    /// </summary>
    public ICommand DenyUnsecureChannelCommand { get; }

    /// <summary>
    /// Every setter in this region stores the value and then raises PropertyChanged with a string
    /// literal. That literal must match the property name exactly, or bindings stop refreshing
    /// after a rename.
    /// </summary>
    public DeviceHealthState BoxState
    {
        get { return _boxState; }
        set
        {
            _boxState = value;
            RaisePropertyChanged("BoxState");
        }
    }

    public DeviceHealthState RuntimeState
    {
        get { return _runtimeState; }
        set
        {
            _runtimeState = value;
            RaisePropertyChanged("RuntimeState");
        }
    }

    public DeviceHealthState ManagementServiceState
    {
        get { return _managementServiceState; }
        set
        {
            _managementServiceState = value;
            RaisePropertyChanged("ManagementServiceState");
        }
    }

    public DeviceHealthState WebServerState
    {
        get { return _webServerState; }
        set
        {
            _webServerState = value;
            RaisePropertyChanged("WebServerState");
        }
    }

    public DeviceHealthState TimeServerState
    {
        get { return _timeServerState; }
        set
        {
            _timeServerState = value;
            RaisePropertyChanged("TimeServerState");
        }
    }

    /// <summary>
    /// The local time is kept as a string, so it is shown exactly as it was assigned, with no
    /// parsing or formatting here.
    /// </summary>
    public string TimeServerLocalTime
    {
        get { return _timeServerLocalTime; }
        set
        {
            _timeServerLocalTime = value;
            RaisePropertyChanged("TimeServerLocalTime");
        }
    }

    public DeviceHealthState ObdenixHubState
    {
        get { return _obdenixHubState; }
        set
        {
            _obdenixHubState = value;
            RaisePropertyChanged("ObdenixHubState");
        }
    }

    public DeviceHealthState Port40404State
    {
        get { return _port40404State; }
        set
        {
            _port40404State = value;
            RaisePropertyChanged("Port40404State");
        }
    }

    public DeviceHealthState Port40405State
    {
        get { return _port40405State; }
        set
        {
            _port40405State = value;
            RaisePropertyChanged("Port40405State");
        }
    }

    public DeviceHealthState Port40408State
    {
        get { return _port40408State; }
        set
        {
            _port40408State = value;
            RaisePropertyChanged("Port40408State");
        }
    }

    public DeviceHealthState Port40409State
    {
        get { return _port40409State; }
        set
        {
            _port40409State = value;
            RaisePropertyChanged("Port40409State");
        }
    }

    /// <summary>
    /// This state gates the command. None disables it, and any value other than Running makes
    /// execution stop with a warning.
    /// </summary>
    public DeviceHealthState Port40405CertificateState
    {
        get { return _port40405CertificateState; }
        set
        {
            _port40405CertificateState = value;
            RaisePropertyChanged("Port40405CertificateState");
        }
    }

    public DeviceHealthState InternetConnectionState
    {
        get { return _internetConnectionState; }
        set
        {
            _internetConnectionState = value;
            RaisePropertyChanged("InternetConnectionState");
        }
    }

    public DeviceHealthState LanConnectionState
    {
        get { return _lanConnectionState; }
        set
        {
            _lanConnectionState = value;
            RaisePropertyChanged("LanConnectionState");
        }
    }

    public DeviceHealthState WifiConnectionState
    {
        get { return _wifiConnectionState; }
        set
        {
            _wifiConnectionState = value;
            RaisePropertyChanged("WifiConnectionState");
        }
    }

    public DeviceHealthState VersionDesignerState
    {
        get { return _versionDesignerState; }
        set
        {
            _versionDesignerState = value;
            RaisePropertyChanged("VersionDesignerState");
        }
    }

    public DeviceHealthState VersionRuntimeState
    {
        get { return _versionRuntimeState; }
        set
        {
            _versionRuntimeState = value;
            RaisePropertyChanged("VersionRuntimeState");
        }
    }

    /// <summary>
    /// ResolutionState has two text companions, ResolutionText and ResolutionWarningText, each
    /// notifying on its own.
    /// </summary>
    public DeviceHealthState ResolutionState
    {
        get { return _resolutionState; }
        set
        {
            _resolutionState = value;
            RaisePropertyChanged("ResolutionState");
        }
    }

    public DeviceHealthState CloudConnectionState
    {
        get { return _cloudConnectionState; }
        set
        {
            _cloudConnectionState = value;
            RaisePropertyChanged("CloudConnectionState");
        }
    }

    public string BoxStateText
    {
        get { return _boxStateText; }
        set
        {
            _boxStateText = value;
            RaisePropertyChanged("BoxStateText");
        }
    }
    public string RuntimeStateText
    {
        get { return _runtimeStateText; }
        set
        {
            _runtimeStateText = value;
            RaisePropertyChanged("RuntimeStateText");
        }
    }

    public string ManagementServiceStateText
    {
        get { return _managementServiceStateText; }
        set
        {
            _managementServiceStateText = value;
            RaisePropertyChanged("ManagementServiceStateText");
        }
    }

    public string WebServerStateText
    {
        get { return _webServerStateText; }
        set
        {
            _webServerStateText = value;
            RaisePropertyChanged("WebServerStateText");
        }
    }

    public string TimeServerStateText
    {
        get { return _timeServerStateText; }
        set
        {
            _timeServerStateText = value;
            RaisePropertyChanged("TimeServerStateText");
        }
    }

    public string ObdenixHubStateText
    {
        get { return _obdenixHubStateText; }
        set
        {
            _obdenixHubStateText = value;
            RaisePropertyChanged("ObdenixHubStateText");
        }
    }

    public string Port40404StateText
    {
        get { return _port40404StateText; }
        set
        {
            _port40404StateText = value;
            RaisePropertyChanged("Port40404StateText");
        }
    }

    public string Port40405StateText
    {
        get { return _port40405StateText; }
        set
        {
            _port40405StateText = value;
            RaisePropertyChanged("Port40405StateText");
        }
    }

    public string Port40408StateText
    {
        get { return _port40408StateText; }
        set
        {
            _port40408StateText = value;
            RaisePropertyChanged("Port40408StateText");
        }
    }

    public string Port40409StateText
    {
        get { return _port40409StateText; }
        set
        {
            _port40409StateText = value;
            RaisePropertyChanged("Port40409StateText");
        }
    }

    /// <summary>
    /// The four fail reasons are plain strings set alongside their port states; nothing in this
    /// class reads them.
    /// </summary>
    public string Port40409FailReason
    {
        get { return _port40409FailReason; }
        set
        {
            _port40409FailReason = value;
            RaisePropertyChanged("Port40409FailReason");
        }
    }

    public string Port40405FailReason
    {
        get { return _port40405FailReason; }
        set
        {
            _port40405FailReason = value;
            RaisePropertyChanged("Port40405FailReason");
        }
    }

    public string Port40404FailReason
    {
        get { return _port40404FailReason; }
        set
        {
            _port40404FailReason = value;
            RaisePropertyChanged("Port40404FailReason");
        }
    }

    public string Port40408FailReason
    {
        get { return _port40408FailReason; }
        set
        {
            _port40408FailReason = value;
            RaisePropertyChanged("Port40408FailReason");
        }
    }

    /// <summary>
    /// This is the display text for Port40405CertificateState, the state that decides whether the
    /// command is enabled.
    /// </summary>
    public string Port40405CertificateStateText
    {
        get { return _port40405CertificateStateText; }
        set
        {
            _port40405CertificateStateText = value;
            RaisePropertyChanged("Port40405CertificateStateText");
        }
    }

    public string InternetConnectionStateText
    {
        get { return _internetConnectionStateText; }
        set
        {
            _internetConnectionStateText = value;
            RaisePropertyChanged("InternetConnectionStateText");
        }
    }

    public string LanConnectionStateText
    {
        get { return _lanConnectionStateText; }
        set
        {
            _lanConnectionStateText = value;
            RaisePropertyChanged("LanConnectionStateText");
        }
    }

    public string WifiConnectionStateText
    {
        get { return _wifiConnectionStateText; }
        set
        {
            _wifiConnectionStateText = value;
            RaisePropertyChanged("WifiConnectionStateText");
        }
    }

    public string VersionDesignerStateText
    {
        get { return _versionDesignerStateText; }
        set
        {
            _versionDesignerStateText = value;
            RaisePropertyChanged("VersionDesignerStateText");
        }
    }

    public string VersionRuntimeStateText
    {
        get { return _versionRuntimeStateText; }
        set
        {
            _versionRuntimeStateText = value;
            RaisePropertyChanged("VersionRuntimeStateText");
        }
    }

    public string ResolutionText
    {
        get { return _resolutionText; }
        set
        {
            _resolutionText = value;
            RaisePropertyChanged("ResolutionText");
        }
    }

    public string ResolutionWarningText
    {
        get { return _resolutionWarningText; }
        set
        {
            _resolutionWarningText = value;
            RaisePropertyChanged("ResolutionWarningText");
        }
    }

    public string CloudConnectionStateText
    {
        get { return _cloudConnectionStateText; }
        set
        {
            _cloudConnectionStateText = value;
            RaisePropertyChanged("CloudConnectionStateText");
        }
    }

    #endregion

    #region Contructors

    public DeviceHealthyCheckTabViewModel()
    {
        // Only CloudConnectionState gets an explicit starting value. The other states keep the
        // enum's default until something assigns them.
        DenyUnsecureChannelCommand = new RelayCommand(OnDenyUnsecureChannelCommandExecuted, OnDenyUnsecureChannelCommandCanExecuted);
        CloudConnectionState = DeviceHealthState.None;
    }

    #endregion

    #region Command Handler

    /// <summary>
    /// Returns true only for an ObdenixDevice in the Running or ResponseAwaited state, with a
    /// certificate state other than None, and whose runtime version is not found to be below
    /// 2.13.3.1. A null or non-device parameter returns false.
    /// </summary>
    private bool OnDenyUnsecureChannelCommandCanExecuted(object parameter)
    {
        var device = parameter as ObdenixDevice;

        if (device == null)
            return false;

        if (device.State != ObdenixDeviceStates.Running && device.State != ObdenixDeviceStates.ResponseAwaited)
            return false;

        if (this.Port40405CertificateState == DeviceHealthState.None || ProductVersion.TryParse(device.RuntimeVersion, out ProductVersion runtimeVersion) && runtimeVersion.SmallerThan(new ProductVersion("2.13.3.1")))
            return false;

        return true;
    }

    /// <summary>
    /// Because this is async void, any exception escaping it would surface on the synchronization
    /// context instead of reaching the caller. The catch blocks below are therefore the only
    /// handling.
    /// </summary>
    private async void OnDenyUnsecureChannelCommandExecuted(object parameter)
    {
        try
        {
            // CanExecute lets every certificate state except None through. States such as a failed
            // certificate therefore reach this warning, and no device call is made.
            if (Port40405CertificateState != DeviceHealthState.Running)
            {
                MessageBoxHelper.ShowWarning(ObdenixBoxManageDialog.Current, ResourcesHelper.GetValue("DeviceHealthyCheckTabViewModel_YouCantSecureTheConnectionBecauseTheCertificateIsInvalid"));
                return;
            }

            var obdenixDevice = parameter as ObdenixDevice;
            // The lambda runs under TaskRunner with the "Saving" resource text and receives a
            // cancellation token, which it passes on to both DeviceHelper calls.
            var asyncTask = await TaskRunner
                .RunAsync(ObdenixBoxManageDialog.Current, ResourcesHelper.GetValue("_General_Saving_"), async cancellationToken =>
                {
                    // The flag is a string. bool.TryParse accepts "true" in any case with
                    // surrounding whitespace, so "TRUE" leads to Allow, while null, "", "false" or
                    // "yes" all lead to Deny.
                    if (bool.TryParse(obdenixDevice.UnsecureChannelDenied, out bool denied) && denied)
                    {
                        await DeviceHelper.AllowUnsecureChannel(obdenixDevice, cancellationToken);
                        // The flag string is updated only after the awaited call completes. If the
                        // call throws, the string keeps its old value and the save below is not
                        // reached.
                        obdenixDevice.UnsecureChannelDenied = "false";
                    }
                    else
                    {
                        await DeviceHelper.DenyUnsecureChannel(obdenixDevice, cancellationToken);
                        obdenixDevice.UnsecureChannelDenied = "true";
                    }

                    // Rebuilds a collection from every device view model in the dialog, cast to
                    // ObdenixDevice, so Save writes the whole list rather than just this device.
                    var list = new ObdenixDeviceCollection();
                    foreach (ObdenixDeviceViewModel device in ObdenixBoxManageDialog.Current.ViewModel.Devices)
                        list.Add((ObdenixDevice)device);

                    list.Save();
                });

            // A TaskCanceledException raised here is caught below and ignored, so cancelling shows
            // no message. Any other exception goes to the error box.
            asyncTask.Handle();
        }
        catch (TaskCanceledException)
        {
            //ok
        }
        catch (Exception ex)
        {
            // The error box is routed through WindowExtensions.TryRunWithDispatcher with the
            // dialog, because the exception may be caught after an await.
            WindowExtensions.TryRunWithDispatcher(ObdenixBoxManageDialog.Current, () =>
            {
                MessageBoxHelper.ShowError(ObdenixBoxManageDialog.Current, ex);
            });
        }
    }

    #endregion
}
