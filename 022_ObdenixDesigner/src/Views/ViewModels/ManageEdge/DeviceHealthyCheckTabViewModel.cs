using Obdenix.Designer.Core;
using Obdenix.Designer.Views.Administration.ManageEdgeViews;

namespace Obdenix.Designer.Views.ViewModels.ManageEdge
{
    /// <summary>
    /// View model for the health check tab of an edge: one health state and one display text each
    /// for the edge as a whole, its services, the cloud connection and the versions.
    /// </summary>
    internal class DeviceHealthyCheckTabViewModel : ViewModelBase
    {
        private readonly DeviceHealthyCheckTabView _view;

        private DeviceHealthState _generalState;
        private DeviceHealthState _edgeServiceState;
        private DeviceHealthState _managementServiceState;
        private DeviceHealthState _webServiceState;
        private DeviceHealthState _dataServerState;
        private DeviceHealthState _cloudConnectionState;
        private DeviceHealthState _versionDesignerState;
        private DeviceHealthState _versionEdgeServiceState;
        private DeviceHealthState _versionManagementServiceState;
        private DeviceHealthState _versionWebServiceState;
        private string _generalStateText;
        private string _edgeServiceStateText;
        private string _managementServiceStateText;
        private string _webServiceStateText;
        private string _dataServerStateText;
        private string _cloudConnectionStateText;
        private string _versionDesignerStateText;
        private string _versionEdgeServiceStateText;
        private string _versionManagementServiceStateText;
        private string _versionWebServiceStateText;

        #region public properties

        public DeviceHealthState GeneralState
        {
            get => _generalState;
            set
            {
                _generalState = value;
                RaisePropertyChanged(nameof(GeneralState));
            }
        }

        public DeviceHealthState EdgeServiceState
        {
            get => _edgeServiceState;
            set
            {
                _edgeServiceState = value;
                RaisePropertyChanged(nameof(EdgeServiceState));
            }
        }

        public DeviceHealthState ManagementServiceState
        {
            get => _managementServiceState;
            set
            {
                _managementServiceState = value;
                RaisePropertyChanged(nameof(ManagementServiceState));
            }
        }

        public DeviceHealthState WebServiceState
        {
            get => _webServiceState;
            set
            {
                _webServiceState = value;
                RaisePropertyChanged(nameof(WebServiceState));
            }
        }

        public DeviceHealthState DataServerState
        {
            get => _dataServerState;
            set
            {
                _dataServerState = value;
                RaisePropertyChanged(nameof(DataServerState));
            }
        }

        public DeviceHealthState CloudConnectionState
        {
            get => _cloudConnectionState;
            set
            {
                _cloudConnectionState = value;
                RaisePropertyChanged(nameof(CloudConnectionState));
            }
        }

        public DeviceHealthState VersionDesignerState
        {
            get => _versionDesignerState;
            set
            {
                _versionDesignerState = value;
                RaisePropertyChanged(nameof(VersionDesignerState));
            }
        }

        public DeviceHealthState VersionEdgeServiceState
        {
            get => _versionEdgeServiceState;
            set
            {
                _versionEdgeServiceState = value;
                RaisePropertyChanged(nameof(VersionEdgeServiceState));
            }
        }

        public DeviceHealthState VersionManagementServiceState
        {
            get => _versionManagementServiceState;
            set
            {
                _versionManagementServiceState = value;
                RaisePropertyChanged(nameof(VersionManagementServiceState));
            }
        }

        public DeviceHealthState VersionWebServiceState
        {
            get => _versionWebServiceState;
            set
            {
                _versionWebServiceState = value;
                RaisePropertyChanged(nameof(VersionWebServiceState));
            }
        }

        public string GeneralStateText
        {
            get => _generalStateText;
            set
            {
                _generalStateText = value;
                RaisePropertyChanged(nameof(GeneralStateText));
            }
        }

        public string EdgeServiceStateText
        {
            get => _edgeServiceStateText;
            set
            {
                _edgeServiceStateText = value;
                RaisePropertyChanged(nameof(EdgeServiceStateText));
            }
        }

        public string ManagementServiceStateText
        {
            get => _managementServiceStateText;
            set
            {
                _managementServiceStateText = value;
                RaisePropertyChanged(nameof(ManagementServiceStateText));
            }
        }

        public string WebServiceStateText
        {
            get => _webServiceStateText;
            set
            {
                _webServiceStateText = value;
                RaisePropertyChanged(nameof(WebServiceStateText));
            }
        }

        public string DataServerStateText
        {
            get => _dataServerStateText;
            set
            {
                _dataServerStateText = value;
                RaisePropertyChanged(nameof(DataServerStateText));
            }
        }

        public string CloudConnectionStateText
        {
            get => _cloudConnectionStateText;
            set
            {
                _cloudConnectionStateText = value;
                RaisePropertyChanged(nameof(CloudConnectionStateText));
            }
        }

        public string VersionDesignerStateText
        {
            get => _versionDesignerStateText;
            set
            {
                _versionDesignerStateText = value;
                RaisePropertyChanged(nameof(VersionDesignerStateText));
            }
        }

        public string VersionEdgeServiceStateText
        {
            get => _versionEdgeServiceStateText;
            set
            {
                _versionEdgeServiceStateText = value;
                RaisePropertyChanged(nameof(VersionEdgeServiceStateText));
            }
        }

        public string VersionManagementServiceStateText
        {
            get => _versionManagementServiceStateText;
            set
            {
                _versionManagementServiceStateText = value;
                RaisePropertyChanged(nameof(VersionManagementServiceStateText));
            }
        }

        public string VersionWebServiceStateText
        {
            get => _versionWebServiceStateText;
            set
            {
                _versionWebServiceStateText = value;
                RaisePropertyChanged(nameof(VersionWebServiceStateText));
            }
        }

        #endregion

        public DeviceHealthyCheckTabViewModel(DeviceHealthyCheckTabView view)
        {
            _view = view;
        }
    }
}
