using System;
using Obdenix.Designer.Core;
using Obdenix.Designer.Views.Administration.ManageEdgeViews;

namespace Obdenix.Designer.Views.ViewModels.ManageEdge
{
    /// <summary>
    /// View model for the general tab of an edge: its editable name and whether it reports to the development hub address.
    /// </summary>
    internal class GeneralTabViewModel : ViewModelBase
    {
        private readonly GeneralTabView _view;

        private readonly ObdenixEdgeDevice _device;

        private string _edgeName;
        private bool _isCloudHubUrlDev;

        public string EdgeName
        {
            get => _edgeName;
            set
            {
                _edgeName = value;
                RaisePropertyChanged(nameof(EdgeName));
            }
        }

        public bool IsCloudHubUrlDev
        {
            get => _isCloudHubUrlDev;
            set
            {
                _isCloudHubUrlDev = value;
                RaisePropertyChanged(nameof(IsCloudHubUrlDev));
            }
        }

        /// <summary>
        /// The edit box starts from the device's name.
        /// </summary>
        public GeneralTabViewModel(GeneralTabView view, ObdenixEdgeDevice device)
        {
            _view = view;
            _device = device;
            EdgeName = device?.Name;
        }

        /// <summary>
        /// The name is compared ignoring case, as saving does: a rename that only changes letter
        /// case is no change.
        /// </summary>
        internal bool HasChanges()
        {
            return !string.Equals(_device?.Name, EdgeName, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
