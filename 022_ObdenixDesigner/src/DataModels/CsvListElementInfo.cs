using System.Globalization;
using System.Xml;
using Obdenix.Designer.Core;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A list read from a CSV file: fields split at <see cref="Delimiter"/>, the first
    /// <see cref="RowSkipCount"/> rows skipped, and the column names taken from the first row when
    /// <see cref="FirstRowContainsColumns"/> is set. The runtime reads the same three settings.
    /// </summary>
    [DisplayIcon("pb_datasource_csv")]
    internal class CsvListElementInfo : ResourceBasedReloadableListElementInfo
    {
        private char _delimiter = ',';
        private bool _firstRowContainsColumns = true;
        private int _rowSkipCount;

        public char Delimiter
        {
            get => _delimiter;
            set => SetProperty(value, ref _delimiter, nameof(Delimiter));
        }

        public bool FirstRowContainsColumns
        {
            get => _firstRowContainsColumns;
            set => SetProperty(value, ref _firstRowContainsColumns, nameof(FirstRowContainsColumns));
        }

        public int RowSkipCount
        {
            get => _rowSkipCount;
            set => SetProperty(value, ref _rowSkipCount, nameof(RowSkipCount));
        }

        public CsvListElementInfo()
            : this(null)
        {
        }

        public CsvListElementInfo(string name)
            : base(name)
        {
            Licenses = new[] { License.Professional, License.Enterprise, License.Community };
        }

        protected override object CloneOverride()
        {
            return new CsvListElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<CsvListElementInfo>(c =>
            {
                c.Delimiter = Delimiter;
                c.FirstRowContainsColumns = FirstRowContainsColumns;
                c.RowSkipCount = RowSkipCount;
            }));
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);
            // A tab is written as the text "&#009", which the runtime reads back as a tab.
            writer.WriteElementString("Delimiter", Delimiter == '\t' ? "&#009" : Delimiter.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("FirstRowContainsColumns", FirstRowContainsColumns.ToString());
            writer.WriteElementString("RowSkipCount", RowSkipCount.ToString(CultureInfo.InvariantCulture));
        }
    }
}
