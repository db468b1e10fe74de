/*
 * Describes a Google spreadsheet list element whose connection is a Google Drive connection.
 * Besides the worksheet, the range and the two layout flags, it stores a file identifier, a
 * display name for the spreadsheet and a resource ID. Every string setter turns null into an empty
 * string. Cloning copies all seven settings. XML output writes them after the base class's
 * elements and omits only ResourceId when it is null or empty.
 */
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_google_spreadsheets")]
    internal class GoogleSpreadsheet2ElementInfo : ReloadableListElementInfo
    {
        private string _workSheetName;
        private bool _columnNamesInFirstRow;
        private bool _switchRowCol;
        private string _range;
        private string _fileIdentifier;
        private string _spreadsheetDisplayName;
        private string _resourceId;
        /// <summary>
        /// Null becomes an empty string here and in every other string setter of this class.
        /// </summary>
        public string WorkSheetName
        {
            get => _workSheetName;
            set => SetProperty(value ?? string.Empty, ref _workSheetName, () => WorkSheetName);
        }


        public bool ColumnNamesInFirstRow
        {
            get => _columnNamesInFirstRow;
            set => SetProperty(value, ref _columnNamesInFirstRow, () => ColumnNamesInFirstRow);
        }


        public bool SwitchRowCol
        {
            get => _switchRowCol;
            set => SetProperty(value, ref _switchRowCol, () => SwitchRowCol);
        }


        public string Range
        {
            get => _range;
            set => SetProperty(value ?? string.Empty, ref _range, () => Range);
        }

        public string FileIdentifier
        {
            get => _fileIdentifier;
            set => SetProperty(value ?? string.Empty, ref _fileIdentifier, () => FileIdentifier);
        }

        public string SpreadsheetDisplayName
        {
            get => _spreadsheetDisplayName;
            set => SetProperty(value ?? string.Empty, ref _spreadsheetDisplayName, () => SpreadsheetDisplayName);
        }
        /// <summary>
        /// Written to XML only when non-empty.
        /// </summary>
        public string ResourceId
        {
            get => _resourceId;
            set => SetProperty(value ?? string.Empty, ref _resourceId, () => ResourceId);
        }

        [JsonIgnore]
        public new GoogleDriveConnectionInfo Connection
        {
            // Returns null when the stored connection is not a GoogleDriveConnectionInfo;
            // JsonIgnore keeps this typed view out of JSON output.
            get => base.Connection as GoogleDriveConnectionInfo;
            set => base.Connection = value;
        }


        public GoogleSpreadsheet2ElementInfo()
            : this(null)
        {
        }

        public GoogleSpreadsheet2ElementInfo(string name)
            : base(name)
        {
            // Available at all four license levels.
            Licenses = new[] { License.Basic, License.Professional, License.Enterprise, License.Community };
        }

        protected override object CloneOverride()
        {
            return new GoogleSpreadsheet2ElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<GoogleSpreadsheet2ElementInfo>(c =>
            {
                c.WorkSheetName = WorkSheetName;
                c.ColumnNamesInFirstRow = ColumnNamesInFirstRow;
                c.SwitchRowCol = SwitchRowCol;
                c.Range = Range;
                c.FileIdentifier = FileIdentifier;
                c.SpreadsheetDisplayName = SpreadsheetDisplayName;
                c.ResourceId = ResourceId;
            }));
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);

            writer.WriteElementString("WorkSheetName", WorkSheetName);
            // The DisplayName element also carries the worksheet name, so WorkSheetName appears
            // twice; SpreadsheetDisplayName is written separately below.
            writer.WriteElementString("DisplayName", WorkSheetName);

            writer.WriteElementString("ColumnNamesInFirstRow", ColumnNamesInFirstRow.ToString());
            writer.WriteElementString("SwitchRowCol", SwitchRowCol.ToString());
            // Range is written even when empty, unlike in the Excel element.
            writer.WriteElementString("Range", Range);

            writer.WriteElementString("FileIdentifier", FileIdentifier);
            writer.WriteElementString("SpreadsheetDisplayName", SpreadsheetDisplayName);

            // Skipped when null or empty, so an element with no resource ID writes no ResourceId
            // element.
            if (!string.IsNullOrEmpty(ResourceId))
            {
                writer.WriteElementString("ResourceId", ResourceId);
            }
        }
    }
}
