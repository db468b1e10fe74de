/*
 * Describes a Microsoft Teams data source as a Microsoft Graph list element. It holds collections
 * of teams metadata and channels, the chosen team and channel IDs, a From/To timeframe with its
 * time zone, a message ID and a message retrieval mode. Properties store through SetProperty under
 * their own names. Copies are made by CloneOverride returning a blank instance, which
 * CloneProperties fills with every declared property except Connection. WriteXmlElements writes
 * the IDs, timeframe, message ID and mode after the base's elements, but neither collection.
 */
using System.ComponentModel;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_ms_teams")]
    internal class MicrosoftTeamsListElementInfo : MicrosoftGraphListElementInfo
    {
        /// <summary>
        ///   Ignored during JSON serialization due to circular reference.
        /// </summary>
        [JsonIgnore]
        public new global::Obdenix.Designer.ConnectionManager.MicrosoftGraphConnectionInfo Connection
        {
            // Keeps the inherited type and adds JsonIgnore. The base getter casts with as, so a
            // connection that is not a MicrosoftGraphConnectionInfo reads back as null.
            get { return base.Connection; }
            set
            {
                base.Connection = value;
            }
        }

        /// <summary>
        /// Copied to clones but not written to XML, like the channel collection below.
        /// </summary>
        private MicrosoftTeamsMetadataInfoCollection _microsoftTeamsMetadataInfoCollection;
        public MicrosoftTeamsMetadataInfoCollection MicrosoftTeamsMetadataInfoCollection
        {
            get { return _microsoftTeamsMetadataInfoCollection; }
            set { SetProperty(value, ref _microsoftTeamsMetadataInfoCollection, "MicrosoftTeamsMetadataInfoCollection"); }
        }

        private MicrosoftTeamsChannelInfoCollection _microsoftTeamsChannelInfoCollection;
        public MicrosoftTeamsChannelInfoCollection MicrosoftTeamsChannelInfoCollection
        {
            get { return _microsoftTeamsChannelInfoCollection; }
            set { SetProperty(value, ref _microsoftTeamsChannelInfoCollection, "MicrosoftTeamsChannelInfoCollection"); }
        }

        private string _selectedTeamsID;
        public string SelectedTeamsID
        {
            get { return _selectedTeamsID; }
            set { SetProperty(value, ref _selectedTeamsID, "SelectedTeamsID"); }
        }

        private string _selectedChannelID;
        public string SelectedChannelID
        {
            get { return _selectedChannelID; }
            set { SetProperty(value, ref _selectedChannelID, "SelectedChannelID"); }
        }

        /// <summary>
        /// From and To are free strings that nothing here parses or checks, and they are copied and
        /// written even when SelectTimeframe is false.
        /// </summary>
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
        /// Defaults to "UTC", which is what WriteXmlElements writes for an element whose time zone
        /// was never set.
        /// </summary>
        private string _timezone = "UTC";
        public string Timezone
        {
            get { return _timezone; }
            set { SetProperty(value, ref _timezone, "Timezone"); }
        }

        private bool _selectTimeframe;
        public bool SelectTimeframe
        {
            get { return _selectTimeframe; }
            set { SetProperty(value, ref _selectTimeframe, "SelectTimeframe"); }
        }

        private string _messageID;
        public string MessageID
        {
            get { return _messageID; }
            set { SetProperty(value, ref _messageID, "MessageID"); }
        }

        /// <summary>
        /// Stays at the enum's default until set, and a fresh element copies and writes that
        /// default.
        /// </summary>
        private TeamsMessageMode _messageRetrievalMode;
        public TeamsMessageMode MessageRetrievalMode
        {
            get { return _messageRetrievalMode; }
            set { SetProperty(value, ref _messageRetrievalMode, "MessageRetrievalMode"); }
        }

        /// <summary>
        ///   Initializes a new instance of type MicrosoftTeamsListElementInfo.
        /// </summary>
        public MicrosoftTeamsListElementInfo()
          : this(null)
        {
        }

        /// <summary>
        ///   Initializes a new instance of type MicrosoftTeamsListElementInfo.
        /// </summary>
        public MicrosoftTeamsListElementInfo(string name)
          : base(name)
        {

            // Lists all four licence levels, as for Outlook and SharePoint, while the Mitsubishi
            // source allows only Enterprise and Community.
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
            // Built with the parameterless constructor, so only defaults such as the UTC time zone
            // and the licences are present until CloneProperties copies the values across.
            return new MicrosoftTeamsListElementInfo();
        }

        /// <summary>
        ///   When overridden in a derived class, creates a clone of an instance of this class.
        /// </summary>
        /// <param name="clone">The clone.</param>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<MicrosoftTeamsListElementInfo>(c =>
            {
                // Both collections are assigned as is, not cloned, and the remaining lines copy
                // plain strings, a bool and an enum.
                c.MicrosoftTeamsMetadataInfoCollection = MicrosoftTeamsMetadataInfoCollection;
                c.MicrosoftTeamsChannelInfoCollection = MicrosoftTeamsChannelInfoCollection;
                c.SelectedTeamsID = SelectedTeamsID;
                c.SelectedChannelID = SelectedChannelID;
                c.From = From;
                c.To = To;
                c.SelectTimeframe = SelectTimeframe;
                c.Timezone = Timezone;
                c.MessageID = MessageID;
                c.MessageRetrievalMode = MessageRetrievalMode;
            }));
        }

        /// <summary>
        /// Validates the list element with inline error messages.
        /// </summary>
        /// <param name="messages">The messages.</param>
        public override void Validate(ValidationResultCollection messages)
        {
            // Adds no checks beyond the base, so a missing team, channel or timeframe value adds
            // no message here.
            base.Validate(messages);
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);

            // The order is fixed after the base's elements. SelectTimeframe is written as "True"
            // or "False", and MessageRetrievalMode as its member name.
            writer.WriteElementString("SelectedTeamsID", SelectedTeamsID);
            writer.WriteElementString("SelectedChannelID", SelectedChannelID);
            writer.WriteElementString("From", From);
            writer.WriteElementString("To", To);
            writer.WriteElementString("SelectTimeframe", SelectTimeframe.ToString());
            writer.WriteElementString("Timezone", Timezone);
            writer.WriteElementString("MessageID", MessageID);
            writer.WriteElementString("MessageRetrievalMode", MessageRetrievalMode.ToString());
        }
    }
}
