namespace Obdenix.Designer.Views.ViewModels.ManageEdge
{
    /// <summary>
    /// An edge as the edge management dialog lists it: the edge's settings, plus whether it is
    /// marked in the multi-select mode.
    /// </summary>
    internal class ObdenixEdgeDeviceViewModel : ObdenixEdgeDevice
    {
        private bool _isSelected;

        /// <summary>
        /// Takes over the stored settings of the edge (the ones the user settings keep) and its
        /// last known state.
        /// </summary>
        public ObdenixEdgeDeviceViewModel(ObdenixEdgeDevice device)
        {
            SetValues(device.GetValues());
            State = device.State;
            Message = device.Message;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
    }
}
