/*
 * Describes a Google spreadsheet list element that uses a spreadsheet connection. It stores a
 * worksheet name, a range, whether the first row holds column names, and whether rows and columns
 * are swapped. It has the same four settings as GoogleSpreadsheet2ElementInfo, but no file,
 * display-name or resource fields, and a different connection type. XML output writes all four
 * settings after the base class's elements, with the worksheet name also written under DisplayName
 * and Range always present.
 */
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_google_spreadsheets")]
    internal class GoogleSpreadsheetElementInfo : ReloadableListElementInfo
    {
        private string _workSheetName;
        private bool _columnNamesInFirstRow;
        private bool _switchRowCol;
        private string _range;

        public string WorkSheetName
        {
            get => _workSheetName;
            // Null is stored as an empty string, as in Range.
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

        [JsonIgnore]
        public new GoogleSpreadsheetConnectionInfo Connection
        {
            // Returns null when the stored connection is of another type; JsonIgnore keeps this
            // typed view out of JSON output.
            get => base.Connection as GoogleSpreadsheetConnectionInfo;
            set => base.Connection = value;
        }


        public GoogleSpreadsheetElementInfo()
            : this(null)
        {
        }

        public GoogleSpreadsheetElementInfo(string name)
            : base(name)
        {

            // Available at all four license levels.
            Licenses = new[] { License.Basic, License.Professional, License.Enterprise, License.Community };

        }

        protected override object CloneOverride()
        {
            return new GoogleSpreadsheetElementInfo();
        }

        protected override object CloneProperties(object clone)
        {

            return base.CloneProperties(clone.As<GoogleSpreadsheetElementInfo>(c =>
            {

                c.WorkSheetName = WorkSheetName;
                c.ColumnNamesInFirstRow = ColumnNamesInFirstRow;
                c.SwitchRowCol = SwitchRowCol;
                c.Range = Range;
            }));

        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);

            writer.WriteElementString("WorkSheetName", WorkSheetName);
            // DisplayName repeats the worksheet name.
            writer.WriteElementString("DisplayName", WorkSheetName);
            writer.WriteElementString("ColumnNamesInFirstRow", ColumnNamesInFirstRow.ToString());
            writer.WriteElementString("SwitchRowCol", SwitchRowCol.ToString());
            writer.WriteElementString("Range", Range);


        }
    }
}
