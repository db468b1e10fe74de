/*
 * Describes an Excel-type list element backed by a resource. It stores a worksheet name, an
 * optional cell range, whether the first row holds column names, and whether rows and columns are
 * swapped. It derives from ResourceBasedReloadableListElementInfo, which is the type
 * DataInfo.IsResourceElementUsed checks. Cloning copies all four settings, and XML output writes
 * them after the base class's elements, leaving out Range when it is empty.
 */
using System.Xml;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_ms_excel")]
    internal class ExcelListElementInfo : ResourceBasedReloadableListElementInfo
    {
        private string _workSheetName;
        private bool _columnNamesInFirstRow;
        private bool _switchRowCol;
        private string _range;

        public string WorkSheetName
        {
            get => _workSheetName;
            // Null is stored as an empty string, here and in Range.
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


        public ExcelListElementInfo()
            : this(null)
        {
        }

        public ExcelListElementInfo(string name)
            : base(name)
        {
            // All four license levels, unlike the custom-list element.
            Licenses = new[] { License.Basic, License.Professional, License.Enterprise, License.Community };
        }

        protected override object CloneOverride()
        {
            return new ExcelListElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ExcelListElementInfo>(c =>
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
            // Booleans are written with bool.ToString, which gives True or False.
            writer.WriteElementString("ColumnNamesInFirstRow", ColumnNamesInFirstRow.ToString());
            writer.WriteElementString("SwitchRowCol", SwitchRowCol.ToString());

            // An empty Range writes no element; the setter has already turned null into an empty
            // string.
            if (StringExtensions.IsNotNullOrEmpty(Range))
            {
                writer.WriteElementString("Range", Range);
            }
        }
    }
}
