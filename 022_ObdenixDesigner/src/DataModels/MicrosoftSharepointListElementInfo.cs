/*
 * Describes a SharePoint list data source as a Microsoft Graph list element. It holds collections
 * of sites and lists, a list of column names, the chosen site and list IDs, a TranslateLookup
 * flag, a sort column with its direction, and a list type. Properties store through SetProperty
 * under their own names. A copy is a blank instance from CloneOverride, which CloneProperties
 * fills with every declared property except Connection. WriteXmlElements writes only the IDs,
 * flags, sort settings and list type after the base elements, so the two collections and the
 * column names are not written.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_sharepoint")]
    internal class MicrosoftSharepointListElementInfo : MicrosoftGraphListElementInfo
    {
        /// <summary>
        ///   Ignored during JSON serialization due to circular reference.
        /// </summary>
        [JsonIgnore]
        public new global::Obdenix.Designer.ConnectionManager.MicrosoftGraphConnectionInfo Connection
        {
            // Uses the same type as the inherited Connection and adds JsonIgnore. Both accessors
            // pass through to the base, whose getter casts with as, so a connection of another
            // type reads back as null.
            get { return base.Connection; }
            set
            {
                base.Connection = value;
            }
        }

        private MicrosoftSharepointSiteInfoCollection _microsoftSharepointSiteInfoCollection;
        public MicrosoftSharepointSiteInfoCollection MicrosoftSharepointSiteInfoCollection
        {
            get { return _microsoftSharepointSiteInfoCollection; }
            set { SetProperty(value, ref _microsoftSharepointSiteInfoCollection, "MicrosoftSharepointSiteInfoCollection"); }
        }

        private MicrosoftSharepointListInfoCollection _microsoftSharepointListInfoCollection;
        public MicrosoftSharepointListInfoCollection MicrosoftSharepointListInfoCollection
        {
            get { return _microsoftSharepointListInfoCollection; }
            set { SetProperty(value, ref _microsoftSharepointListInfoCollection, "MicrosoftSharepointListInfoCollection"); }
        }

        /// <summary>
        /// Copied to clones but never written by WriteXmlElements, so it has no element in the XML
        /// output.
        /// </summary>
        private List<string> _microsoftSharepointListColumns;
        public List<string> MicrosoftSharepointListColumns
        {
            get { return _microsoftSharepointListColumns; }
            set { SetProperty(value, ref _microsoftSharepointListColumns, "MicrosoftSharepointListColumns"); }
        }

        private string _selectedSiteID;
        public string SelectedSiteID
        {
            get { return _selectedSiteID; }
            set { SetProperty(value, ref _selectedSiteID, "SelectedSiteID"); }
        }

        private string _selectedListID;
        public string SelectedListID
        {
            get { return _selectedListID; }
            set { SetProperty(value, ref _selectedListID, "SelectedListID"); }
        }

        private bool _translateLookup;
        public bool TranslateLookup
        {
            get { return _translateLookup; }
            set { SetProperty(value, ref _translateLookup, "TranslateLookup"); }
        }

        /// <summary>
        /// Field and property order are crossed here. _isAscendingOrder backs IsAscendingOrder
        /// further down, and _sortColumnName, declared after SortColumnName, is the field that
        /// property uses.
        /// </summary>
        private bool _isAscendingOrder;
        public string SortColumnName
        {
            get { return _sortColumnName; }
            set { SetProperty(value, ref _sortColumnName, "SortColumnName"); }
        }

        private string _sortColumnName;
        public bool IsAscendingOrder
        {
            get { return _isAscendingOrder; }
            set { SetProperty(value, ref _isAscendingOrder, "IsAscendingOrder"); }
        }

        /// <summary>
        /// Holds an enum, so its XML element contains the member name from ToString().
        /// </summary>
        private MicrosoftSharepointListType _microsoftSharepointListType;
        public MicrosoftSharepointListType MicrosoftSharepointListType
        {
            get { return _microsoftSharepointListType; }
            set { SetProperty(value, ref _microsoftSharepointListType, "MicrosoftSharepointListType"); }
        }

        /// <summary>
        ///   Initializes a new instance of type MicrosoftSharepointListElementInfo.
        /// </summary>
        public MicrosoftSharepointListElementInfo()
          : this(null)
        {
        }

        /// <summary>
        ///   Initializes a new instance of type MicrosoftSharepointListElementInfo.
        /// </summary>
        public MicrosoftSharepointListElementInfo(string name)
          : base(name)
        {

            // Lists Basic, Professional, Enterprise and Community, the same set as the Outlook and
            // Teams sources.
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
            // Only the parameterless constructor runs here, so the result holds the licence list
            // and default values until CloneProperties copies this element's values onto it.
            return new MicrosoftSharepointListElementInfo();
        }

        /// <summary>
        ///   When overridden in a derived class, creates a clone of an instance of this class.
        /// </summary>
        /// <param name="clone">The clone.</param>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<MicrosoftSharepointListElementInfo>(c =>
            {
                // The site, list and column collections are assigned as is rather than cloned,
                // unlike Variables in the Mitsubishi source.
                c.MicrosoftSharepointSiteInfoCollection = MicrosoftSharepointSiteInfoCollection;
                c.MicrosoftSharepointListInfoCollection = MicrosoftSharepointListInfoCollection;
                c.MicrosoftSharepointListColumns = MicrosoftSharepointListColumns;
                c.SelectedSiteID = SelectedSiteID;
                c.SelectedListID = SelectedListID;
                c.TranslateLookup = TranslateLookup;
                c.SortColumnName = SortColumnName;
                c.IsAscendingOrder = IsAscendingOrder;
                c.MicrosoftSharepointListType = MicrosoftSharepointListType;
            }));
        }

        /// <summary>
        /// Validates the list element with inline error messages.
        /// </summary>
        /// <param name="messages">The messages.</param>
        public override void Validate(ValidationResultCollection messages)
        {
            // Adds no checks of its own, so every message comes from the base, and an element with
            // no site or list selected is not flagged here.
            base.Validate(messages);
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);

            // Written after the base's elements in this fixed order. TranslateLookup and
            // IsAscendingOrder become "True" or "False", and a null SortColumnName or ID is passed
            // to WriteElementString as it is.
            writer.WriteElementString("SelectedSiteID", SelectedSiteID);
            writer.WriteElementString("SelectedListID", SelectedListID);
            writer.WriteElementString("TranslateLookup", TranslateLookup.ToString());
            writer.WriteElementString("SortColumnName", SortColumnName);
            writer.WriteElementString("IsAscendingOrder", IsAscendingOrder.ToString());
            writer.WriteElementString("MicrosoftSharepointListType", MicrosoftSharepointListType.ToString());
        }
    }
}
