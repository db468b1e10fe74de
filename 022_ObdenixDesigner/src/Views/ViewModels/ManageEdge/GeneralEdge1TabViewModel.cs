using System;
using Obdenix.Designer.Core;
using Obdenix.Designer.Views.Administration.ManageEdgeViews;

namespace Obdenix.Designer.Views.ViewModels.ManageEdge
{
    /// <summary>
    /// View model for the general tab of a one-port edge: its editable name.
    /// </summary>
    internal class GeneralEdge1TabViewModel : ViewModelBase
    {
        private readonly GeneralEdge1TabView _view;

        private readonly ObdenixEdgeDevice _device;

        private string _edgeName;

        public string EdgeName
        {
            get => _edgeName;
            set
            {
                _edgeName = value;
                RaisePropertyChanged(nameof(EdgeName));
            }
        }

        /// <summary>
        /// The edit box starts from the device's name.
        /// </summary>
        public GeneralEdge1TabViewModel(GeneralEdge1TabView view, ObdenixEdgeDevice device)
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
