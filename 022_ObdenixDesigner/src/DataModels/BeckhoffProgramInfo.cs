/*
 * Describes one Beckhoff program by name together with its collection of variables, and writes it
 * as a Program element that contains the variables' XML.
 */
using Obdenix.Designer.Core;
using System.Xml;

namespace Obdenix.Designer.DataModels {

    public class BeckhoffProgramInfo : InfoObject {
        #region Field
        private string _name;
        private BeckhoffVariableInfoCollection _beckhoffVariableInfoCollection;

        #endregion

        #region Property

        public string Name {
            get => _name;
            set => SetProperty(value, ref _name, nameof(Name));
        }

        public BeckhoffVariableInfoCollection BeckhoffVariableInfoCollection
        {
            get => _beckhoffVariableInfoCollection;
            set => SetProperty(value, ref _beckhoffVariableInfoCollection, nameof(BeckhoffVariableInfoCollection));
        }

        #endregion

        #region Constructor

        public BeckhoffProgramInfo() {
            // The field is set directly, so a new program starts with an empty variable collection
            // without going through SetProperty.
            _beckhoffVariableInfoCollection = new BeckhoffVariableInfoCollection();
        }

        #endregion

        #region InfoObject Members

        protected override object CloneOverride() {
            return new BeckhoffProgramInfo { Name = Name };
        }
        #endregion

        public virtual void ToXml(XmlTextWriter writer) {
            writer.WriteStartElement("Program");
            writer.WriteAttributeString("Name", Name);

            // Writes the variables inside the Program element, after the Name attribute; the
            // collection must be non-null.
            BeckhoffVariableInfoCollection.ToXml(writer);

            writer.WriteEndElement();
        }
    }
}
