/*
 * EtherNet/IP tag description read from a Tag XML node, holding the tag's name, data type, array
 * dimensions and the list column it fills. Each property goes through SetProperty, so an
 * assignment that changes a value raises a change notification, including those made in the
 * constructor.
 */
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public class EthernetIpTag : DataElement
    {
        #region Members

        private string _name;
        private EthernetIpDataType _dataType;
        private int[] _arrayDimensions;
        private string _obdenixColumnName;

        #endregion

        #region Properties

        /// <summary>
        /// Redeclares Name with its own field, so code holding the tag as a DataElement reads the
        /// base Name, not this one.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { this.SetProperty(value, ref _name, nameof(Name)); }
        }

        public EthernetIpDataType DataType
        {
            get { return _dataType; }
            set { this.SetProperty(value, ref _dataType, nameof(DataType)); }
        }

        public int[] ArrayDimensions
        {
            get { return _arrayDimensions; }
            set { this.SetProperty(value, ref _arrayDimensions, nameof(ArrayDimensions)); }
        }

        public string ObdenixColumnName
        {
            get { return _obdenixColumnName; }
            set { this.SetProperty(value, ref _obdenixColumnName, nameof(ObdenixColumnName)); }
        }

        #endregion

        #region Methods

        public EthernetIpTag()
        {
            this.Name = string.Empty;
            this.DataType = EthernetIpDataType.Custom;
            this.ArrayDimensions = null;
            this.ObdenixColumnName = string.Empty;
        }

        public static EthernetIpTag FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Tag");

            EthernetIpTag tag = new EthernetIpTag();
            tag.Name = element.AttributeValueOrDefault("Name", string.Empty);
            // A missing DataType attribute gives Custom.
            tag.DataType = element.AttributeValueOrDefault("DataType", EthernetIpDataType.Custom);

            // When ObdenixColumnName is absent, the column name is derived from the tag name.
            tag.ObdenixColumnName = element.AttributeValueOrDefault("ObdenixColumnName", DataSourceHelper.ReplaceColumnName(tag.Name));
            // Without the attribute, the dimensions default to a new three-element array of zeros,
            // unlike the constructor's null.
            tag.ArrayDimensions = element.ReadArrayAttributeOrDefault("ArrayDimensions", new int[3]);

            return tag;
        }

        #endregion
    }
}
