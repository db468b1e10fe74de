using Obdenix.Designer.Core;

namespace Obdenix.Designer.ViewModels.ManageBox
{
    /// <summary>
    /// A box as the box management dialog lists it: the box's saved settings, plus whether it is
    /// marked in the multi-select mode.
    /// </summary>
    internal class ObdenixDeviceViewModel : ObdenixDevice
    {
        private bool _isSelected;

        /// <summary>
        /// Takes over the saved settings of the box (the values the box list stores).
        /// </summary>
        public ObdenixDeviceViewModel(ObdenixDevice device) : base(device.BoxId)
        {
            SetValues(device.GetValues());
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(value, ref _isSelected);
        }
    }
}
