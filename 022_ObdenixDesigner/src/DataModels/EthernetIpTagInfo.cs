/*
 * Describes one EtherNet/IP tag in a list element: its name, data type, array dimensions and the
 * list column it maps to. By default it is an Int tag with three zero dimensions and an empty
 * column name. Cloning gives the copy a fresh dimensions array, validation reports a missing name
 * as an error, and ToXml writes the tag as one Tag element with four attributes.
 */
using Obdenix.Designer.Core;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    internal class EthernetIpTagInfo : InfoObject
    {
        private string _name;
        private EthernetIpDataType _dataType;
        private int[] _arrayDimensions;
        /// <summary>
        /// Set by EthernetIpTagInfoCollection when the tag is added; it is derived from Name and
        /// made unique within that collection.
        /// </summary>
        private string _obdenixColumnName;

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

        public string ObdenixColumnName
        {
            get => _obdenixColumnName;
            set => SetProperty(value, ref _obdenixColumnName, () => ObdenixColumnName);
        }


        /// <summary>
        /// The default constructor leaves the name empty, which Validate reports as an error.
        /// </summary>
        public EthernetIpTagInfo()
            : this(string.Empty)
        {
        }

        public EthernetIpTagInfo(string name)
        {
            Name = name;
            DataType = EthernetIpDataType.Int;
            // Three zeros by default; both clones and the XML output carry the full array.
            ArrayDimensions = new int[3];
            ObdenixColumnName = string.Empty;
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new EthernetIpTagInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<EthernetIpTagInfo>(c =>
            {
                c.Name = Name;
                c.DataType = DataType;
                c.ObdenixColumnName = ObdenixColumnName;
                // A new array is built and filled element by element, so the clone never shares
                // the original's array; ArrayDimensions must not be null at this point.
                c.ArrayDimensions = new int[ArrayDimensions.Length];
                for (int i = 0; i < ArrayDimensions.Length; i++)
                {
                    c.ArrayDimensions[i] = ArrayDimensions[i];
                }
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Whitespace-only names count as missing.
            if (StringExtensions.IsNullOrWhiteSpace(Name))
            {
                messages.AddError(ResourcesHelper.GetValue("EthernetIpTagInfo_TheNameOfATagIsNotDefined_"));
            }
        }

        public virtual void ToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("Tag");

            writer.WriteAttributeString("Name", Name);
            // The data type is written by its enum name, for example Int.
            writer.WriteAttributeString("DataType", DataType.ToString());
            writer.WriteAttributeString("ObdenixColumnName", ObdenixColumnName);
            writer.WriteArrayAttribute<int>("ArrayDimensions", ArrayDimensions);

            writer.WriteEndElement();
        }
    }
}
