/*
 * Describes an Outlook data source as a Microsoft Graph list element. It holds a folder
 * collection, the chosen folder ID, a From/To timeframe with its time zone, and the BodyAsHtml and
 * SelectTimeframe flags. Every property it declares stores through SetProperty under its own name.
 * A copy is made in two steps: CloneOverride gives a blank instance, and CloneProperties fills it
 * before passing it to the base. WriteXmlElements adds the selection and filter values after the
 * base's elements and leaves the folder collection out.
 */
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_ms_outlook")]
    internal class MicrosoftOutlookListElementInfo : MicrosoftGraphListElementInfo
    {
        /// <summary>
        ///   Ignored during JSON serialization due to circular reference.
        /// </summary>
        [JsonIgnore]
        public new global::Obdenix.Designer.ConnectionManager.MicrosoftGraphConnectionInfo Connection
        {
            // Re-declares the inherited Connection with the same type and JsonIgnore. Both
            // accessors go straight to the base property, whose getter casts with as, so a
            // connection of another type reads back as null.
            get { return base.Connection; }
            set
            {
                base.Connection = value;
            }
        }

        private MicrosoftOutlookFolderInfoCollection _microsoftOutlookFolderInfoCollection;
        public MicrosoftOutlookFolderInfoCollection MicrosoftOutlookFolderInfoCollection
        {
            get { return _microsoftOutlookFolderInfoCollection; }
            set { SetProperty(value, ref _microsoftOutlookFolderInfoCollection, "MicrosoftOutlookFolderInfoCollection"); }
        }

        private string _selectedFolderID;
        public string SelectedFolderID
        {
            get { return _selectedFolderID; }
            set { SetProperty(value, ref _selectedFolderID, "SelectedFolderID"); }
        }

        private string _from;
        public string From
        {
            get { return _from; }
            set { SetProperty(value, ref _from, "From"); }
        }

        private string _to;
        public string To
        {
            get { return _to; }
            set { SetProperty(value, ref _to, "To"); }
        }

        /// <summary>
        /// Starts as "UTC", so an element whose time zone is never set still writes UTC in its
        /// Timezone element and passes UTC to its clones.
        /// </summary>
        private string _timezone = "UTC";
        public string Timezone
        {
            get { return _timezone; }
            set { SetProperty(value, ref _timezone, "Timezone"); }
        }

        private bool _bodyAsHtml;
        public bool BodyAsHtml
        {
            get { return _bodyAsHtml; }
            set { SetProperty(value, ref _bodyAsHtml, "BodyAsHtml"); }
        }

        private bool _selectTimeframe;
        public bool SelectTimeframe
        {
            get { return _selectTimeframe; }
            set { SetProperty(value, ref _selectTimeframe, "SelectTimeframe"); }
        }

        /// <summary>
        ///   Initializes a new instance of type MicrosoftOutlookListElementInfo.
        /// </summary>
        public MicrosoftOutlookListElementInfo()
          : this(null)
        {
        }

        /// <summary>
        ///   Initializes a new instance of type MicrosoftOutlookListElementInfo.
        /// </summary>
        public MicrosoftOutlookListElementInfo(string name)
          : base(name)
        {

            // Lists the Basic, Professional, Enterprise and Community licences, a wider set than
            // the Mitsubishi source, which lists only Enterprise and Community.
            Licenses = new[]
                     {
                       License.Basic,
                       License.Professional,
                       License.Enterprise,
                       License.Community
                     };

            this.SetUnchanged();
        }

        /// <summary>
        ///   Creates a clone of this instance.
        /// </summary>
        protected override object CloneOverride()
        {
            // Returns a blank element from the parameterless constructor, carrying only the
            // defaults such as the UTC time zone and the licence list. CloneProperties copies the
            // real values onto it.
            return new MicrosoftOutlookListElementInfo();
        }

        /// <summary>
        ///   When overridden in a derived class, creates a clone of an instance of this class.
        /// </summary>
        /// <param name="clone">The clone.</param>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<MicrosoftOutlookListElementInfo>(c =>
            {
                // The folder collection is assigned as is, not through Clone() as the Mitsubishi
                // source does with its variables.
                c.MicrosoftOutlookFolderInfoCollection = MicrosoftOutlookFolderInfoCollection;
                c.SelectedFolderID = SelectedFolderID;
                c.From = From;
                c.To = To;
                c.BodyAsHtml = BodyAsHtml;
                c.SelectTimeframe = SelectTimeframe;
                c.Timezone = Timezone;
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

            // These elements follow the base's in a fixed order, and the bools are written with
            // ToString(), giving "True" or "False".
            writer.WriteElementString("SelectedFolderID", SelectedFolderID);
            writer.WriteElementString("From", From);
            writer.WriteElementString("To", To);
            writer.WriteElementString("BodyAsHtml", BodyAsHtml.ToString());
            writer.WriteElementString("SelectTimeframe", SelectTimeframe.ToString());
            writer.WriteElementString("Timezone", Timezone);
        }
    }
}
