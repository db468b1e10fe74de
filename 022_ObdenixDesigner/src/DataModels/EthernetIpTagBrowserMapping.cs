/*
 * Holds one tag entry: its name, data type, array dimensions and a used flag, each stored through
 * SetProperty.
 */
namespace Obdenix.Designer.DataModels
{
    internal class EthernetIpTagBrowserMapping : InfoObject
    {
        private bool _isUsed;
        private string _name;
        private EthernetIpDataType _dataType;
        private int[] _arrayDimensions;

        public bool IsUsed
        {
            get => _isUsed;
            set => SetProperty(value, ref _isUsed, () => IsUsed);
        }


        public string Name
        {
            get => _name;
            set => SetProperty(value, ref _name, () => Name);
        }


        public EthernetIpDataType DataType
        {
            get => _dataType;
            set => SetProperty(value, ref _dataType, () => DataType);
        }


        public int[] ArrayDimensions
        {
            get => _arrayDimensions;
            set => SetProperty(value, ref _arrayDimensions, () => ArrayDimensions);
        }

        /// <summary>
        /// Shorthand for an unused entry with the default dimensions.
        /// </summary>
        public EthernetIpTagBrowserMapping(string name, EthernetIpDataType dataType)
            : this(name, dataType, false, null)
        {
        }

        public EthernetIpTagBrowserMapping(string name, EthernetIpDataType dataType, bool isUsed, int[] arrayDimensions = null)
        {
            Name = name;
            DataType = dataType;
            IsUsed = isUsed;
            // A null argument becomes three zero dimensions, the same default that
            // EthernetIpTagInfo uses, so ArrayDimensions is not null after construction.
            ArrayDimensions = arrayDimensions ?? new int[3];
        }

    }
}
