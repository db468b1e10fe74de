/*
 * Describes one variable of a Beckhoff program: name, path, data type name, TwinCAT type category,
 * dimensions, and whether it is selected. Clone copies all six values into a new instance, and
 * ToXml writes them as attributes of a single Variable element.
 */
using System.Xml;
using Obdenix.Designer.Core;
using TwinCAT.TypeSystem;

namespace Obdenix.Designer.DataModels {
    public class BeckhoffVariableInfo : InfoObject {

        #region Field

        private string _name;
        private string _path;
        private string _dataTypeName;
        /// <summary>
        /// Uses the TwinCAT DataTypeCategory enum; ToXml writes it by its enum member name.
        /// </summary>
        private DataTypeCategory _dataTypeCategory;
        private string _dimensions;
        private bool _isSelected;


        #endregion

        #region Property

        public string Name {
            get => _name;
            set => SetProperty(value, ref _name, nameof(Name));
        }

        public string Path {
            get => _path;
            set => SetProperty(value, ref _path, nameof(Path));
        }

        public string DataTypeName {
            get => _dataTypeName;
            set => SetProperty(value, ref _dataTypeName, nameof(DataTypeName));
        }

        public DataTypeCategory DataTypeCategory
        {
            get => _dataTypeCategory;
            set => SetProperty(value, ref _dataTypeCategory, nameof(DataTypeCategory));
        }

        public string Dimensions {
            get => _dimensions;
            set => SetProperty(value, ref _dimensions, nameof(Dimensions));
        }

        public bool IsSelected {
            get => _isSelected;
            set => SetProperty(value, ref _isSelected, nameof(IsSelected));
        }

        #endregion

        #region InfoObject Members

        /// <summary>
        /// The object initializer copies all six values, so this class needs no separate
        /// CloneProperties step.
        /// </summary>
        protected override object CloneOverride() {
            return new BeckhoffVariableInfo {
                Name = Name,
                Path = Path,
                DataTypeName = DataTypeName,
                DataTypeCategory = DataTypeCategory,
                Dimensions = Dimensions,
                IsSelected = IsSelected
            };
        }

        public virtual void ToXml(XmlTextWriter writer) {
            writer.WriteStartElement("Variable");
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("Path", Path);
            writer.WriteAttributeString("DataTypeName", DataTypeName);
            writer.WriteAttributeString("DataTypeCategory", DataTypeCategory.ToString());
            // Dimensions is written as the stored text, without parsing.
            writer.WriteAttributeString("Dimensions", Dimensions);
            // bool.ToString writes True or False, capitalized.
            writer.WriteAttributeString("IsSelected", IsSelected.ToString());
            writer.WriteEndElement();
        }
        #endregion
    }
}
