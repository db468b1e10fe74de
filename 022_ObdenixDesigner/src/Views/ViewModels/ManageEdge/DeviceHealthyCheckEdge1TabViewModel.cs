/*
 * Holds health-check results for an edge device as bindable properties: five DeviceHealthState
 * values, each with a status text, plus the edge type as text. Every setter stores the value and
 * raises a change notification without comparing, so assigning an unchanged value still notifies
 * the bound view. Nothing here links a state to its text, so whoever fills the model must set
 * both.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Views.Administration.ManageEdgeViews;

namespace Obdenix.Designer.Views.ViewModels.ManageEdge
{
    internal class DeviceHealthyCheckEdge1TabViewModel : ViewModelBase
    {
        private readonly DeviceHealthyCheckEdge1TabView _view;

        /// <summary>
        /// Five health states shown by the tab, each paired with a display string in the text
        /// fields below.
        /// </summary>
        private DeviceHealthState _edgeState;
        private DeviceHealthState _managementServerState;
        private DeviceHealthState _dataServerState;
        private DeviceHealthState _versionEdgeState;
        private DeviceHealthState _osState;
        /// <summary>
        /// Status texts are set on their own and are never derived from the states in this class.
        /// </summary>
        private string _edgeStateText;
        private string _managementServerStateText;
        private string _dataServerStateText;
        private string _versionEdgeStateText;
        private string _osStateText;
        /// <summary>
        /// The edge type is kept as display text, not as an enum value.
        /// </summary>
        private string _edgeType;

        #region public properties

        public DeviceHealthState EdgeState
        {
            get => _edgeState;
            set
            {
                _edgeState = value;
                RaisePropertyChanged(nameof(EdgeState));
            }
        }

        public DeviceHealthState ManagementServerState
        {
            get => _managementServerState;
            set
            {
                _managementServerState = value;
                RaisePropertyChanged(nameof(ManagementServerState));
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

        public DeviceHealthState VersionEdgeState
        {
            get => _versionEdgeState;
            set
            {
                _versionEdgeState = value;
                RaisePropertyChanged(nameof(VersionEdgeState));
            }
        }

        public DeviceHealthState OsState
        {
            get => _osState;
            set
            {
                _osState = value;
                RaisePropertyChanged(nameof(OsState));
            }
        }

        public string EdgeStateText
        {
            get => _edgeStateText;
            set
            {
                _edgeStateText = value;
                RaisePropertyChanged(nameof(EdgeStateText));
            }
        }

        public string ManagementServerStateText
        {
            get => _managementServerStateText;
            set
            {
                _managementServerStateText = value;
                RaisePropertyChanged(nameof(ManagementServerStateText));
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

        public string VersionEdgeStateText
        {
            get => _versionEdgeStateText;
            set
            {
                _versionEdgeStateText = value;
                RaisePropertyChanged(nameof(VersionEdgeStateText));
            }
        }

        public string OsStateText
        {
            get => _osStateText;
            set
            {
                _osStateText = value;
                RaisePropertyChanged(nameof(OsStateText));
            }
        }

        /// <summary>
        /// Like the other setters, this notifies even when the new text equals the old one.
        /// </summary>
        public string EdgeType
        {
            get => _edgeType;
            set
            {
                _edgeType = value;
                RaisePropertyChanged(nameof(EdgeType));
            }
        }

        #endregion
        /// <summary>
        /// Only stores the view. Each state starts at the default DeviceHealthState value and each
        /// text at null until a caller assigns them.
        /// </summary>
        public DeviceHealthyCheckEdge1TabViewModel(DeviceHealthyCheckEdge1TabView view)
        {
            _view = view;
        }
    }
}
