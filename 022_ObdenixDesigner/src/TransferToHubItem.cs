using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    /// <summary>
    /// Status of an item during the TransferToHub (push) operation.
    /// </summary>
    internal enum TransferItemStatus
    {
        /// <summary>Item exists on HUB (will be updated).</summary>
        Found,
        /// <summary>Item doesn't exist on HUB (will be created).</summary>
        New,
        /// <summary>A different item with the same name exists on HUB.</summary>
        Conflict,
        /// <summary>Item has been transferred/created.</summary>
        Created,
        /// <summary>Data transfer in progress.</summary>
        DataTransfer,
        /// <summary>Item metadata and data have been successfully transferred.</summary>
        Transferred,
        /// <summary>Item encountered an error during transfer.</summary>
        Error
    }

    /// <summary>
    /// A single row in the TransferToHub list.
    /// </summary>
    internal class TransferToHubItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Status. It is read directly by IsConflict, IsNameEditable, IsNewItem,
        /// IsExistingItem and StatusBrush, so those properties only refresh when the Status setter
        /// raises them.
        /// </summary>
        private TransferItemStatus _status;
        private string _statusText;
        private string _newName;
        private string _errorMessage;
        private PreviewDataTransferMode _previewDataTransfer;
        /// <summary>
        /// Kept internal so code outside the class can save the status and text before a data
        /// transfer and restore them later.
        /// </summary>
        internal TransferItemStatus _statusBeforeDataTransfer;
        internal string _statusTextBeforeDataTransfer;

        /// <summary>
        /// Rows start selected, so every item is included unless the user clears it.
        /// </summary>
        private bool _isSelected = true;

        public TransferItemStatus OriginalStatus { get; set; }
        public string OriginalStatusText { get; set; }
        public string Name { get; set; }
        public string ItemType { get; set; }
        public string TypeIcon { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public TransferItemStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged();
                // The derived properties have no setters of their own. Each one must be raised
                // here, or bound controls keep showing values from the old status.
                OnPropertyChanged(nameof(StatusBrush));
                OnPropertyChanged(nameof(IsConflict));
                OnPropertyChanged(nameof(IsNameEditable));
                OnPropertyChanged(nameof(IsNewItem));
                OnPropertyChanged(nameof(IsExistingItem));
            }
        }

        public string StatusText
        {
            get => _statusText;
            set
            {
                _statusText = value;
                OnPropertyChanged();
            }
        }

        public string NewName
        {
            get => _newName;
            set
            {
                _newName = value;
                OnPropertyChanged();
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged();
                // HasError depends on _errorMessage. Setting null or an empty string makes
                // HasError false.
                OnPropertyChanged(nameof(HasError));
            }
        }

        public bool HasError => !string.IsNullOrEmpty(_errorMessage);

        public bool IsConflict => _status == TransferItemStatus.Conflict;
        /// <summary>
        /// Only New and Conflict rows let the user type a NewName. A conflict is resolved by
        /// renaming, and a new item can be named before creation.
        /// </summary>
        public bool IsNameEditable => _status == TransferItemStatus.New || _status == TransferItemStatus.Conflict;
        public bool IsNewItem => _status == TransferItemStatus.New;
        /// <summary>
        /// Error and Conflict are in neither group. Such rows report false for both IsNewItem and
        /// IsExistingItem.
        /// </summary>
        public bool IsExistingItem => _status == TransferItemStatus.Found
            || _status == TransferItemStatus.DataTransfer
            || _status == TransferItemStatus.Transferred
            || _status == TransferItemStatus.Created;

        /// <summary>True when this item represents a data stream list (from ObdenixHUBDsListElementInfo).</summary>
        public bool IsHubList { get; set; }

        public PreviewDataTransferMode PreviewDataTransfer
        {
            get => _previewDataTransfer;
            set
            {
                _previewDataTransfer = value;
                OnPropertyChanged();
                // Both combo-box indexes are computed from one field. A change from either combo
                // box must refresh the other.
                OnPropertyChanged(nameof(PreviewDataTransferIndex));
                OnPropertyChanged(nameof(NewItemDataTransferIndex));
            }
        }

        /// <summary>ComboBox index: 0 = None, 1 = All</summary>
        public int PreviewDataTransferIndex
        {
            // This relies on the enum's numeric values matching the combo-box order: 0 is None, 1
            // is All.
            get => (int)_previewDataTransfer;
            set => PreviewDataTransfer = (PreviewDataTransferMode)value;
        }

        /// <summary>ComboBox index: 0 = None, 1 = All (for new items - no RequestedDataTransfer option)</summary>
        public int NewItemDataTransferIndex
        {
            // Any mode other than None shows as index 1. For example, a mode with numeric value 2
            // appears as "All" in the new-item combo box.
            get => _previewDataTransfer == PreviewDataTransferMode.None ? 0 : 1;
            // Every nonzero index maps to All. The new-item combo box can therefore never select a
            // third mode.
            set => PreviewDataTransfer = value == 0 ? PreviewDataTransferMode.None : PreviewDataTransferMode.All;
        }

        /// <summary>Status brush for the colored indicator (ComboBox background).</summary>
        public Brush StatusBrush
        {
            get
            {
                string resourceKey;
                switch (_status)
                {
                    case TransferItemStatus.Found:
                        resourceKey = "SuccessStatusBrush";
                        break;
                    case TransferItemStatus.New:
                        resourceKey = "WarningStatusBrush";
                        break;
                    case TransferItemStatus.Conflict:
                        resourceKey = "ErrorStatusBrush";
                        break;
                    case TransferItemStatus.Created:
                        resourceKey = "SuccessStatusBrush";
                        break;
                    case TransferItemStatus.DataTransfer:
                        resourceKey = "WarningStatusBrush";
                        break;
                    case TransferItemStatus.Transferred:
                        resourceKey = "SuccessStatusBrush";
                        break;
                    // Error and any unlisted status fall through to gray without a resource
                    // lookup.
                    default:
                        return Brushes.Gray;
                }

                // TryFindResource returns null when the key is missing, and the row then falls
                // back to gray instead of throwing. This needs Application.Current to be set.
                var brush = Application.Current.TryFindResource(resourceKey) as Brush;
                return brush ?? Brushes.Gray;
            }
        }

        /// <summary>Reference to the original HUB list element (for pull/push operations).</summary>
        public ObdenixHUBDsListElementInfo HubListElement { get; set; }

        /// <summary>Reference to the original variable element (for push operations).</summary>
        public IPersistableElement VariableElement { get; set; }

        /// <summary>The DataType of the variable (for push operations).</summary>
        public string VariableDataType { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied once by ?. and then invoked, so a subscriber detaching at the
            // same moment does not cause a null call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
