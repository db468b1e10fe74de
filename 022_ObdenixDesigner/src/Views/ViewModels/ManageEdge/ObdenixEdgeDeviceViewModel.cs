using System.ComponentModel;

namespace Obdenix.Designer.Views.ViewModels.ManageEdge
{
    /// <summary>
    /// An edge as the edge management dialog lists it: the edge's settings, plus whether it is
    /// marked in the multi-select mode.
    /// </summary>
    internal class ObdenixEdgeDeviceViewModel : ObdenixEdgeDevice, INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes over the settings of the edge.
        /// </summary>
        public ObdenixEdgeDeviceViewModel(ObdenixEdgeDevice device)
        {
            EdgeType = device.EdgeType;
            EdgeId = device.EdgeId;
            Hostname = device.Hostname;
            IPAddress = device.IPAddress;
            Username = device.Username;
            Password = device.Password;
            CloudId = device.CloudId;
            CloudHubUrl = device.CloudHubUrl;
            UseIpAddress = device.UseIpAddress;
            Port = device.Port;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}
