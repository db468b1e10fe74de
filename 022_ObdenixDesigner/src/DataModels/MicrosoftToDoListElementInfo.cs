using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_ms_todo")]
    internal class MicrosoftToDoListElementInfo : MicrosoftGraphListElementInfo
    {
        /// <summary>
        ///   Ignored during JSON serialization due to circular reference.
        /// </summary>
        [JsonIgnore]
        public new global::Obdenix.Designer.ConnectionManager.MicrosoftGraphConnectionInfo Connection
        {
            get { return base.Connection; }
            set
            {
                base.Connection = value;
            }
        }

        /// <summary>
        /// The task collection feeds the editor; only SelectedListID is written to XML.
        /// </summary>
        private MicrosoftToDoTaskInfoCollection _microsoftToDoTaskInfoCollection;
        public MicrosoftToDoTaskInfoCollection MicrosoftToDoTaskInfoCollection
        {
            get { return _microsoftToDoTaskInfoCollection; }
            set { SetProperty(value, ref _microsoftToDoTaskInfoCollection, "MicrosoftToDoTaskInfoCollection"); }
        }

        private string _selectedListID;
        public string SelectedListID
        {
            get { return _selectedListID; }
            set { SetProperty(value, ref _selectedListID, "SelectedListID"); }
        }

        /// <summary>
        ///   Initializes a new instance of type MicrosoftToDoListElementInfo.
        /// </summary>
        public MicrosoftToDoListElementInfo()
          : this(null)
        {
        }

        /// <summary>
        ///   Initializes a new instance of type MicrosoftToDoListElementInfo.
        /// </summary>
        public MicrosoftToDoListElementInfo(string name)
          : base(name)
        {

            // Sets which licence tiers may use this data source.
            Licenses = new[]
                     {
                       License.Basic,
                       License.Professional,
                       License.Enterprise,
                       License.Community
                     };

            // Called last, so setting Licenses in the constructor does not leave the new element
            // marked as changed.
            this.SetUnchanged();
        }

        /// <summary>
        ///   Creates a clone of this instance.
        /// </summary>
        protected override object CloneOverride()
        {
            // Returns a blank instance; CloneProperties then copies the settings onto it.
            return new MicrosoftToDoListElementInfo();
        }

        /// <summary>
        ///   When overridden in a derived class, creates a clone of an instance of this class.
        /// </summary>
        /// <param name="clone">The clone.</param>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<MicrosoftToDoListElementInfo>(c =>
            {
                // The task collection is assigned by reference, so the clone shares it with the
                // original.
                c.MicrosoftToDoTaskInfoCollection = MicrosoftToDoTaskInfoCollection;
                c.SelectedListID = SelectedListID;
            }));
        }

        /// <summary>
        /// Validates the list element with inline error messages.
        /// </summary>
        /// <param name="messages">The messages.</param>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);

            writer.WriteElementString("SelectedListID", SelectedListID);
        }
    }
}
